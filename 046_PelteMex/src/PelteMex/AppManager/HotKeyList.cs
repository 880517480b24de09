using System.Collections.Generic;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;

namespace PelteMex.AppManager
{
    /// <summary>
    /// The hot keys of the app in the order they were added. Lookups return the first match, or
    /// null when there is none.
    /// </summary>
    public class HotKeyList : List<HotKey>
    {
        public HotKey Find(Keys keyCode, Keys modifiers)
        {
            return Find(hotKey => hotKey.KeyCode == keyCode && hotKey.Modifiers == modifiers);
        }

        public HotKey Find(SysButton sysButton)
        {
            return Find(hotKey => hotKey.SysButton == sysButton);
        }
    }
}
