namespace PelteMex.Atom
{
    /// <summary>
    /// An atom that may hold child atoms.
    /// </summary>
    public class AtomOpen : Atom
    {
        public AtomOpen(MainWindow mainWindow) : base(mainWindow)
        {
        }
    }
}
