namespace PelteMex.Atom
{
    /// <summary>
    /// The top atom of a window: the pages of the open project are shown in it.
    /// </summary>
    public class MainWindow : AtomOpen
    {
        protected MainWindow() : base(null)
        {
        }

        /// <summary>
        /// The page shown now, or null when no page is open.
        /// </summary>
        public Page CurrentPage { get; protected set; }

        /// <summary>
        /// The mode the window runs in; None until its host first sets one.
        /// </summary>
        public ApplicationMode Mode { get; private set; }

        /// <summary>
        /// Called by the host when it switches the window to another mode.
        /// </summary>
        public virtual void OnModeChanged(ApplicationMode prevMode, ApplicationMode newMode)
        {
            Mode = newMode;
        }
    }
}
