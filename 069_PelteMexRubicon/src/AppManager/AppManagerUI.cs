using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Interfaces;
using PelteMex.LWData;

namespace PelteMex.Rubicon.AppManager
{
    /// <summary>
    /// The app's UI side: the open windows and the current one, and the exit requests hosts listen
    /// to (raised by the app's exit commands). Mode, undo, edit and status changes are hooks for
    /// a UI to show them; this class has no dialogs of its own, so GetSystemDialog gives null
    /// and QuerySymbol is cancelled.
    /// </summary>
    public class AppManagerUI : IAppManagerUI
    {
        public IMainWindowHost CurrentWindow { get; set; }
        public List<IMainWindowHost> OpenWindows { get; } = new List<IMainWindowHost>();

        /// <summary>
        /// The app's strings in the UI's language; they start in English and a UI replaces them
        /// with its translations.
        /// </summary>
        public Dictionary<AppStringIdEnum, string> AppStrings { get; } = new Dictionary<AppStringIdEnum, string>
        {
            [AppStringIdEnum.LogInTemplateName] = "Log In",
            [AppStringIdEnum.EnableSymbolsTemplateName] = "Enable Symbols"
        };

        public event Action<bool> OnExitApp;
        public event Action OnTryExitRun;

        public void ExitApp(bool alwaysExit)
        {
            OnExitApp?.Invoke(alwaysExit);
        }

        public void TryExitRun()
        {
            OnTryExitRun?.Invoke();
        }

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

        public virtual void SetStatusText(string statusText, StatusTextType type)
        {
        }

        public virtual void OnEditStatusChanged(MainWindow mainWindow, bool isEdited)
        {
        }

        public virtual void PageUpdated(Page page)
        {
        }

        public virtual void TryCreateGadget(Atom.Atom atom)
        {
        }

        /// <summary>
        /// Without a dialog of its own the query is cancelled.
        /// </summary>
        public virtual Task<(QueryResult Result, SymbolReference SymbolRef)> QuerySymbol(string text, ProjectSys.MpsMediaCacheManager mediaManager)
        {
            return Task.FromResult((QueryResult.Cancel, (SymbolReference)null));
        }
    }
}
