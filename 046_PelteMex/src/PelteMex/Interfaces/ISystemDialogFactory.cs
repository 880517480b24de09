using PelteMex.Atom;

namespace PelteMex.Interfaces
{
    /// <summary>
    /// Makes the system dialogs of one kind of host. playMode asks for the dialog shown while a
    /// project plays; the result is null when the factory has no dialog of that type.
    /// </summary>
    public interface ISystemDialogFactory
    {
        T GetSystemDialog<T>(MainWindow mainWindow, bool playMode) where T : IAtomSystemDialog;
    }
}
