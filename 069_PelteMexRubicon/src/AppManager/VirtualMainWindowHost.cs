using PelteMex.AppManager;
using PelteMex.Atom;

namespace PelteMex.Rubicon.AppManager
{
    /// <summary>
    /// The host of the app's own input when no project window takes it: an empty main window,
    /// driven by the input method of InputType, over which the input methods scan the screen model
    /// items the app injects.
    /// </summary>
    public class VirtualMainWindowHost : MainWindowHostBase
    {
        private InputMethod _inputMethod;

        public VirtualMainWindowHost(IAppMngr appMngr) : base(appMngr)
        {
            MainWindow = new MainWindow(_appMngr, this);
            // Without an input method input goes straight to the window.
            _inputHandler.SetTarget(MainWindow, MainWindow);
        }

        public override InputMethod CurrentInputMethod => _inputMethod;

        /// <summary>
        /// Setting a type builds a fresh method of it (None builds none) that hands its selections
        /// to the window; the old method is disposed and InputMethodChanged is raised.
        /// </summary>
        public override InputMethodType InputType
        {
            get => _inputMethod?.Type ?? InputMethodType.None;
            set
            {
                var prevInputMethod = _inputMethod;
                _inputMethod?.Reset();

                _inputMethod = InputMethod.Factory(value, null, MainWindow);

                InputMethodChanged?.Invoke(_inputMethod);

                if (_inputMethod != null)
                {
                    _inputMethod.SetTarget(MainWindow, MainWindow);
                    _inputHandler.SetTarget(_inputMethod, MainWindow);
                    _inputMethod.Reset();
                }
                else
                    _inputHandler.SetTarget(MainWindow, MainWindow);

                var prevType = InputMethodType.None;
                if (prevInputMethod != null)
                {
                    prevType = prevInputMethod.Type;
                    prevInputMethod.Dispose();
                }

                if (prevType != value)
                    MainWindow.OnInputMethodChanged(prevType, value);
            }
        }

        /// <summary>
        /// The input method is updated on every idle tick.
        /// </summary>
        public override bool OnIdle()
        {
            _inputMethod?.Update();
            return false;
        }
    }
}
