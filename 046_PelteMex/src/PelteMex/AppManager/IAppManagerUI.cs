using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.Atom;
using PelteMex.Interfaces;
using PelteMex.LWData;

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

        /// <summary>
        /// Raises OnExitApp.
        /// </summary>
        void ExitApp(bool alwaysExit);

        /// <summary>
        /// Raises OnTryExitRun.
        /// </summary>
        void TryExitRun();

        void OnModeChanged(IMainWindowHost host, ApplicationMode prevMode, ApplicationMode newMode);
        void OnUndoChanged(IMainWindowHost host);
        T GetSystemDialog<T>(MainWindow mainWindow) where T : IAtomSystemDialog;

        /// <summary>
        /// Shows a status text in the part the type names; null clears that part.
        /// </summary>
        void SetStatusText(string statusText, StatusTextType type);

        /// <summary>
        /// Tells whether the window has edits that are not saved yet.
        /// </summary>
        void OnEditStatusChanged(MainWindow mainWindow, bool isEdited);

        /// <summary>
        /// Tells that the page was saved.
        /// </summary>
        void PageUpdated(Page page);

        /// <summary>
        /// Asks the UI to offer the atom as a gadget, where it can be one.
        /// </summary>
        void TryCreateGadget(Atom.Atom atom);

        /// <summary>
        /// Lets the user pick a symbol for the text; Cancel leaves the symbol as it was.
        /// </summary>
        Task<(QueryResult Result, SymbolReference SymbolRef)> QuerySymbol(string text, ProjectSys.MpsMediaCacheManager mediaManager);
    }
}
