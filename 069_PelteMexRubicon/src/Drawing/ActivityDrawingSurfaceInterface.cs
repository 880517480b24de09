using System;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Drawing
{
    /// <summary>
    /// The surface the activity's main window is drawn on, as the activity's UI (JavaScript) sees
    /// it.
    /// </summary>
    [RubiconObjectProxyable]
    public class ActivityDrawingSurfaceInterface : IDisposable
    {
        private MainWindowHostBase _host;

        public ActivityDrawingSurfaceInterface(MainWindowHostBase host)
        {
            _host = host;
        }

        /// <summary>
        /// Marks the whole new window for drawing.
        /// </summary>
        public void OnMainWindowCreated()
        {
            _host?.Invalidate(AtomDC.InvalidateAll);
        }

        /// <summary>
        /// Lets go of the host; nothing is drawn on the surface after.
        /// </summary>
        public void Dispose()
        {
            _host = null;
        }
    }
}
