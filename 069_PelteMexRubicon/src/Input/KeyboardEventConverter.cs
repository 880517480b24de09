using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.Utilities;
using Keys = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys;

namespace PelteMex.Rubicon.Input
{
	/// <summary>
	/// Turns the script side's keyboard events into the engine's key arguments.
	/// </summary>
	public static class KeyboardEventConverter
	{
		public static Keys GetModifiers(KeyStateEvent keyStateEvent)
		{
			var modifiers = Keys.None;
			if (keyStateEvent.CtrlKey)
				modifiers |= Keys.Control;
			if (keyStateEvent.ShiftKey)
				modifiers |= Keys.Shift;
			if (keyStateEvent.AltKey)
				modifiers |= Keys.Alt;
			return modifiers;
		}

		/// <summary>
		/// Only a key that is one character long gives a key press; any other key gives null.
		/// </summary>
		public static KeyPressEventArgs ToKeyPressEventArgs(this KeyboardEvent keyboardEvent)
		{
			if (keyboardEvent.Key == null || keyboardEvent.Key.Length != 1)
				return null;
			return new KeyPressEventArgs(keyboardEvent.Key[0]);
		}
	}
}
