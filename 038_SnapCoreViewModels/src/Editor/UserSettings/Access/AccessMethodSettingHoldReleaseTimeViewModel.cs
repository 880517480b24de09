/*
 * Edits a time setting such as a hold or release time, which is stored in milliseconds while the
 * user sees and types it in seconds. Value holds milliseconds and is kept between MinValue and
 * MaxValue. An optional HoldReleaseLimitingPropertyInfo can replace one of these bounds and turns
 * off the presets that fall past it. Three preset commands, an on/off switch and a free text field
 * all write Value. _valueString and the _valueChangeIsTextInput flag keep the text field in step
 * without overwriting what the user is typing. Each constructor sets _inInit, fills in the bounds
 * and presets, then calls FinalizeInit, which derives the on/off state from the stored value and
 * clears the flag.
 */
using System;
using System.Windows.Input;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.UserSettings.Access
{
    /// <summary>
    /// View model for hold and release time.
    ///
    /// This class and the base class mostly assume all the time values in the UI are in milliseconds, so we don't have to analyze
    /// the units each time we access or assign our <see cref="LocalizablePropertyViewModel{TValue}.Value"/> property.
    /// 
    /// However, we do have to consider the format of time for each time we display millis on the UI and each time we read time input on the UI,
    /// since we currently only support seconds on the UI.
    ///
    /// These assumptions may simplify things enough to eliminate the need for proxy converters.
    /// </summary>
    public partial class AccessMethodSettingHoldReleaseTimeViewModel : LocalizablePropertyViewModel<int>, IEditorViewModel
    {
        /// <summary>
        /// A stored value of 0 means the time is switched off; UseHoldReleaseTime is derived from
        /// this.
        /// </summary>
        private static readonly int PresetOff = 0;

        /// <summary>
        /// Created in FinalizeInit, which every constructor calls, before any preset command can be
        /// read.
        /// </summary>
        private CommandDictionary _commands;

        private int _minValue;
        private int _maxValue;
        private HoldReleaseLimitingPropertyInfo _limitingPropertyInfo;
        private readonly string _useHoldReleaseTimeLabelKey;
        private string _useHoldReleaseTimeLabel;
        private string _fastLabel;
        private string _mediumLabel;
        private string _slowLabel;
        private string _holdReleaseTimeLabel;
        /// <summary>
        /// While true, the UseHoldReleaseTime setter does not rewrite Value, so the stored setting
        /// survives construction.
        /// </summary>
        private bool _inInit;
        private bool _useHoldReleaseTime;
        /// <summary>
        /// True only while the text field setter is writing Value; UpdateValueString reads it to
        /// decide whether to keep the typed text.
        /// </summary>
        private bool _valueChangeIsTextInput;
        /// <summary>
        /// The seconds text shown in the field; it may differ from Value while typing, for example
        /// when it is empty or only a decimal separator.
        /// </summary>
        private string _valueString;
        private IPageSetEditor _editor;

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessMethodSettingHoldReleaseTimeViewModel"/> class.
        /// This constructor is for Hold and Release only
        /// </summary>
        public AccessMethodSettingHoldReleaseTimeViewModel(IPageSetEditor editor, object propertyObject, string holdReleaseTimeProperty, HoldReleaseLimitingPropertyInfo limitingPropertyInfo, bool forHoldTime, string titleKey, string parentTitleKey)
            : base(propertyObject, holdReleaseTimeProperty, titleKey, parentTitleKey)
        {
            _inInit = true;

            // Picks the localization key for the on/off label, for either the hold or the
            // multiple-tap wording.
            _useHoldReleaseTimeLabelKey = forHoldTime ? "UseHoldTime" : "ConnectMultipleTapsTitle";

            LimitingPropertyInfo = limitingPropertyInfo;

            // Hold time uses presets of 500, 1000 and 2500 ms and a maximum of 5000 ms; release
            // time uses 100, 300 and 1000 ms and a maximum of 1500 ms; both have a minimum of 100
            // ms.
            FastPreset = forHoldTime ? 500 : 100;
            MediumPreset = forHoldTime ? 1000 : 300;
            SlowPreset = forHoldTime ? 2500 : 1000;
            MinValue = 100;
            MaxValue = forHoldTime ? 5000 : 1500;

            // A limit replaces exactly one bound. For example, an upper limit of 1200 makes
            // MaxValue 1200 instead of 5000 for hold time.
            if (LimitingPropertyInfo != null)
            {
                if (LimitingPropertyInfo.IsUpperLimit)
                {
                    MaxValue = LimitingPropertyInfo.LimitValue;
                }
                else
                {
                    MinValue = LimitingPropertyInfo.LimitValue;
                }
            }

            FinalizeInit(editor);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessMethodSettingHoldReleaseTimeViewModel"/> class.
        /// This constructor is for Multiple hold times (DwellWidget) and other methods.
        /// </summary>
        public AccessMethodSettingHoldReleaseTimeViewModel(IPageSetEditor editor, object propertyObject, string holdReleaseTimeProperty, HoldReleaseLimitingPropertyInfo limitingPropertyInfo, int presetFast, int presetMedium, int presetSlow, int minVal, int maxVal, string useHoldReleaseTimeLabelKey, string titleKey, string parentTitleKey)
            : base(propertyObject, holdReleaseTimeProperty, titleKey, parentTitleKey)
        {
            _inInit = true;

            _useHoldReleaseTimeLabelKey = useHoldReleaseTimeLabelKey;

            LimitingPropertyInfo = limitingPropertyInfo;

            FastPreset = presetFast;
            MediumPreset = presetMedium;
            SlowPreset = presetSlow;
            MinValue = minVal;
            MaxValue = maxVal;

            if (LimitingPropertyInfo != null)
            {
                if (LimitingPropertyInfo.IsUpperLimit)
                {
                    MaxValue = LimitingPropertyInfo.LimitValue;
                }
                else
                {
                    MinValue = LimitingPropertyInfo.LimitValue;
                }
            }

            FinalizeInit(editor);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessMethodSettingHoldReleaseTimeViewModel"/> class.
        /// This constructor is for Multiple hold times (DwellWidget) and other methods that don't use the limiting properties
        /// </summary>
        public AccessMethodSettingHoldReleaseTimeViewModel(IPageSetEditor editor, object propertyObject, string holdReleaseTimeProperty, int presetFast, int presetMedium, int presetSlow, int minVal, int maxVal, string useHoldReleaseTimeLabelKey, string titleKey, string parentTitleKey)
            : base(propertyObject, holdReleaseTimeProperty, titleKey, parentTitleKey)
        {
            // This overload never sets LimitingPropertyInfo, so every preset is enabled and
            // HoldReleaseLimitLabel is empty.
            _inInit = true;

            FastPreset = presetFast;
            MediumPreset = presetMedium;
            SlowPreset = presetSlow;
            MinValue = minVal;
            MaxValue = maxVal;
            _useHoldReleaseTimeLabelKey = useHoldReleaseTimeLabelKey;

            FinalizeInit(editor);
        }

        public int MinValue
        {
            get => _minValue;
            private set
            {
                if (_minValue == value)
                {
                    return;
                }
                _minValue = value;
                RaisePropertyChanged(nameof(MinValue));
            }
        }
        public int MaxValue
        {
            get => _maxValue;
            private set
            {
                if (_maxValue == value)
                {
                    return;
                }
                _maxValue = value;
                RaisePropertyChanged(() => MaxValue);
            }
        }

        public int FastPreset { get; }

        public int MediumPreset { get; }

        public int SlowPreset { get; }

        /// <summary>
        /// Preset flags are computed on each read; LimitingPropertyInfo's setter is what raises
        /// their change notices.
        /// </summary>
        public bool FastPresetEnabled => IsPresetEnabled(FastPreset);

        public bool MediumPresetEnabled => IsPresetEnabled(MediumPreset);

        public bool SlowPresetEnabled => IsPresetEnabled(SlowPreset);

        public HoldReleaseLimitingPropertyInfo LimitingPropertyInfo
        {
            get { return _limitingPropertyInfo; }
            private set
            {
                if (Equals(_limitingPropertyInfo, value))
                {
                    return;
                }

                _limitingPropertyInfo = value;
                RaisePropertyChanged(() => FastPresetEnabled);
                RaisePropertyChanged(() => MediumPresetEnabled);
                RaisePropertyChanged(() => SlowPresetEnabled);
                RaisePropertyChanged(() => HoldReleaseLimitLabel);
                RaisePropertyChanged(() => LimitingPropertyInfo);
            }
        }

        #region Localizable

        public string UseHoldReleaseTimeLabel
        {
            get { return _useHoldReleaseTimeLabel; }
            private set
            {
                if (string.Equals(_useHoldReleaseTimeLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _useHoldReleaseTimeLabel = value;
                RaisePropertyChanged(() => UseHoldReleaseTimeLabel);
            }
        }

        public string FastLabel
        {
            get { return _fastLabel; }
            private set
            {
                if (string.Equals(_fastLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _fastLabel = value;
                RaisePropertyChanged(() => FastLabel);
            }
        }
        /// <summary>
        /// Shows the preset in seconds with one decimal in the current culture; 500 gives "0.5s".
        /// </summary>
        public string FastValueLabel => $"{FastPreset / 1000.0f:F1}s";

        public string MediumLabel
        {
            get { return _mediumLabel; }
            private set
            {
                if (string.Equals(_mediumLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _mediumLabel = value;
                RaisePropertyChanged(() => MediumLabel);
            }
        }
        public string MediumValueLabel => $"{MediumPreset / 1000.0f:F1}s";

        public string SlowLabel
        {
            get { return _slowLabel; }
            private set
            {
                if (string.Equals(_slowLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _slowLabel = value;
                RaisePropertyChanged(() => SlowLabel);
            }
        }
        public string SlowValueLabel => $"{SlowPreset / 1000.0f:F1}s";

        public string HoldReleaseTimeLabel
        {
            get { return _holdReleaseTimeLabel; }
            private set
            {
                if (string.Equals(_holdReleaseTimeLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _holdReleaseTimeLabel = value;
                RaisePropertyChanged(() => HoldReleaseTimeLabel);
            }
        }

        /// <summary>
        /// Text that tells the user about the limit. For an upper limit of 1500 it passes "&lt;"
        /// and "1.6"; for a lower limit of 1500 it passes "&gt;" and "1.4", along with the other
        /// property's localized name.
        /// </summary>
        public string HoldReleaseLimitLabel
        {
            get
            {
                if (LimitingPropertyInfo != null)
                {
                    return string.Format(Strings.HoldReleaseLimitedFormat,
                        LimitingPropertyInfo.IsUpperLimit ? "<" : ">",
                        string.Format("{0:F1}", (LimitingPropertyInfo.LimitValue / 1000f) + (LimitingPropertyInfo.IsUpperLimit ? 0.1f : -0.1f)), // make it one tenth less or more
                        LimitingPropertyInfo.LocalizedPropertyName
                        );
                }

                return string.Empty;
            }
        }


        #endregion

        public bool UseHoldReleaseTime
        {
            get { return _useHoldReleaseTime; }
            set
            {
                if (_useHoldReleaseTime == value)
                {
                    return;
                }

                _useHoldReleaseTime = value;
                RaisePropertyChanged(() => UseHoldReleaseTime);
                // During construction only the flag is stored; afterwards, turning the time on or
                // off also rewrites Value and the text.
                if (!_inInit)
                {
                    if (_useHoldReleaseTime)
                    {
                        // When turned on, the value becomes the limit if there is one (for example
                        // 1200), and otherwise MediumPreset (1000 ms for hold time).
                        Value = LimitingPropertyInfo != null ? LimitingPropertyInfo.LimitValue : Value = MediumPreset;
                    }
                    else
                    {
                        Value = PresetOff;
                    }
                    // The text is set directly from the new Value, so turning the time off shows
                    // "0.0".
                    _valueString = string.Format("{0:F1}", Value / 1000.0f);
                    RaisePropertyChanged(nameof(ValueInputTextInSeconds));
                }
            }
        }

        /// <summary>
        /// Each preset command sets Value to its preset in milliseconds, through the same path as
        /// any other non-text change.
        /// </summary>
        public ICommand SetPresetFastCommand
        {
            get { return _commands.Get(() => { Value = FastPreset; }); }
        }

        public ICommand SetPresetMediumCommand
        {
            get { return _commands.Get(() => { Value = MediumPreset; }); }
        }

        public ICommand SetPresetSlowCommand
        {
            get { return _commands.Get(() => { Value = SlowPreset; }); }
        }

        public string ValueInputTextInSeconds
        {
            get { return _valueString; }
            set
            {
                if (string.Equals(_valueString, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Parsing uses the current culture, and negative numbers are rejected. Any text
                // that fails here and is not empty or a lone separator is dropped without changing
                // _valueString.
                if (double.TryParse(value, out var tempValue) && tempValue >= 0)
                {
                    // Seconds become whole milliseconds, so "1.25" gives 1250; the result is then
                    // clamped, so with a maximum of 5000 the text "9" gives 5000, and "0.05" gives
                    // the minimum of 100.
                    var convertedValue = (int) Math.Round((double)tempValue * 1000);
                    if (convertedValue <= MinValue)
                    {
                        convertedValue = MinValue;
                    }
                    else if (convertedValue >= MaxValue)
                    {
                        convertedValue = MaxValue;
                    }

                    // The typed text is stored before Value changes, so UpdateValueString can
                    // compare it with the clamped value.
                    _valueString = value;
                    RaisePropertyChanged(() => ValueInputTextInSeconds);
                    // The flag is set only around the Value assignment, so other changes to Value
                    // rewrite the text as usual.
                    _valueChangeIsTextInput = true;
                    Value = convertedValue;
                    _valueChangeIsTextInput = false;
                }
                else if (string.IsNullOrEmpty(value) || IsAllowedLeadingDecimal(value)) //Don't accept other symbols in text edit field for seconds. The radio buttons still work
                {
                    // An empty field or a lone separator is kept as typed, while Value falls back
                    // to MinValue in the meantime.
                    _valueString = value;
                    RaisePropertyChanged(() => ValueInputTextInSeconds);
                    _valueChangeIsTextInput = true;
                    Value = MinValue;
                    _valueChangeIsTextInput = false;
                }
            }
        }

        public string UnitsLabel { get { return "s"; } }

        public IPageSetEditor Editor
        {
            get { return _editor; }
            set
            {
                if (Equals(_editor, value))
                {
                    return;
                }

                _editor = value;
                RaisePropertyChanged(() => Editor);
            }
        }

        public override void Localize()
        {
            // The on/off label key differs per use, so it goes through the Localizer rather than a
            // fixed Strings member.
            UseHoldReleaseTimeLabel = Localizer.Instance.Localize(_useHoldReleaseTimeLabelKey, Strings.Culture);
            FastLabel = Strings.Fast;
            MediumLabel = Strings.Medium;
            SlowLabel = Strings.Slow;
            HoldReleaseTimeLabel = Strings.CustomTimeTitle;
            // The base Localize runs after this class's labels have been set.
            base.Localize();
        }

        /// <summary>
        /// Order matters: commands exist before any binding can read them, labels before Editor,
        /// and UseHoldReleaseTime is derived while _inInit still blocks it from rewriting Value.
        /// </summary>
        private void FinalizeInit(IPageSetEditor editor)
        {
            _commands = new CommandDictionary();
            Localize();
            Editor = editor;
            // A stored value of 0 starts with the time switched off; any other value starts with
            // it on.
            UseHoldReleaseTime = Value != PresetOff;
            _valueString = string.Format("{0:F1}", Value / 1000.0f);
            _inInit = false;
        }

        /// <summary>
        /// True while the text is only the decimal separator, i.e. a number still being typed.
        /// </summary>
        private static bool IsAllowedLeadingDecimal(string value) =>
            value == System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

        /// <summary>
        /// Lets the view reject a keystroke in advance, using the same rules the text setter
        /// accepts, except that negative numbers pass here and are dropped by the setter.
        /// </summary>
        public bool AllowValueInput(string value)
        {
            return
                string.IsNullOrEmpty(value) || //when edit field is empty then backspace is too late to stop the input
                IsAllowedLeadingDecimal(value) ||
                double.TryParse(value, out _);
        }

        protected override void OnValueChanged()
        {
            UpdateValueString();
        }

        private void UpdateValueString()
        {
            // The text is rewritten whenever the change did not come from typing. When it did, the
            // text is rewritten only if it parses to a number that differs from Value by 0.01 ms
            // or more, which happens when the input was clamped; for example "9" with a maximum of
            // 5000 becomes "5.0".
            if (!_valueChangeIsTextInput ||
                (!((string.IsNullOrEmpty(_valueString) ||
                   IsAllowedLeadingDecimal(_valueString))) &&
                 double.TryParse(_valueString, out var tempValue) &&
                 Math.Abs(tempValue * 1000 - Value) >= 0.01))
                //Don't update the string if the decimal is still ".", if it's an empty string, or if the textbox value is a close enough value to when it was manually set
            {
                // Formats milliseconds as seconds with one decimal, so 1250 becomes "1.3" or "1.2"
                // depending on float rounding, and 1000 becomes "1.0".
                _valueString = string.Format("{0:F1}", Value / 1000.0f);
                RaisePropertyChanged(nameof(ValueInputTextInSeconds));
            }
        }

        /// <summary>
        /// Without a limit, every preset is enabled.
        /// </summary>
        private bool IsPresetEnabled(int presetValue)
        {
            if (LimitingPropertyInfo == null)
            {
                return true;
            }

            // round off the limiting property
            int savedlimit = (int)Math.Round(Math.Round((double)(LimitingPropertyInfo.LimitValue / 1000f), 1) * 1000); 
            // The limit is rounded to the nearest tenth of a second before comparing. A limit of
            // 1230 becomes 1200, so as an upper limit it disables a 2500 preset, and as a lower
            // limit it disables a 1000 preset.
            if (LimitingPropertyInfo.IsUpperLimit && savedlimit < presetValue)
            {
                return false;
            }
            else if (!LimitingPropertyInfo.IsUpperLimit && savedlimit > presetValue)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Describes another setting that bounds this one: its display name, its value in milliseconds,
    /// and whether that value is a ceiling or a floor.
    /// </summary>
    public class HoldReleaseLimitingPropertyInfo
    {
        public HoldReleaseLimitingPropertyInfo(string localizedPropertyName, int limitValue, bool isUpperLimit)
        {
            LocalizedPropertyName = localizedPropertyName;
            LimitValue = limitValue;
            IsUpperLimit = isUpperLimit;
        }
        public string LocalizedPropertyName { get; }
        public int LimitValue { get; }
        public bool IsUpperLimit { get; }
    }
}
