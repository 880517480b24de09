using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
    /// <summary>
    /// A key with its modifier keys bound to a system button.
    /// </summary>
    public class HotKey
    {
        public HotKey(Keys keyCode, Keys modifiers, SysButton sysButton)
        {
            KeyCode = keyCode;
            Modifiers = modifiers;
            SysButton = sysButton;
        }

        public Keys KeyCode { get; }
        public Keys Modifiers { get; }
        public SysButton SysButton { get; }
    }
}
