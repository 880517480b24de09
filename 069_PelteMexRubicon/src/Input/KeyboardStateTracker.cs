/*
 * Keeps only the modifier keys of the latest key-state event, and each Update overwrites the last.
 * The key itself and its up or down state are not kept.
 */
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.Base.Utilities;
using Keys = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys;

namespace PelteMex.Rubicon.Input
{
	public class KeyboardStateTracker : IKeyboardStateTracker
	{
        public void Update(KeyStateEvent keyboardEvent)
        {
            ModifierKeys = KeyboardEventConverter.GetModifiers(keyboardEvent);
        }
        public Keys ModifierKeys { get; private set; }
	}
}
