using PelteMex.Atom;

namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// Shows and hides the host's on-screen keyboard for the kind of input asked for.
    /// </summary>
    public interface IOnScreenKeyboardController
    {
        /// <summary>
        /// Null when the host cannot tell.
        /// </summary>
        bool? KeyboardHasFocus { get; }

        void ShowKeyboard(KeyboardIntent keyboardIntent);

        void HideKeyboard();

        void SetInputReceiver(IOnScreenKeyboardInputReceiver inputReceiver);
    }
}
