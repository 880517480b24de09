using PelteMex.Atom;
using PelteMex.Interfaces;

namespace PelteMex.AtlasUI
{
    /// <summary>
    /// Makes the system dialogs of the Atlas UI. No dialog views are part of this build, so every
    /// request gives null and the caller reports the dialog as not supported.
    /// </summary>
    public class SystemDialogFactory : ISystemDialogFactory
    {
        public T GetSystemDialog<T>(MainWindow mainWindow, bool playMode) where T : IAtomSystemDialog
        {
            return default(T);
        }
    }
}
