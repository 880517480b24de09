/*
 * Shows the on-screen keyboard for an intent, hides it, and reports keyboard focus, where null
 * means the state is unknown.
 */
namespace Briteza.Atlas.Interfaces
{
	public interface IBritezaAtlasOnScreenKeyboardController
	{
		void ShowKeyboard(BritezaAtlasKeyboardIntent keyboardIntent);

		void HideKeyboard();

		bool? KeyboardHasFocus { get; }
	}
}
