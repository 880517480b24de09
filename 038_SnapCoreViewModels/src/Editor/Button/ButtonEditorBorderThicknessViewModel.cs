/*
 * Edits the border thickness of the selected buttons through a free-text box, a minimum and
 * maximum range, and four preset commands. The BorderThickness setter, the text setter and the
 * presets all reach SanitizeAndUpdateBorderThickness. That method clamps the value, rounds it to
 * one decimal and pushes it into ButtonSelections only when it differs. A binding created in the
 * constructor pairs the selections' BorderThickness with this view model's, and Dispose releases
 * it. The text form follows the number, except that typed text is kept while it stays within 0.1
 * of the stored value.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Button
{
    public partial class ButtonEditorBorderThicknessViewModel : SnapViewModelBase, IDisposable
    {
        /// <summary>
        /// This description is static and shared by every instance, and each instance builds its
        /// own context from it. It pairs this view model's BorderThickness with
        /// ButtonSelections.BorderThickness.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ButtonEditorBorderThicknessViewModel, ButtonSelections> ButtonSelectionsBindingDescription =
            new SimpleOneWayBindingDescription<ButtonEditorBorderThicknessViewModel, ButtonSelections>
            {
                { vm => vm.BorderThickness, m => m.BorderThickness },
            };

        private float _borderThickness;
        private ButtonSelections _buttonSelections;
        private SimpleOneWayBindingContext<ButtonEditorBorderThicknessViewModel, ButtonSelections> _buttonSelectionsBinding;
        private CommandDictionary _commands;
        private string _textBoxBorderThickness;

        public ButtonEditorBorderThicknessViewModel(ButtonSelections buttonSelections)
        {
            _buttonSelections = buttonSelections;

            // The presets are fixed at construction. MinValue and MaxValue ask the helper again
            // for the None and Heavy values on each read.
            NonePreset = BorderThicknessHelper.GetBorderThickness(BorderThicknessType.None);
            ThinPreset = BorderThicknessHelper.GetBorderThickness(BorderThicknessType.Thin);
            MediumPreset = BorderThicknessHelper.GetBorderThickness(BorderThicknessType.Medium);
            HeavyPreset = BorderThicknessHelper.GetBorderThickness(BorderThicknessType.Heavy);

            _commands = new CommandDictionary();
            // This is created after _buttonSelections is assigned, because values coming through
            // the binding run the clamping path, which writes to the selections.
            _buttonSelectionsBinding = new SimpleOneWayBindingContext<
                ButtonEditorBorderThicknessViewModel, ButtonSelections>(this, _buttonSelections, ButtonSelectionsBindingDescription, true);

            Localize();
        }

        #region Properties

        public float BorderThickness
        {
            get => _borderThickness;
            // Every assignment goes through clamping and rounding, so the stored value can differ
            // from the one assigned.
            set => UpdateBorderThickness(value);
        }

        public string TextBoxBorderThicknessLabel
        {
            get => _textBoxBorderThickness;
            // A string assignment takes the text overload, which parses the raw typed text and may
            // keep it unchanged.
            set => UpdateBorderThickness(value);
        }

        public float MinValue => BorderThicknessHelper.GetBorderThickness(BorderThicknessType.None);

        public float MaxValue => BorderThicknessHelper.GetBorderThickness(BorderThicknessType.Heavy);

        public float NonePreset { get; }

        public float ThinPreset { get; }

        public float MediumPreset { get; }

        public float HeavyPreset { get; }

        public string Title { get; private set; }

        public string BackButtonLabel { get; private set; }

        public string CustomBorderThicknessLabel { get; private set; }

        public string NoneLabel { get; private set; }

        public string ThinLabel { get; private set; }

        public string MediumLabel { get; private set; }

        public string HeavyLabel { get; private set; }

        public ICommand SetPresetNoneCommand
        {
            get
            {
                // Each preset goes through the BorderThickness setter, so it is clamped, written
                // to the selections, shown in the text box and announced like any other value.
                return _commands.Get(
                    () => { BorderThickness = NonePreset; },
                    nameof(SetPresetNoneCommand));
            }
        }

        public ICommand SetPresetThinCommand
        {
            get
            {
                return _commands.Get(
                    () => { BorderThickness = ThinPreset; },
                    nameof(SetPresetThinCommand));
            }
        }

        public ICommand SetPresetMediumCommand
        {
            get
            {
                return _commands.Get(
                    () => { BorderThickness = MediumPreset; },
                    nameof(SetPresetMediumCommand));
            }
        }

        public ICommand SetPresetHeavyCommand
        {
            get
            {
                return _commands.Get(
                    () => { BorderThickness = HeavyPreset; },
                    nameof(SetPresetHeavyCommand));
            }
        }
        #endregion

        #region IDisposable Implementation
        public void Dispose()
        {
            _buttonSelectionsBinding?.Dispose();
            // The field is cleared after disposing, so a second Dispose call does nothing.
            _buttonSelectionsBinding = null;

            GC.SuppressFinalize(this);
        }

        #endregion

        public void Localize()
        {
            Title = Strings.BorderThicknessTitle;
            BackButtonLabel = Strings.StyleTitle;
            CustomBorderThicknessLabel = Strings.CustomThicknessLabel;
            NoneLabel = Strings.BorderThicknessType_None;
            ThinLabel = Strings.BorderThicknessType_Thin;
            MediumLabel = Strings.BorderThicknessType_Medium;
            HeavyLabel = Strings.BorderThicknessType_Heavy;
        }

        public bool AllowValueInput(string value)
        {
            // Empty text is accepted so the box can be cleared, and a lone separator so a value
            // like ".5" can be typed. Anything else float.TryParse accepts is also allowed,
            // negatives included, and later goes through the clamp.
            return string.IsNullOrEmpty(value) ||
                IsAllowedLeadingDecimal(value) ||
                float.TryParse(value, out _);
        }

        /// <summary>
        /// True for a lone decimal separator ("." or the current culture's), the text a user has
        /// typed before the digits that follow it.
        /// </summary>
        private static bool IsAllowedLeadingDecimal(string value)
        {
            return value == "." || value == System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        }

        private void UpdateBorderThickness(float value)
        {
            _borderThickness = SanitizeAndUpdateBorderThickness(value);
            // Setting the number rewrites the text box, so the displayed text always matches the
            // stored value.
            _textBoxBorderThickness = _borderThickness.ToString();

            this.SafeRaisePropertyChanged(nameof(BorderThickness));
            this.SafeRaisePropertyChanged(nameof(TextBoxBorderThicknessLabel));
        }

        private void UpdateBorderThickness(string value)
        {
            _borderThickness = SanitizeAndUpdateBorderThickness(
                value, out float parsedValue);

            // The raw text is kept so partial input such as "1." is not rewritten while the user
            // is still typing.
            _textBoxBorderThickness = value;

            // The text is replaced only when clamping moved the value noticeably. For an in-range
            // "2.34" the stored value is 2.3, the gap is 0.04, and the text stays "2.34". Text
            // outside the range is clamped, and the gap then forces it to show the clamped value.
            if (Math.Abs(parsedValue - _borderThickness) > 0.1f)
            {
                _textBoxBorderThickness = _borderThickness.ToString();
            }

            this.SafeRaisePropertyChanged(nameof(BorderThickness));
            this.SafeRaisePropertyChanged(nameof(TextBoxBorderThicknessLabel));
        }


        private float SanitizeAndUpdateBorderThickness(
          string value,
          out float parsedValue)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                // Clearing the box selects the None thickness.
                parsedValue = MinValue;
            }
            else if (!float.TryParse(value, out parsedValue) && parsedValue >= 0)
            {
                // When TryParse fails it leaves parsedValue at 0, so this branch runs and keeps
                // the current thickness. Text that parses skips it and goes to the clamp.
                parsedValue = _borderThickness;
            }

            return SanitizeAndUpdateBorderThickness(parsedValue);
        }

        private float SanitizeAndUpdateBorderThickness(float value)
        {
            // The value is clamped first and then rounded, so 2.34 becomes 2.3 when that is within
            // range.
            var clampedBorderThickness = (float)Math.Round(
                BorderThicknessHelper.ClampBorderThicknessValue(value),
                1); // Round it to 1 decimal place

            // The write is skipped when the value is equal, so a value arriving from the
            // selections through the binding is not written straight back.
            if (_buttonSelections.BorderThickness != clampedBorderThickness)
            {
                _buttonSelections.BorderThickness = clampedBorderThickness;
            }

            return clampedBorderThickness;
        }
    }
}
