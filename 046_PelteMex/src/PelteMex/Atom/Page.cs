namespace PelteMex.Atom
{
    /// <summary>
    /// One page of a project, shown in a main window.
    /// </summary>
    public class Page : AtomOpen
    {
        public Page(MainWindow mainWindow) : base(mainWindow)
        {
        }
    }
}
