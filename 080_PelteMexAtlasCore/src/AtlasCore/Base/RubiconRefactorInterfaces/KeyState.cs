using System;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace AtlasCore.Base.RubiconRefactorInterfaces
{
    /// <summary>
    /// The modifier keys held now, read through the getter the host registers; None until one is
    /// registered.
    /// </summary>
    public static class KeyState
    {
        private static Func<Keys> _modifierKeysGetter;

        public static void SetModiferKeysGetting(Func<Keys> getter)
        {
            _modifierKeysGetter = getter;
        }

        public static Keys ModifierKeys => _modifierKeysGetter?.Invoke() ?? Keys.None;
    }
}
