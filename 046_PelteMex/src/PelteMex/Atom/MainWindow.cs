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
    }
}
