using ProjectSys;

namespace PelteMex.Atom
{
    /// <summary>
    /// Closing down the window of an activity and telling its project's scripts.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Stops what runs on the window before it closes or changes mode: its modal pages close
        /// and the project's scripts stop. The current page stays.
        /// </summary>
        public void Shutdown()
        {
            CloseAllModals();
            ProjectContext?.StopAll();
        }

        /// <summary>
        /// Runs the project's scripts that handle the event, for the page record. No script
        /// interpreter is part of this build (see MpsContext.IsRunning), so no script runs.
        /// </summary>
        public void ExecuteProjectEvent(ScriptEventType eventType, MpsPage pageRecord)
        {
        }
    }
}
