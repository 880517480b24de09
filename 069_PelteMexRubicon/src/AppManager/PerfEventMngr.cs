using System.Collections.Generic;
using PelteMex.AppManager;
using PelteMex.AtlasCore.Services.Logging.Perf;

namespace PelteMex.Rubicon.AppManager
{
    /// <summary>
    /// The app's performance event manager; it starts with no handlers and keeps them in the order
    /// they are added.
    /// </summary>
    public class PerfEventMngr : IPerfEventMngr
    {
        private readonly List<IPerfEventHandler> _handlers = new List<IPerfEventHandler>();

        public void AddHandler(IPerfEventHandler handler)
        {
            _handlers.Add(handler);
        }
    }
}
