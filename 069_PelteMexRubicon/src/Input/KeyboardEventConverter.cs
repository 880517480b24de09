using System.Collections.Generic;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.Utilities;
using Keys = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys;

namespace PelteMex.Rubicon.Input
{
	/// <summary>
	/// Turns the script side's keyboard events into the engine's key arguments. Key holds the key
	/// as the web's KeyboardEvent.key names it ("a", "Enter", "ArrowLeft"), the plainest form its
	/// Key/Code/Repeat properties point to.
	/// </summary>
	public static class KeyboardEventConverter
	{
		private static readonly Dictionary<string, Keys> NamedKeys = new Dictionary<string, Keys>
		{
			{ "Tab", Keys.Tab },
			{ "Enter", Keys.Enter },
			{ "Escape", Keys.Escape },
			{ " ", Keys.Space },
			{ "ArrowLeft", Keys.Left },
			{ "ArrowUp", Keys.Up },
			{ "ArrowRight", Keys.Right },
			{ "ArrowDown", Keys.Down },
			{ "Delete", Keys.Delete },
			{ "[", Keys.OemOpenBrackets },
			{ "]", Keys.Oem6 }
		};

		/// <summary>
		/// A letter or digit gives its virtual-key code whatever its case; a key the engine has no
		/// code for gives Keys.None. The modifiers come from the event.
		/// </summary>
		public static KeyEventArgs ToEventArgs(KeyboardEvent keyboardEvent)
		{
			var keyCode = GetKeyCode(keyboardEvent.Key);
			var modifiers = GetModifiers(keyboardEvent);
			return new KeyEventArgs(keyCode, keyCode | modifiers, modifiers, (int)keyCode,
				keyboardEvent.CtrlKey, keyboardEvent.AltKey, keyboardEvent.ShiftKey);
		}

		private static Keys GetKeyCode(string key)
		{
			if (key == null)
				return Keys.None;

			if (NamedKeys.TryGetValue(key, out var named))
				return named;

			if (key.Length == 1 && char.IsAsciiLetterOrDigit(key[0]))
				return (Keys)char.ToUpperInvariant(key[0]);

			return Keys.None;
		}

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
