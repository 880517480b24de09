/*
 * Backs a modal custom color picker in which red, green and blue text boxes, a hex text box, a
 * color wheel and a brightness value all edit one color. CurrentColor holds the result; every
 * control reports its edit through SetCurrentColor, and each change to CurrentColor is pushed back
 * to all controls by UpdateDependentColorValues. A mode field records which control started the
 * change. It blocks nested updates while the others refresh and keeps the wheel and brightness
 * from being overwritten by their own edits. Done and Cancel close the dialog with the matching
 * ModalResult.
 */
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using System;
using System.Globalization;

namespace Snap.Core.ViewModels.Common
{
    public class CustomColorDialogViewModel : ModalViewModel, ILocalizable
    {
        public CustomColorDialogViewModel(BritezaColor seedColor, Action<ModalResult> resultAction)
        : base(resultAction)
        {
            // Works on a new color built from the seed's ARGB value, so changing alpha here leaves
            // the caller's color object untouched.
            var color = new BritezaColor(seedColor.ARGB);
            color.A = 1;
            // Goes through the setter rather than the field so the text, hex, wheel and brightness
            // values are filled in from the seed at once.
            CurrentColor = color;

            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            BrightnessHighImage = resourceService.GetImage("brightness_hi.png");
            BrightnessLowImage = resourceService.GetImage("brightness_lo.png");

            DoneCommand = new MvxCommand(() => Close(ModalResult.Ok));
            CancelCommand = new MvxCommand(() => Close(ModalResult.Cancel));

            Localize();
        }

        #region Properties

        /// <summary>
        /// Reports the name of the culture the string resources use; Localize raises its change so
        /// the picker can follow a language switch.
        /// </summary>
        public string ColorPickerLanguage
        {
            get { return Strings.Culture.Name; }
        }

        private BritezaColor _currentColor;
        public BritezaColor CurrentColor
        {
            get => _currentColor;
            set
            {
                if (Equals(_currentColor, value))
                {
                    return;
                }

                // Will try to reset the color picker back to the seed color if using the eye-dropper to get the default color, thus preventing this.
                if (Equals(value, AutoDiversity.AutoDiverseSymbolColor.ToBritezaColor()))
                {
                    // Nudging green by one keeps the stored color from ever equalling that default
                    // symbol color; a match with G 20 is stored with G 21.
                    value = new BritezaColor(value.R, value.G + 1, value.B, value.A);
                }

                _currentColor = value;
                RaisePropertyChanged(() => CurrentColor);
                // Runs after the change notice so the dependent values come from the final,
                // possibly nudged, color.
                UpdateDependentColorValues(_currentColor);
            }
        }

        #endregion

        #region Commands

        public IMvxCommand DoneCommand { get; }

        public IMvxCommand CancelCommand { get; }

        #endregion

        #region ILocalizable

        private string _doneText;
        public string DoneText
        {
            get => _doneText;
            private set
            {
                if (string.Equals(_doneText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _doneText = value;
                RaisePropertyChanged(() => DoneText);
            }
        }

        private string _cancelText;
        public string CancelText
        {
            get => _cancelText;
            private set
            {
                if (string.Equals(_cancelText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _cancelText = value;
                RaisePropertyChanged(() => CancelText);
            }
        }

        private string _titleText;
        public string TitleText
        {
            get => _titleText;
            private set
            {
                if (string.Equals(_titleText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _titleText = value;
                RaisePropertyChanged(() => TitleText);
            }
        }

        /// <summary>
        /// Called from the constructor and callable again to refresh texts; the private setters
        /// skip unchanged strings, so repeat calls only notify for texts that differ.
        /// </summary>
        public void Localize()
        {
            TitleText = Strings.CustomColorDialogTitle;
            DoneText = Strings.GenericSave;
            CancelText = Strings.GenericCancel;
            RedTitle = Strings.Red;
            GreenTitle = Strings.Green;
            BlueTitle = Strings.Blue;
            RaisePropertyChanged(() => ColorPickerLanguage);
        }

        #endregion

        #region Properties

        public IBritezaImage BrightnessHighImage { get; }
        public IBritezaImage BrightnessLowImage { get; }

        private string _redTitle;
        public string RedTitle
        {
            get => _redTitle;
            private set
            {
                if (string.Equals(_redTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                _redTitle = value;
                RaisePropertyChanged(() => RedTitle);
            }
        }

        private string _greenTitle;
        public string GreenTitle
        {
            get => _greenTitle;
            private set
            {
                if (string.Equals(_greenTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                _greenTitle = value;
                RaisePropertyChanged(() => GreenTitle);
            }
        }

        private string _blueTitle;
        public string BlueTitle
        {
            get => _blueTitle;
            private set
            {
                if (string.Equals(_blueTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                _blueTitle = value;
                RaisePropertyChanged(() => BlueTitle);
            }
        }

        private string _redTextValue;
        public string RedTextValue
        {
            get => _redTextValue;
            set
            {
                // Only integer text updates the color: the number is clamped to 0–255 for the
                // color while the field keeps the text as typed. Empty or null text is stored
                // without touching the color; any other text, such as "12a", is dropped with no
                // notice and the previous text stays.
                if (string.Equals(_redTextValue, value))
                {
                    return;
                }
                bool success = int.TryParse(value, out int val);
                if (success)
                {
                    if (val <= 0)
                    {
                        val = 0;
                    }
                    else if (val >= 255)
                    {
                        val = 255;
                    }
                    _redTextValue = value;
                    RaisePropertyChanged(() => RedTextValue);
                    // Text entry builds colors with alpha 255. Typing "300" uses 255 for red; if
                    // that changes CurrentColor, the refresh rewrites this text to "255", and the
                    // SetCurrentColor call the rewrite makes is ignored because the mode is still
                    // TextEntry.
                    SetCurrentColor(new BritezaColor(val, CurrentColor.G, CurrentColor.B, 255), ColorSetMode.TextEntry);
                }
                else if (string.IsNullOrEmpty(value))
                {
                    _redTextValue = value;
                    RaisePropertyChanged(() => RedTextValue);
                }
            }
        }

        private string _greenTextValue;
        /// <summary>
        /// Same parse, clamp and store rules as RedTextValue, for green; BlueTextValue below does
        /// the same for blue.
        /// </summary>
        public string GreenTextValue
        {
            get => _greenTextValue;
            set
            {
                if (string.Equals(_greenTextValue, value))
                {
                    return;
                }
                bool success = int.TryParse(value, out int val);
                if (success)
                {
                    if (val <= 0)
                    {
                        val = 0;
                    }
                    else if (val >= 255)
                    {
                        val = 255;
                    }
                    _greenTextValue = value;
                    RaisePropertyChanged(() => GreenTextValue);
                    SetCurrentColor(new BritezaColor(CurrentColor.R, val, CurrentColor.B, 255), ColorSetMode.TextEntry);
                }
                else if (string.IsNullOrEmpty(value))
                {
                    _greenTextValue = value;
                    RaisePropertyChanged(() => GreenTextValue);
                }
            }
        }

        private string _blueTextValue;
        public string BlueTextValue
        {
            get => _blueTextValue;
            set
            {
                if (string.Equals(_blueTextValue, value))
                {
                    return;
                }
                bool success = int.TryParse(value, out int val);
                if (success)
                {
                    if (val <= 0)
                    {
                        val = 0;
                    }
                    else if (val >= 255)
                    {
                        val = 255;
                    }
                    _blueTextValue = value;
                    RaisePropertyChanged(() => BlueTextValue);
                    SetCurrentColor(new BritezaColor(CurrentColor.R, CurrentColor.G, val, 255), ColorSetMode.TextEntry);
                }
                else if (string.IsNullOrEmpty(value))
                {
                    _blueTextValue = value;
                    RaisePropertyChanged(() => BlueTextValue);
                }
            }
        }

        private string _hexTextValue;
        public string HexTextValue
        {
            get => _hexTextValue;
            set
            {
                if (string.Equals(_hexTextValue, value))
                {
                    return;
                }
                // TrimStart drops every leading '#'; a null value stays null through ?. so
                // TryParse fails and the empty branch stores it.
                var hexVal = value?.TrimStart('#');
                bool success = int.TryParse(hexVal, NumberStyles.HexNumber, null, out int val);
                // Exactly six hex digits must remain, so partial input such as "#FF8" is ignored
                // and the old text kept; "#FF8000" parses to 16744448 and becomes the new color.
                if (success && hexVal.Length == 6)
                {
                    if (val <= 0)
                    {
                        val = 0;
                    }
                    else if (val >= 16777215)
                    {
                        val = 16777215;
                    }
                    _hexTextValue = value;
                    RaisePropertyChanged(() => HexTextValue);
                    SetCurrentColor(new BritezaColor(val, 255), ColorSetMode.TextEntry);
                }
                else if (string.IsNullOrEmpty(value))
                {
                    _hexTextValue = value;
                    RaisePropertyChanged(() => HexTextValue);
                }
            }
        }
        /// <summary>
        /// Which control started the current SetCurrentColor call; None means no update is in
        /// progress.
        /// </summary>
        private ColorSetMode _activeColorSetMode;

        private BritezaColor _colorWheelColor;
        public BritezaColor ColorWheelColor
        {
            get => _colorWheelColor;
            set
            {
                if (Equals(_colorWheelColor, value))
                {
                    return;
                }
                _colorWheelColor = value;
                RaisePropertyChanged(() => ColorWheelColor);
                // Only hue and saturation come from the wheel; its own brightness is ignored and
                // the separate Brightness value supplies the third component.
                _colorWheelColor.ToHSV_Double(out double hue, out double saturation, out double brightness);
                SetCurrentColor(BritezaColor.FromHSV_Double(hue, saturation, Brightness), ColorSetMode.ColorWheel);
            }
        }

        private double _brightness;
        public double Brightness
        {
            get => _brightness;
            set
            {
                if (_brightness == value)
                {
                    return;
                }
                _brightness = value;
                RaisePropertyChanged(() => Brightness);

                // Until the wheel holds a color, only the brightness is stored and nothing is
                // recolored.
                if (_colorWheelColor != null)
                {
                    _colorWheelColor.ToHSV_Double(out double hue, out double saturation, out double unused);
                    SetCurrentColor(BritezaColor.FromHSV_Double(hue, saturation, _brightness), ColorSetMode.Brightness);
                }
            }
        }

        /// <summary>
        /// Acts only when no other call is in progress. While CurrentColor's setter refreshes the
        /// text, wheel and brightness properties, their setters call back here and are ignored, so
        /// they cannot feed a second color change in. The mode is reset afterwards so the next edit
        /// is accepted.
        /// </summary>
        public void SetCurrentColor(BritezaColor color, ColorSetMode mode)
        {
            if (_activeColorSetMode == ColorSetMode.None)
            {
                _activeColorSetMode = mode;
                CurrentColor = color;
                _activeColorSetMode = ColorSetMode.None;
            }
        }

        #endregion

        private void UpdateDependentColorValues(BritezaColor currentColor)
        {
            RedTextValue = currentColor.R.ToString();
            GreenTextValue = currentColor.G.ToString();
            BlueTextValue = currentColor.B.ToString();
            // Hex uses two uppercase digits per channel: R 255, G 128, B 0 gives "#FF8000".
            HexTextValue = $"#{currentColor.R:X2}{currentColor.G:X2}{currentColor.B:X2}";

            // When the wheel or brightness started the change they are left as set, so the control
            // being moved is not replaced by values recomputed from RGB.
            if (_activeColorSetMode != ColorSetMode.ColorWheel && _activeColorSetMode != ColorSetMode.Brightness)
            {
                CurrentColor.ToHSV_Double(out double hue, out double saturation, out double brightness);
                // The wheel is kept at full brightness; the brightness component lives in
                // Brightness and the two are recombined in their setters.
                ColorWheelColor = BritezaColor.FromHSV_Double(hue, saturation, 1.0);
                Brightness = brightness;
            }
        }
    }
}
