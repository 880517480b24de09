namespace PelteMex.Atom
{
    public partial class Page
    {
        /// <summary>
        /// The mode of the window the page is open in; None for a page without a window.
        /// </summary>
        public ApplicationMode Mode => MainWindow?.Mode ?? ApplicationMode.None;
    }
}
