/*
 * Adapts the app's on-screen keyboard controller to IOnScreenKeyboardController and translates
 * keyboard intents on the way.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Input;

using Briteza.Atlas.Interfaces;
using Briteza.Atlas.Internal.Extensions;

namespace Briteza.Atlas.Internal.DataModel
{
    internal class BritezaAtlasOnScreenKeyboardController : IOnScreenKeyboardController
    {
        private readonly IBritezaAtlasOnScreenKeyboardController _britezaAtlasOnScreenKeyboardController;

        public BritezaAtlasOnScreenKeyboardController(IBritezaAtlasOnScreenKeyboardController controller)
        {
            _britezaAtlasOnScreenKeyboardController = controller;
        }

        /// <summary>
        /// Installs a new adapter as OnScreenKeyboardFactory.Instance, replacing any earlier one.
        /// </summary>
        public static void Setup(IBritezaAtlasOnScreenKeyboardController controller) =>
            OnScreenKeyboardFactory.Instance = new BritezaAtlasOnScreenKeyboardController(controller);

        public bool? KeyboardHasFocus => _britezaAtlasOnScreenKeyboardController.KeyboardHasFocus;

        public void HideKeyboard() => _britezaAtlasOnScreenKeyboardController.HideKeyboard();

        /// <summary>
        /// Input receivers are ignored; this adapter keeps no reference to them.
        /// </summary>
        public void SetInputReceiver(IOnScreenKeyboardInputReceiver inputReceiver)
        {
        }

        /// <summary>
        /// Each intent is mapped to the wrapped controller's own intent type before the keyboard is
        /// shown.
        /// </summary>
        public void ShowKeyboard(KeyboardIntent keyboardIntent) =>
            _britezaAtlasOnScreenKeyboardController.ShowKeyboard(keyboardIntent.ToBritezaAtlasKeyboardIntent());
    }
}
