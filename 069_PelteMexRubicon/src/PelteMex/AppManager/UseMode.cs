using PelteMex.Atom;
using PelteMex.Rubicon.AppManager;

namespace PelteMex.AppManager
{
    /// <summary>
    /// The handler of Use mode: input goes on unchanged to its target, the main window, which
    /// turns it into selections.
    /// </summary>
    public class UseMode : AppModeHandler
    {
        public UseMode(MainWindowHost owner) : base(owner, ApplicationMode.Use)
        {
        }

        /// <summary>
        /// Use mode starts no drag of its own in this build (the window takes no drag in Use
        /// mode), so there is no drag to cancel.
        /// </summary>
        public void CancelLastDragDrop()
        {
        }
    }
}
