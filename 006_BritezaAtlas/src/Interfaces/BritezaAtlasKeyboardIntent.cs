/*
 * Keyboard kinds passed to IBritezaAtlasOnScreenKeyboardController.ShowKeyboard; Text is 0 and
 * None comes last.
 */
namespace Briteza.Atlas.Interfaces
{
	public enum BritezaAtlasKeyboardIntent
	{
		Text = 0,
		RichText,
		Number,
		Internet,
		Phone,
		Datetime,
		None
	}
}
