/*
 * Edits the scanning settings of the user who owns the editor's page set. Most setting properties
 * read straight from that user's settings, fall back to class defaults when there is no user, and
 * save on every change. They also re-raise the formatted labels built from them. The three
 * autoscan-after values live in fields instead, and BindingDescription pairs them and the other
 * settings with settings members through a context rebuilt whenever Editor changes. Localize fills
 * the fixed label texts and passes on to any open sub-editor. ShowSubEditor opens a picker or time
 * editor that is handed this view model and the name of the property it edits.
 */
using System;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.Locale;
using Briteza.Access.BasicAccess;
using MvvmCross.ViewModels;

namespace Snap.Core.ViewModels.Editor.UserSettings.Access
{
    public class AccessMethodSettingScanningTypeViewModel : SnapViewModelBase, IParentEditorViewModel, IEditorViewModel, IMvxViewModel, ILocalizable, IDisposable
    {
        /// <summary>
        /// One shared, static description that maps each view-model property to the settings member
        /// holding the same value. The Editor setter applies it to the current user's settings by
        /// creating a new binding context from it.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<AccessMethodSettingScanningTypeViewModel, Snap.Core.EntityModel.UserSettings>
            BindingDescription =
                new SimpleOneWayBindingDescription<AccessMethodSettingScanningTypeViewModel, Snap.Core.EntityModel.UserSettings>()
                    .Add(vm => vm.ScanType, m => m.ScanningScanType)
                    .Add(vm => vm.Switch1Input, m => m.ScanningSwitch1Input)
                    .Add(vm => vm.Switch2Input, m => m.ScanningSwitch2Input)
                    .Add(vm => vm.AutoscanMoveTime, m => m.ScanningAutoscanMoveTime)
                    .Add(vm => vm.AutoscanTransTime, m => m.ScanningAutoscanTransTime)
                    .Add(vm => vm.AutoscanAfterSelection, m => m.ScanningAutoscanAfterSelection)
                    .Add(vm => vm.AutoscanAfterPageChange, m => m.ScanningAutoscanAfterPageChange)
                    .Add(vm => vm.AutoscanAfterSpeaking, m => m.ScanningAutoscanAfterSpeaking)
                    .Add(vm => vm.AutoscanSpeakFullCue, m => m.ScanningAutoscanSpeakFullCue)
                    .Add(vm => vm.OneSwitchPauseTime, m => m.ScanningOneSwitchPauseTime)
                    .Add(vm => vm.InverseMoveTime, m => m.ScanningInverseMoveTime)
                    .Add(vm => vm.InverseSpeakFullCue, m => m.ScanningInverseSpeakFullCue);

        /// <summary>
        /// The binding context for the current user's settings. It is null when there is no user,
        /// replaced on every Editor change, and released in Dispose.
        /// </summary>
        SimpleOneWayBindingContext<AccessMethodSettingScanningTypeViewModel, Snap.Core.EntityModel.UserSettings> _bindingContext;

        /// <summary>
        /// The editor is assigned through the Editor property, so notifications and the binding
        /// context are set up there. If editor is null, Equals(null, null) makes that setter return
        /// at once, so no binding context is created. Localize then fills the labels.
        /// </summary>
        public AccessMethodSettingScanningTypeViewModel(IPageSetEditor editor)
        {
            Editor = editor;

            Localize();
        }

        /// <summary>
        /// Null when the editor, its page set or its user is missing. Every settings getter below
        /// then returns its default, and every setter skips storing and saving.
        /// </summary>
        public IUser CurrentUser => Editor?.PageSet?.User;

        private IPageSetEditor _editor;

        #region Properties

        #region Views

        #region Headers

        /// <summary>
        /// These three fields back the only settings in this class that are not read through
        /// CurrentUser. They keep their value across Editor changes until something assigns them.
        /// </summary>
        private bool _autoscanAfterSelection;
        private bool _autoscanAfterPageChange;
        private AutoScanAfterSpeaking _autoscanAfterSpeaking;
        private string _title;
        private string _parentTitle;
        private string _autoscanLabel;
        private string _twoSwitchLabel;
        private string _oneSwitchLabel;
        private string _oneSwitchDwellLabel;
        private string _inverseLabel;
        private string _switch2InputLabel;
        private string _speedLabel;
        private string _transitionTimeLabel;
        private string _scanAfterLabel;
        private string _oneSwitchPauseTimeLabel;
        private string _speakFullCueLabel;
        private string _switchOptionsHeaderLabel;
        private string _autoscanOptionsHeaderLabel;
        private string _oneSwitchOptionsHeaderLabel;
        private string _inverseOptionsHeaderLabel;
        /// <summary>
        /// The sub-editor currently shown, or null. It is replaced by ShowSubEditor.
        /// </summary>
        private IMvxViewModel _subEditorViewModel;

        #endregion

        #endregion

        #region Settings

        /// <summary>
        /// Falls back to UserSettings.DefaultScanType when there is no user or settings object.
        /// </summary>
        public ScanType ScanType
        {
            get => CurrentUser?.Settings?.ScanningScanType ?? Snap.Core.EntityModel.UserSettings.DefaultScanType;
            set
            {
                // The comparison uses the getter, so it tests the effective value. With no user,
                // assigning the default does nothing. Any other value raises notifications, but
                // the getter still returns the default.
                if (ScanType == value)
                    return;

                if (CurrentUser != null)
                {
                    // The value is stored and then saved at once, so each change is written
                    // immediately rather than batched.
                    CurrentUser.Settings.ScanningScanType = value;
                    CurrentUser.Settings.Save();
                }

                // Switch1InputLabel is computed from ScanType, so it must be re-raised whenever
                // the scan type changes.
                RaisePropertyChanged(() => Switch1InputLabel);
                RaisePropertyChanged(() => ScanType);
            }
        }

        /// <summary>
        /// The input for switch 1. It follows the same read-through, compare, save and notify
        /// pattern as ScanType.
        /// </summary>
        public SwitchHotKey Switch1Input
        {
            get => CurrentUser?.Settings?.ScanningSwitch1Input ?? Snap.Core.EntityModel.UserSettings.DefaultSwitch1Input;
            set
            {
                if (Switch1Input == value)
                    return;

                if (CurrentUser != null)
                {
                    CurrentUser.Settings.ScanningSwitch1Input = value;
                    CurrentUser.Settings.Save();
                }

                RaisePropertyChanged(() => Switch1Input);
            }
        }

        /// <summary>
        /// The input for switch 2, with its own default when there is no user.
        /// </summary>
        public SwitchHotKey Switch2Input
        {
            get => CurrentUser?.Settings?.ScanningSwitch2Input ?? Snap.Core.EntityModel.UserSettings.DefaultSwitch2Input;
            set
            {
                if (Switch2Input == value)
                    return;

                if (CurrentUser != null)
                {
                    CurrentUser.Settings.ScanningSwitch2Input = value;
                    CurrentUser.Settings.Save();
                }

                RaisePropertyChanged(() => Switch2Input);
            }
        }

        /// <summary>
        /// Treated as milliseconds, since SpeedValueLabel divides it by 1000 and shows seconds.
        /// </summary>
        public int AutoscanMoveTime
        {
            get => CurrentUser?.Settings?.ScanningAutoscanMoveTime ?? Snap.Core.EntityModel.UserSettings.DefaultAutoscanMoveTime;
            set
            {
                if (AutoscanMoveTime == value)
                    return;

                if (CurrentUser != null)
                {
                    CurrentUser.Settings.ScanningAutoscanMoveTime = value;
                    CurrentUser.Settings.Save();
                }

                // SpeedValueLabel is formatted from this value, so it is raised together with it.
                RaisePropertyChanged(() => SpeedValueLabel);
                RaisePropertyChanged(() => AutoscanMoveTime);
            }
        }

        /// <summary>
        /// The autoscan transition time in milliseconds. TransValueLabel is formatted from it.
        /// </summary>
        public int AutoscanTransTime
        {
            get => CurrentUser?.Settings?.ScanningAutoscanTransTime ?? Snap.Core.EntityModel.UserSettings.DefaultAutoscanTransTime;
            set
            {
                if (AutoscanTransTime == value)
                    return;

                if (CurrentUser != null)
                {
                    CurrentUser.Settings.ScanningAutoscanTransTime = value;
                    CurrentUser.Settings.Save();
                }

                RaisePropertyChanged(() => TransValueLabel);
                RaisePropertyChanged(() => AutoscanTransTime);
            }
        }

        /// <summary>
        /// Defaults to false instead of a named default when there is no user.
        /// </summary>
        public bool AutoscanSpeakFullCue
        {
            get => CurrentUser?.Settings?.ScanningAutoscanSpeakFullCue ?? false;
            set
            {
                if (AutoscanSpeakFullCue == value)
                    return;

                if (CurrentUser != null)
                {
                    CurrentUser.Settings.ScanningAutoscanSpeakFullCue = value;
                    CurrentUser.Settings.Save();
                }

                RaisePropertyChanged(() => AutoscanSpeakFullCue);
            }
        }

        /// <summary>
        /// Backed by a field only: the setter neither writes nor saves the settings.
        /// ScanAfterValueLabel combines this flag with the other two, so it is re-raised.
        /// </summary>
        public bool AutoscanAfterSelection
        {
            get => _autoscanAfterSelection;
            set
            {
                if (_autoscanAfterSelection == value)
                    return;

                _autoscanAfterSelection = value;

                RaisePropertyChanged(() => ScanAfterValueLabel);
                RaisePropertyChanged(() => AutoscanAfterSelection);
            }
        }

        /// <summary>
        /// A field-backed flag like AutoscanAfterSelection. It adds the page-change text to
        /// ScanAfterValueLabel.
        /// </summary>
        public bool AutoscanAfterPageChange
        {
            get => _autoscanAfterPageChange;
            set
            {
                if (_autoscanAfterPageChange == value)
                    return;

                _autoscanAfterPageChange = value;

                RaisePropertyChanged(() => ScanAfterValueLabel);
                RaisePropertyChanged(() => AutoscanAfterPageChange);
            }
        }

        /// <summary>
        /// Chooses which speaking text ends ScanAfterValueLabel. It is field-backed like the two
        /// flags above.
        /// </summary>
        public AutoScanAfterSpeaking AutoscanAfterSpeaking
        {
            get => _autoscanAfterSpeaking;
            set
            {
                if (_autoscanAfterSpeaking == value)
                    return;

                _autoscanAfterSpeaking = value;

                RaisePropertyChanged(() => ScanAfterValueLabel);
                RaisePropertyChanged(() => AutoscanAfterSpeaking);
            }
        }

        /// <summary>
        /// The one-switch pause in milliseconds. Its label is OneSwitchPauseTimeValueLabel.
        /// </summary>
        public int OneSwitchPauseTime
        {
            get => CurrentUser?.Settings?.ScanningOneSwitchPauseTime ?? Snap.Core.EntityModel.UserSettings.DefaultOneSwitchPauseTime;
            set
            {
                if (OneSwitchPauseTime == value)
                    return;

                if (CurrentUser != null)
                {
                    CurrentUser.Settings.ScanningOneSwitchPauseTime = value;
                    CurrentUser.Settings.Save();
                }

                RaisePropertyChanged(() => OneSwitchPauseTimeValueLabel);
                RaisePropertyChanged(() => OneSwitchPauseTime);
            }
        }

        /// <summary>
        /// The inverse-scan move time in milliseconds. Its default is DefaultInverseScanMoveTime.
        /// </summary>
        public int InverseMoveTime
        {
            get => CurrentUser?.Settings?.ScanningInverseMoveTime ?? Snap.Core.EntityModel.UserSettings.DefaultInverseScanMoveTime;
            set
            {
                if (InverseMoveTime == value)
                    return;

                if (CurrentUser != null)
                {
                    CurrentUser.Settings.ScanningInverseMoveTime = value;
                    CurrentUser.Settings.Save();
                }

                RaisePropertyChanged(() => InverseSpeedValueLabel);
                RaisePropertyChanged(() => InverseMoveTime);
            }
        }

        /// <summary>
        /// The inverse-scan full-cue flag. It defaults to false without a user.
        /// </summary>
        public bool InverseSpeakFullCue
        {
            get => CurrentUser?.Settings?.ScanningInverseSpeakFullCue ?? false;
            set
            {
                if (InverseSpeakFullCue == value)
                    return;

                if (CurrentUser != null)
                {
                    CurrentUser.Settings.ScanningInverseSpeakFullCue = value;
                    CurrentUser.Settings.Save();
                }

                RaisePropertyChanged(() => InverseSpeakFullCue);
            }
        }

        #endregion

        /// <summary>
        /// The ordinal check means Localize can reassign the same text without raising a
        /// notification.
        /// </summary>
        public string Title
        {
            get => _title;
            private set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;

                _title = value;

                RaisePropertyChanged(() => Title);
            }
        }

        public string ParentTitle
        {
            get => _parentTitle;
            private set
            {
                if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
                    return;

                _parentTitle = value;

                RaisePropertyChanged(() => ParentTitle);
            }
        }

        public string AutoscanLabel
        {
            get => _autoscanLabel;
            private set
            {
                if (string.Equals(_autoscanLabel, value, StringComparison.Ordinal))
                    return;

                _autoscanLabel = value;

                RaisePropertyChanged(() => AutoscanLabel);
            }
        }

        public string TwoSwitchLabel
        {
            get => _twoSwitchLabel;
            private set
            {
                if (string.Equals(_twoSwitchLabel, value, StringComparison.Ordinal))
                    return;

                _twoSwitchLabel = value;

                RaisePropertyChanged(() => TwoSwitchLabel);
            }
        }

        public string OneSwitchLabel
        {
            get => _oneSwitchLabel;
            private set
            {
                if (string.Equals(_oneSwitchLabel, value, StringComparison.Ordinal))
                    return;

                _oneSwitchLabel = value;

                RaisePropertyChanged(() => OneSwitchLabel);
            }
        }

        public string OneSwitchDwellLabel
        {
            get => _oneSwitchDwellLabel;
            private set
            {
                if (string.Equals(_oneSwitchDwellLabel, value, StringComparison.Ordinal))
                    return;

                _oneSwitchDwellLabel = value;

                RaisePropertyChanged(() => OneSwitchDwellLabel);
            }
        }

        public string InverseLabel
        {
            get => _inverseLabel;
            private set
            {
                if (string.Equals(_inverseLabel, value, StringComparison.Ordinal))
                    return;

                _inverseLabel = value;

                RaisePropertyChanged(() => InverseLabel);
            }
        }

        /// <summary>
        /// Computed, not stored, so Localize does not set it. The numbered text is shown for any
        /// scan type other than the enum's default value, and the plain switch text for that
        /// default.
        /// </summary>
        public string Switch1InputLabel => ScanType != default(ScanType) ? Strings.Switch1Input : Strings.SwitchInput;

        /// <summary>
        /// The text for the second switch input, set by Localize.
        /// </summary>
        public string Switch2InputLabel
        {
            get => _switch2InputLabel;
            private set
            {
                if (string.Equals(_switch2InputLabel, value, StringComparison.Ordinal))
                    return;

                _switch2InputLabel = value;

                RaisePropertyChanged(() => Switch2InputLabel);
            }
        }

        public string SpeedLabel
        {
            get => _speedLabel;
            private set
            {
                if (string.Equals(_speedLabel, value, StringComparison.Ordinal))
                    return;

                _speedLabel = value;

                RaisePropertyChanged(() => SpeedLabel);
            }
        }

        public string TransitionTimeLabel
        {
            get => _transitionTimeLabel;
            private set
            {
                if (string.Equals(_transitionTimeLabel, value, StringComparison.Ordinal))
                    return;

                _transitionTimeLabel = value;

                RaisePropertyChanged(() => TransitionTimeLabel);
            }
        }

        public string ScanAfterLabel
        {
            get => _scanAfterLabel;
            private set
            {
                if (string.Equals(_scanAfterLabel, value, StringComparison.Ordinal))
                    return;

                _scanAfterLabel = value;

                RaisePropertyChanged(() => ScanAfterLabel);
            }
        }

        public string OneSwitchPauseTimeLabel
        {
            get => _oneSwitchPauseTimeLabel;
            private set
            {
                if (string.Equals(_oneSwitchPauseTimeLabel, value, StringComparison.Ordinal))
                    return;

                _oneSwitchPauseTimeLabel = value;

                RaisePropertyChanged(() => OneSwitchPauseTimeLabel);
            }
        }

        public string SpeakFullCueLabel
        {
            get => _speakFullCueLabel;
            private set
            {
                if (string.Equals(_speakFullCueLabel, value, StringComparison.Ordinal))
                    return;

                _speakFullCueLabel = value;

                RaisePropertyChanged(() => SpeakFullCueLabel);
            }
        }

        public string SwitchOptionsHeaderLabel
        {
            get => _switchOptionsHeaderLabel;
            private set
            {
                if (string.Equals(_switchOptionsHeaderLabel, value, StringComparison.Ordinal))
                    return;

                _switchOptionsHeaderLabel = value;

                RaisePropertyChanged(() => SwitchOptionsHeaderLabel);
            }
        }

        public string AutoscanOptionsHeaderLabel
        {
            get => _autoscanOptionsHeaderLabel;
            private set
            {
                if (string.Equals(_autoscanOptionsHeaderLabel, value, StringComparison.Ordinal))
                    return;

                _autoscanOptionsHeaderLabel = value;

                RaisePropertyChanged(() => AutoscanOptionsHeaderLabel);
            }
        }

        public string OneSwitchOptionsHeaderLabel
        {
            get => _oneSwitchOptionsHeaderLabel;
            private set
            {
                if (string.Equals(_oneSwitchOptionsHeaderLabel, value, StringComparison.Ordinal))
                    return;

                _oneSwitchOptionsHeaderLabel = value;

                RaisePropertyChanged(() => OneSwitchOptionsHeaderLabel);
            }
        }

        public string InverseOptionsHeaderLabel
        {
            get => _inverseOptionsHeaderLabel;
            private set
            {
                if (string.Equals(_inverseOptionsHeaderLabel, value, StringComparison.Ordinal))
                    return;

                _inverseOptionsHeaderLabel = value;

                RaisePropertyChanged(() => InverseOptionsHeaderLabel);
            }
        }

        /// <summary>
        /// Milliseconds converted to seconds with one decimal. For example, 1500 gives 1.5f and
        /// then "1.5s", and 1240 gives "1.2s". F1 uses the current culture, so the decimal
        /// separator can be a comma.
        /// </summary>
        public string SpeedValueLabel
        {
            get
            {
                var speed = (float)AutoscanMoveTime / 1000f;

                return $"{speed:F1}s";
            }
        }

        /// <summary>
        /// The same conversion as SpeedValueLabel, applied to AutoscanTransTime.
        /// </summary>
        public string TransValueLabel
        {
            get
            {
                var trans = (float)AutoscanTransTime / 1000f;

                return $"{trans:F1}s";
            }
        }

        /// <summary>
        /// The same conversion, applied to OneSwitchPauseTime.
        /// </summary>
        public string OneSwitchPauseTimeValueLabel
        {
            get
            {
                var pause = (float)OneSwitchPauseTime / 1000f;

                return $"{pause:F1}s";
            }
        }

        /// <summary>
        /// The same conversion, applied to InverseMoveTime.
        /// </summary>
        public string InverseSpeedValueLabel
        {
            get
            {
                var speed = (float)InverseMoveTime / 1000f;

                return $"{speed:F1}s";
            }
        }

        /// <summary>
        /// The speaking text always comes last, after the texts for the flags that are set. For
        /// example, with Selection true, PageChange false and SpeakingFinished, the result is the
        /// selection text, a comma, then the speaking-finished text.
        /// </summary>
        public string ScanAfterValueLabel
        {
            get
            {
                string selector;

                switch (AutoscanAfterSpeaking)
                {
                    case AutoScanAfterSpeaking.Immediate:
                        selector = Strings.AutoScanAfterSpeakingImmediate;
                        break;

                    case AutoScanAfterSpeaking.SpeakingFinished:
                        selector = Strings.AutoScanAfterSpeakingSpeakingFinished;
                        break;

                    // Any value other than Immediate or SpeakingFinished falls back to the switch
                    // text, so an unexpected enum value still produces a label.
                    default:
                        selector = Strings.AutoScanAfterSpeakingSwitch;
                        break;
                }

                // The case with both flags set is tested first. Otherwise the single-flag checks
                // below would match and drop one of the texts.
                if (AutoscanAfterSelection && AutoscanAfterPageChange)
                    return $"{Strings.Selection}, {Strings.PageChange}, {selector}";

                if (AutoscanAfterSelection)
                    return $"{Strings.Selection}, {selector}";

                if (AutoscanAfterPageChange)
                    return $"{Strings.PageChange}, {selector}";

                // When neither flag is set, only the speaking text is shown.
                return selector;
            }
        }
        #endregion

        /// <summary>
        /// Releases only the binding context. Clearing the field leaves nothing for the Editor
        /// setter to dispose a second time.
        /// </summary>
        public void Dispose()
        {
            _bindingContext?.Dispose();
            _bindingContext = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The sub-editor that is open, if any. Editor changes and Localize are passed on to it
        /// through TrySetPageSetEditor and TryLocalize.
        /// </summary>
        public IMvxViewModel SubEditorViewModel
        {
            get => _subEditorViewModel;
            set
            {
                if (Equals(_subEditorViewModel, value))
                    return;

                _subEditorViewModel = value;

                RaisePropertyChanged(() => SubEditorViewModel);
            }
        }

        /// <summary>
        /// The setter changes which user the getters read, so every user-backed property and its
        /// formatted label is re-raised. The field-backed autoscan-after values are not re-raised,
        /// because the editor does not affect them.
        /// </summary>
        public IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                if (Equals(_editor, value))
                    return;

                _editor = value;

                RaisePropertyChanged(() => CurrentUser);

                RaisePropertyChanged(() => ScanType);
                RaisePropertyChanged(() => Switch1InputLabel);
                RaisePropertyChanged(() => Switch1Input);
                RaisePropertyChanged(() => Switch2Input);

                RaisePropertyChanged(() => AutoscanMoveTime);
                RaisePropertyChanged(() => SpeedValueLabel);
                RaisePropertyChanged(() => AutoscanTransTime);
                RaisePropertyChanged(() => TransValueLabel);
                RaisePropertyChanged(() => AutoscanSpeakFullCue);

                RaisePropertyChanged(() => OneSwitchPauseTime);
                RaisePropertyChanged(() => OneSwitchPauseTimeValueLabel);

                RaisePropertyChanged(() => InverseMoveTime);
                RaisePropertyChanged(() => InverseSpeedValueLabel);
                RaisePropertyChanged(() => InverseSpeakFullCue);

                RaisePropertyChanged(() => Editor);

                // Hands the new editor to any open sub-editor so it reads the same user.
                SubEditorViewModel?.TrySetPageSetEditor(value);

                // The old context is disposed and cleared before any new one is made. If the new
                // editor has no user, no context for the previous user's settings remains.
                _bindingContext?.Dispose();
                _bindingContext = null;

                // A context is created only when a user exists, because it is built over that
                // user's settings object.
                if (CurrentUser != null)
                    _bindingContext = new SimpleOneWayBindingContext<AccessMethodSettingScanningTypeViewModel, Snap.Core.EntityModel.UserSettings>(this, CurrentUser.Settings, BindingDescription);
            }
        }

        /// <summary>
        /// Assigns every fixed label from Strings. Each private setter raises a notification only
        /// when the text actually changes.
        /// </summary>
        public void Localize()
        {
            AutoscanLabel = Strings.ScanType_AutoScan;
            TwoSwitchLabel = Strings.ScanType_TwoSwitch;
            OneSwitchLabel = Strings.ScanType_OneSwitch;
            OneSwitchDwellLabel = Strings.ScanType_OneSwitchDwell;
            InverseLabel = Strings.ScanType_Inverse;

            Switch2InputLabel = Strings.Switch2Input;
            SpeedLabel = Strings.Speed;
            TransitionTimeLabel = Strings.TransitionTime;
            ScanAfterLabel = Strings.ScanAfter;
            SpeakFullCueLabel = Strings.SpeakFullCue;
            OneSwitchPauseTimeLabel = Strings.OneSwitchPauseTime;

            SwitchOptionsHeaderLabel = Strings.SwitchOptions;
            AutoscanOptionsHeaderLabel = Strings.AutoscanOptions;
            OneSwitchOptionsHeaderLabel = Strings.OneSwitchOptions;
            InverseOptionsHeaderLabel = Strings.InverseOptions;

            Title = Strings.ScanTypeTitle;
            ParentTitle = Strings.AccessMethod;

            // An open sub-editor is relocalized too, so its texts match the labels here.
            SubEditorViewModel?.TryLocalize();
        }

        /// <summary>
        /// Replaces SubEditorViewModel with a new editor for the chosen setting. An unmatched value
        /// leaves the current sub-editor as it is. The titles are passed as names of Strings
        /// members, not as their text. Property names are passed with nameof, so renaming a
        /// property keeps the link.
        /// </summary>
        public void ShowSubEditor(AmsScanTypeSubEditorType subEditor)
        {
            switch (subEditor)
            {
                case AmsScanTypeSubEditorType.Switch1Input:
                    // Both switch pickers are given the same list of scanning hot keys. They
                    // differ only in which property they write.
                    SubEditorViewModel = new EnumPickerViewModel(this, nameof(Switch1Input), nameof(Strings.SwitchInputTitle), nameof(Strings.ScanTypeTitle), AccessMethodHelper.GetScanningSwitchHotKeys());
                    break;

                case AmsScanTypeSubEditorType.Switch2Input:
                    SubEditorViewModel = new EnumPickerViewModel(this, nameof(Switch2Input), nameof(Strings.SwitchInputTitle), nameof(Strings.ScanTypeTitle), AccessMethodHelper.GetScanningSwitchHotKeys());
                    break;

                case AmsScanTypeSubEditorType.AutoscanSpeed:
                    // Time editors get the editor, this view model, the name of the property to
                    // set and a preset list for that time.
                    SubEditorViewModel = new GenericAccessTimeViewModel(Editor, this, nameof(AutoscanMoveTime), nameof(Strings.Speed), nameof(Strings.ScanTypeTitle), AccessMethodTimePresets.AutoScanSpeed);
                    break;

                case AmsScanTypeSubEditorType.AutoscanTransTime:
                    SubEditorViewModel = new GenericAccessTimeViewModel(Editor, this, nameof(AutoscanTransTime), nameof(Strings.TransitionTimeTitle), nameof(Strings.ScanTypeTitle), AccessMethodTimePresets.AutoScanTransitionTime);
                    break;

                case AmsScanTypeSubEditorType.AutoscanScanAfter:
                    // This sub-editor gets only the editor, not this view model, unlike the other
                    // cases.
                    SubEditorViewModel = new AccessMethodSettingScanningAutoscanAfterViewModel(Editor);
                    break;

                case AmsScanTypeSubEditorType.OneSwitchPauseTime:
                    SubEditorViewModel = new GenericAccessTimeViewModel(Editor, this, nameof(OneSwitchPauseTime), nameof(Strings.OneSwitchPauseTime), nameof(Strings.ScanTypeTitle), AccessMethodTimePresets.OneSwitchScanPauseTime);
                    break;

                case AmsScanTypeSubEditorType.InverseSpeed:
                    SubEditorViewModel = new GenericAccessTimeViewModel(Editor, this, nameof(InverseMoveTime), nameof(Strings.Speed), nameof(Strings.ScanTypeTitle), AccessMethodTimePresets.InverseScanSpeed);
                    break;
            }
        }
    }
}
