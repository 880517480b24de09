/*
 * Keys and mouse buttons a switch can use, numbered from Screen (0) up to RightMouseButton (19).
 */
namespace Briteza.Atlas.Interfaces
{
	public enum BritezaAtlasSwitchHotKey
	{
		Screen = 0,
		UpArrow,
		DownArrow,
		LeftArrow,
		RightArrow,
		Tab,
		Space,
		Enter,
		Zero,
		One,
		Two,
		Three,
		Four,
		Five,
		Six,
		Seven,
		Eight,
		Nine,
		LeftMouseButton,
		RightMouseButton
	}
}
