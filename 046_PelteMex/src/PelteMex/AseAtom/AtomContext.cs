using PelteMex.Atom;

namespace PelteMex.AseAtom
{
    /// <summary>
    /// The context a script of an atom runs in: the main window the atom belongs to.
    /// </summary>
    public class AtomContext
    {
        public AtomContext(MainWindow mainWindow)
        {
            MainWindow = mainWindow;
        }

        public MainWindow MainWindow { get; }
    }
}
