using ProjectSys;

namespace PelteMex.Atom
{
    /// <summary>
    /// Closing down the window of an activity and telling its project's scripts.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Stops what runs on the window before it is disposed or its project closed: every modal
        /// page and the current page close and the project's scripts stop. Read the current page
        /// first if it is still wanted.
        /// </summary>
        public void Shutdown()
        {
            PageCloseAll();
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
