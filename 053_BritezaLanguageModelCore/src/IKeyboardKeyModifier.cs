/*
 * Shift and modifier flags combine bitwise, and a key modifier applies them to a typed string to
 * produce the modified text.
 */
using System;

namespace Briteza.LanguageModel.Core
{
	[Flags]
	public enum KeyboardControlState
	{
		None = 0,
		Shift = 1,
		Modifier1 = 4,
		Modifier2 = 8,
	}

	public interface IKeyboardKeyModifier
	{
		string ApplyModifiers(string s, KeyboardControlState controlState);
	}
}
