/*
 * Edits a time value in milliseconds for an access setting, with three preset buttons and a
 * free-text field in seconds. Value comes from LocalizablePropertyViewModel, which is given the
 * target object and property name; this class adds bounds, presets and text handling. A preset
 * sets both Value and the text, then calls PresetSelectedAction so the parent editor can react.
 * Typed text is parsed, converted to milliseconds and bounded before it is written to Value.
 * Localize relabels the presets from resource keys and then calls the base.
 */
using System;
using MvvmCross.ViewModels;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.DataModel;
using System.Windows.Input;
using Snap.Core.Common;

namespace Snap.Core.ViewModels.Editor.UserSettings.Access
{
    public partial class GenericAccessTimeViewModel : LocalizablePropertyViewModel<int>, IEditorViewModel
    {
        private readonly CommandDictionary _commands;
        private readonly int _maxVal;
        private readonly int _minVal;
        private readonly int _presetFast;
        private readonly int _presetMedium;
        private readonly int _presetSlow;

        // Resource keys for labels
        private string _fastKey;
        private string _mediumKey;
        private string _slowKey;
        /// <summary>
        /// Text shown in the seconds input box. It can hold partial input that does not parse, so
        /// it is stored apart from Value.
        /// </summary>
        private string _valueString;

        /// <summary>
        /// Uses the default Fast, Medium and Slow label keys by passing null for all three.
        /// </summary>
        public GenericAccessTimeViewModel(IPageSetEditor editor, object propertyObject, string timeProperty,
            string titleKey, string parentTitleKey, int presetFast, int presetMedium, int presetSlow, int minVal,
            int maxVal) : this(editor, propertyObject, timeProperty, titleKey, 
                parentTitleKey, presetFast, presetMedium, presetSlow, 
                minVal, maxVal, null, null, null)
        {
        }

        /// <summary>
        /// Takes the bounds and presets from an AccessMethodTimePresets instance and uses the
        /// default label keys.
        /// </summary>
        public GenericAccessTimeViewModel(IPageSetEditor editor, object propertyObject, string timeProperty,
            string titleKey, string parentTitleKey, AccessMethodTimePresets presets) :
            this(editor, propertyObject, timeProperty, titleKey, 
                parentTitleKey, presets.PresetFast, presets.PresetMedium, presets.PresetSlow, 
                presets.MinValue, presets.MaxValue, null, null, null)
        {
        }

        public GenericAccessTimeViewModel(IPageSetEditor editor, object propertyObject, string timeProperty,
            string titleKey, string parentTitleKey, AccessMethodTimePresets presets,
            string fastKey, string mediumKey, string slowKey) :
            this(editor, propertyObject, timeProperty, titleKey, 
                parentTitleKey, presets.PresetFast, presets.PresetMedium, presets.PresetSlow, 
                presets.MinValue, presets.MaxValue, fastKey, mediumKey, slowKey)
        {
        }

        public GenericAccessTimeViewModel(IPageSetEditor editor, object propertyObject, string timeProperty,
            string titleKey, string parentTitleKey, int presetFast, int presetMedium, int presetSlow, int minVal,
            int maxVal, string fastKey, string mediumKey, string slowKey) :
            base(propertyObject, timeProperty, titleKey, parentTitleKey)
        {
            _minVal = minVal;
            _maxVal = maxVal;
            // Presets go through Clamp with the same bounds that limit typed input.
            _presetFast = presetFast.Clamp(_minVal, _maxVal);
            _presetMedium = presetMedium.Clamp(_minVal, _maxVal);
            _presetSlow = presetSlow.Clamp(_minVal, _maxVal);
            _fastKey = fastKey ?? "Fast";
            _mediumKey = mediumKey ?? "Medium";
            _slowKey = slowKey ?? "Slow";
            _commands = new CommandDictionary();
            Editor = editor;
            // The base constructor has already run, so Value is available here to seed the text;
            // for example, 2000 ms gives "2.0".
            _valueString = GetTextInSeconds(Value);
            Localize();
        }

        // Labels
        public string FastLabel
        {
            get => field;
            private set
            {
                if (string.Equals(field, value, StringComparison.Ordinal))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged();
            }
        }

        public string FastValueLabel => GetTextInSeconds(_presetFast);

        public string MediumLabel
        {
            get => field;
            private set
            {
                if (string.Equals(field, value, StringComparison.Ordinal))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged();
            }
        }

        public string MediumValueLabel => GetTextInSeconds(_presetMedium);

        public string SlowLabel
        {
            get => field;
            private set
            {
                if (string.Equals(field, value, StringComparison.Ordinal))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged();
            }
        }

        public string SlowValueLabel => GetTextInSeconds(_presetSlow);

        public string TimeLabel
        {
            get => field;
            private set
            {
                if (string.Equals(field, value, StringComparison.Ordinal))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged();
            }
        }

        public int MinVal => _minVal;

        public int MaxVal => _maxVal;

        public int FastPreset => _presetFast;

        public int MediumPreset => _presetMedium;

        public int SlowPreset => _presetSlow;

        /// <summary>
        /// Each command is fetched from _commands under its own property name; running it sets
        /// Value and the text together and then notifies the parent.
        /// </summary>
        public ICommand SetPresetFastCommand =>
            _commands.Get(() => { SetPresetValue(_presetFast); }, nameof(SetPresetFastCommand));

        public ICommand SetPresetMediumCommand =>
            _commands.Get(() => { SetPresetValue(_presetMedium); }, nameof(SetPresetMediumCommand));

        public ICommand SetPresetSlowCommand =>
            _commands.Get(() => { SetPresetValue(_presetSlow); }, nameof(SetPresetSlowCommand));

        public Action PresetSelectedAction
        {
            get => field;
            // set by parent editor for reacting when preset is changed
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                // Raising change on the three commands tells bound views to read them again after
                // the parent's callback is replaced.
                RaisePropertyChanged(nameof(SetPresetFastCommand));
                RaisePropertyChanged(nameof(SetPresetMediumCommand));
                RaisePropertyChanged(nameof(SetPresetSlowCommand));
                RaisePropertyChanged();
            }
        }

        public string ValueInputTextInSeconds
        {
            get => _valueString;
            set
            {
                if (string.Equals(_valueString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _valueString = value;
                RaisePropertyChanged();
                // Parsing follows the current culture. With bounds 100 and 5000, "1.5" becomes
                // 1500 ms and is kept, "0.05" becomes 50 and is raised to 100, and "9" becomes
                // 9000 and is lowered to 5000.
                if (double.TryParse(value, out var valueOut) && valueOut >= 0)
                {
                    var newVal = (int)Math.Round(valueOut * 1000);
                    if (newVal <= MinVal)
                    {
                        newVal = MinVal;
                    }
                    else if (newVal >= MaxVal)
                    {
                        newVal = MaxVal;
                    }
                    Value = newVal;
                }
                else if (string.IsNullOrEmpty(value) || IsAllowedLeadingDecimal(value)) // allow value to be in the process of being input
                {
                    Value = MinVal;
                }
            }
        }

        public string UnitsLabel => "s";

        public IPageSetEditor Editor
        {
            get => field;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Sets the time title and the three preset labels, then calls the base Localize.
        /// </summary>
        public override void Localize()
        {
            TimeLabel = Strings.CustomTimeTitle;
            FastLabel = _fastKey.Localize();
            MediumLabel = _mediumKey.Localize();
            SlowLabel = _slowKey.Localize();
            base.Localize();
        }

        /// <summary>
        /// Raises a change for Value without altering it, so views read it again after the
        /// underlying object changed elsewhere; the seconds text is not rebuilt here.
        /// </summary>
        public void RefreshTimeValue()
        {
            RaisePropertyChanged(nameof(Value));
        }
        
        /// <summary>
        /// True while the text is only the decimal separator, i.e. a number still being typed.
        /// </summary>
        private static bool IsAllowedLeadingDecimal(string value) =>
            value == System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

        /// <summary>
        /// Accepts text a view may let through while the user types: empty text, a lone decimal
        /// separator, or anything double.TryParse accepts. That includes negative numbers, which
        /// the text setter then ignores.
        /// </summary>
        public bool AllowValueInput(string value) =>
            string.IsNullOrEmpty(value) || IsAllowedLeadingDecimal(value) ||
            double.TryParse(value, out var _);

        /// <summary>
        /// Writes _valueString directly rather than through ValueInputTextInSeconds, so the text is
        /// not parsed back into Value. The text is rebuilt from the stored Value; for example, 1500
        /// gives "1.5".
        /// </summary>
        public void SetValueAndValueString(int value)
        {
            Value = value;
            _valueString = GetTextInSeconds(Value);
            RaisePropertyChanged(nameof(ValueInputTextInSeconds));
        }

        /// <summary>
        /// Sets both Value int and ValueString presented to user
        /// </summary>
        /// <param name="value">user preset</param>
        private void SetPresetValue(int value)
        {
            SetValueAndValueString(value);
            // Runs after the value is set, so a parent reacting to the preset sees the new Value.
            PresetSelectedAction?.Invoke();
        }

        /// <summary>
        /// Returns a string representation for a value in ms shown to the user in seconds
        /// </summary>
        /// <returns>Returns a string representation for a value in ms shown to the user in seconds</returns>
        /// <param name="value">Value in ms</param>
        private string GetTextInSeconds(int value)
        {
            // Divides by 1000 as a float and formats with one decimal place in the current
            // culture; for example, 2000 gives "2.0" and 500 gives "0.5".
            return $"{value / 1000f:F1}";
        }
    }
}
