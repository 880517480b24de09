using System;
using System.Collections.Generic;
using PelteMex.Atom;
using PelteMex.Interfaces;

namespace PelteMex.AppManager
{
    /// <summary>
    /// The app's UI side: the windows it has open, the one that is current, the dialogs it shows,
    /// and the requests to leave run mode or the app.
    /// </summary>
    public interface IAppManagerUI
    {
        IMainWindowHost CurrentWindow { get; set; }
        List<IMainWindowHost> OpenWindows { get; }

        /// <summary>
        /// Asks the app to close; true when it should close without asking.
        /// </summary>
        event Action<bool> OnExitApp;

        /// <summary>
        /// Asks the app to leave run mode.
        /// </summary>
        event Action OnTryExitRun;

        void OnModeChanged(IMainWindowHost host, ApplicationMode prevMode, ApplicationMode newMode);
        void OnUndoChanged(IMainWindowHost host);
        T GetSystemDialog<T>(MainWindow mainWindow) where T : IAtomSystemDialog;
    }
}
