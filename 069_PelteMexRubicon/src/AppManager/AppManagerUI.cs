using System;
using System.Collections.Generic;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Interfaces;

namespace PelteMex.Rubicon.AppManager
{
    /// <summary>
    /// The app's UI side: the open windows and the current one, and the exit requests hosts listen
    /// to (raised by the app's exit commands). Mode and undo changes are hooks for a UI to show
    /// them; this class has no dialogs of its own, so GetSystemDialog gives null.
    /// </summary>
    public class AppManagerUI : IAppManagerUI
    {
        public IMainWindowHost CurrentWindow { get; set; }
        public List<IMainWindowHost> OpenWindows { get; } = new List<IMainWindowHost>();

        public event Action<bool> OnExitApp;
        public event Action OnTryExitRun;

        public virtual void OnModeChanged(IMainWindowHost host, ApplicationMode prevMode, ApplicationMode newMode)
        {
        }

        public virtual void OnUndoChanged(IMainWindowHost host)
        {
        }

        public virtual T GetSystemDialog<T>(MainWindow mainWindow) where T : IAtomSystemDialog
        {
            return default(T);
        }
    }
}
