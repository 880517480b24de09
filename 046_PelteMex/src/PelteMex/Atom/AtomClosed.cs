namespace PelteMex.Atom
{
    /// <summary>
    /// An atom that has no children.
    /// </summary>
    public class AtomClosed : Atom
    {
        public AtomClosed(MainWindow mainWindow) : base(mainWindow)
        {
        }
    }
}
