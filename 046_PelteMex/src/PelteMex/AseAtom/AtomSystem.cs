using System.Threading.Tasks;
using PelteMex.Atom;

namespace PelteMex.AseAtom
{
    /// <summary>
    /// What a script asks of the app itself. ExitApplication asks the app of the window to close,
    /// or only to leave run mode; the host decides (the plainest form the callers imply).
    /// </summary>
    public static class AtomSystem
    {
        /// <summary>
        /// With exitApp the app is asked to close, without asking the user when confirm is not
        /// set; otherwise it is asked to leave run mode. Nothing is asked of a window without an
        /// app.
        /// </summary>
        public static Task ExitApplication(MainWindow mainWindow, bool confirm, bool exitApp)
        {
            var appUI = mainWindow?.AppMngr?.AppUI;
            if (appUI != null)
            {
                if (exitApp)
                    appUI.ExitApp(!confirm);
                else
                    appUI.TryExitRun();
            }

            return Task.CompletedTask;
        }
    }
}
