using PelteMex.AppManager;

namespace PelteMex.Rubicon.AppManager
{
    /// <summary>
    /// The app's performance event manager; it starts with no handlers.
    /// </summary>
    public class PerfEventMngr : IPerfEventMngr
    {
    }
}
