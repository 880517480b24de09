namespace PelteMex.Atom
{
    public partial class MainWindow
    {
        /// <summary>
        /// Closes every modal page and the current page, so the window shows nothing before it is
        /// disposed or its project closed. Read the current page first if it is still wanted.
        /// </summary>
        public void Shutdown()
        {
            PageCloseAll();
        }
    }
}
