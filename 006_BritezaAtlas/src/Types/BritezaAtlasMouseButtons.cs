/*
 * Flag set of mouse buttons, each a distinct power of two; for example, Left combined with Right
 * is 3.
 */
using System;

namespace Briteza.Atlas.Types
{
	[Flags]
	public enum BritezaAtlasMouseButtons
	{
		None = 0,
		Left = 1,
		Right = 2,
		Middle = 4,
		XButton1 = 8,
		XButton2 = 16
	}
}
