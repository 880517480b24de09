/*
 * Holds the state of the access-method settings screen for the user of the page set being edited,
 * and opens a focused sub-editor for each setting. The constructor resolves the eye tracker, the
 * list of access methods the device offers and the operating system. It then assigns Editor, whose
 * setter binds the user's settings into this view model and watches the page set's grid size, and
 * only then does Localize fill every label. Eye tracker events and grid changes re-run the warning
 * helpers, so the connection warning and the navigation-button warning follow the device and page
 * set. ShowSubEditor swaps in a new SubEditorViewModel per request, and Dispose releases the
 * bindings, the grid subscription and the eye tracker handlers.
 */
using System;
using System.ComponentModel;
using MvvmCross.Converters;
using MvvmCross.ViewModels;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Converters;
using Snap.Core.Ioc;
using Briteza.Device;
using Snap.Core.Services;
using Snap.Core.Common;
using System.Linq;
using Snap.Core.DataModel;
using Snap.Core.ViewModels.Utilities;

namespace Snap.Core.ViewModels.Editor.UserSettings.Access
{
    using UserSettings = Snap.Core.EntityModel.UserSettings;
    using Page = Snap.Core.EntityModel.Page;

    public partial class AccessMethodSettingsViewModel : SnapViewModelBase, IParentEditorViewModel
    {
        #region Fields
        /// <summary>
        /// Hands out the ICommand objects behind ShowTrackStatusCommand and CalibrateCommand; each
        /// Get call passes the command's name as its key.
        /// </summary>
        private readonly CommandDictionary _commands = new();
        /// <summary>
        /// Resolved once in the constructor. Its two events are subscribed there and removed in
        /// Dispose, because an attached handler keeps this view model reachable from the wrapper.
        /// </summary>
        private readonly IEyeControlWrapper _eyeTracker;

        /// <summary>
        /// Backing field for Editor. CurrentUser, and so every settings-backed property, reads
        /// through it.
        /// </summary>
        private IPageSetEditor _editor;
        /// <summary>
        /// Null means the chosen access method is usable. Any text makes CurrentAccessMethodIsValid
        /// false.
        /// </summary>
        private string _accessMethodWarningText;
        /// <summary>
        /// Links this view model's properties to the current user's UserSettings, using the pairs
        /// in BindingDescription. It is rebuilt on every Editor change and disposed with the view
        /// model.
        /// </summary>
        private SimpleOneWayBindingContext<AccessMethodSettingsViewModel, UserSettings> _bindingContext;
        /// <summary>
        /// False while the Editor setter builds its binding contexts; UpdateScanningTimeConstraints
        /// does nothing until it turns true again.
        /// </summary>
        private bool _bindingsFired;
        /// <summary>
        /// Localized label texts from here down to _gazeFeedbackLabel, plus
        /// _pauseAccessMethodButtonTitle and _titleLabel, are set through private setters that
        /// raise a change only when the text differs.
        /// </summary>
        private string _gazeSelectionDelayAfterPageChangeLabel; 
        private string _accessMethodHeaderLabel;
        private string _optionsHeaderLabel;
        private string _navigationTypeLabel;
        private string _holdTimeLabel;
        private string _releaseTimeLabel;
        private string _delayTimeLabel;
        private string _selectionSelectionFeedbackSoundLabel;
        private string _buttonBoundaryFeedbackSoundLabel;
        private string _requireTwoSelectionsLabel;
        private string _topBarNavButtonsAccessibleLabel;
        private string _highlightingLabel;
        private string _feedbackVoiceLabel;
        private string _scanTypeLabel;
        private string _scanPatternLabel;
        private string _zoomLabel;
        private string _selectionTypeLabel;
        private string _windowsControlTypeLabel;
        private string _showTrackStatusLabel;
        private string _calibrateLabel;
        private string _gazeSelectionTrackGazePositionLabel;
        private string _gazeOffscreenPauseLabel;
        private string _gazeOffscreenMenuLabel;
        private string _gazeCalibrationSettingsLabel;
        private string _gazeFeedbackLabel;
        /// <summary>
        /// Weak subscription to the page set's GridDimension property. It is replaced on each
        /// Editor change and disposed in Dispose.
        /// </summary>
        private IDisposable _gridDimensionSubscription;
        /// <summary>
        /// Holds an empty string when the navigation buttons fit the grid, and warning text
        /// otherwise.
        /// </summary>
        private string navigationButtonWarningLabel;
        private string _pauseAccessMethodButtonTitle;
        private string _titleLabel;
        /// <summary>
        /// The fields from here to _gazeCalibrationStepthrough back properties that the settings
        /// binding fills. Their setters change only the field and raise notifications; nothing in
        /// this class writes them back to UserSettings.
        /// </summary>
        private AccessMethodHighlightType _touchEnterHighlightType;
        private AccessMethodHighlightType _touchExitHighlightType;
        private bool _touchExitUseFeedbackVoice;
        private AccessMethodHighlightType _auditoryTouchHighlightType;
        private ScanType _scanningScanType;
        private int _scanningAutoScanTime;
        private int _scanningOneSwitchPauseTime;
        private ScanPattern _scanningScanPattern;
        private AccessMethodHighlightType _scanningHighlightType;
        private bool _scanningUseFeedbackVoice;
        private GazeSelectionActivationMethod _gazeSelectionActivationMethod;
        private MouseDwellSelectType _mouseDwellSelectionType;
        private int _mouseDwellTime;
        private SwitchHotKey _mouseDwellSwitch;
        private AccessMethodHighlightType _mouseDwellHighlightType;
        private bool _mouseDwellUseFeedbackVoice;
        private SwitchHotKey _gazeSelectionSwitch;
        private bool _gazeSelectionUseFeedbackVoice;
        private int _gazeSelectionDwellTime;
        private DwellFeedbackType _gazeSelectionDwellFeedbackType;
        private StaticFeedbackType _gazeSelectionStaticFeedbackType;
        private BritezaColor _gazeSelectionFeedbackColor;
        private double _gazeSelectionFeedbackRadius;
        private bool _gazeSelectionOffscreenPause;
        private bool _gazeSelectionOffscreenSleep;
        private bool _gazeSelectionOffscreenNativeAccess;
        private GazeCalibrationNumberOfPoints _gazeCalibrationNumberOfPoints;
        private GazeCalibrationEyeToTrack _gazeCalibrationEyeToTrack;
        private bool _gazeCalibrationRandomize;
        private bool _gazeCalibrationStepthrough;
        /// <summary>
        /// Binds FeedbackVoice to the Info of the user's fallback feedback voice. It is rebuilt
        /// when Editor or AccessMethodType changes.
        /// </summary>
        private SimpleOneWayBindingContext<AccessMethodSettingsViewModel, Voice> _voiceBindingContext;

        #endregion

        #region Properties
        /// <summary>
        /// These converters turn enum values into display strings for the summary labels. The first
        /// three are public and the rest private.
        /// </summary>
        public IMvxValueConverter SwitchTypeConverter { get; } = new SwitchHotKeyValueConverter();
        public IMvxValueConverter MouseDwellSelectTypeConverter { get; } = new MouseDwellSelectTypeValueConverter();
        public IMvxValueConverter GazeActivationTypeConverter { get; } = new ActivationMethodValueConverter();
        private IMvxValueConverter DwellFeedbackConverter { get; } = new DwellFeedbackValueConverter();
        private IMvxValueConverter StaticFeedbackConverter { get; } = new StaticFeedbackValueConverter();
        private IMvxValueConverter NumberOfPointsConverter { get; } = new GazeCalibrationNumberOfPointsValueConverter();
        private IMvxValueConverter EyeToTrackConverter { get; } = new GazeCalibrationEyeToTrackValueConverter();
        /// <summary>
        /// Static, so every instance of this view model shares one applet object of each kind. The
        /// commands launch TrackStatusApplet and CalibrateApplet.
        /// </summary>
        private static EyeControlApplet TrackStatusApplet { get; } = new TrackStatusApplet();
        private static EyeControlApplet CalibrateApplet { get; } = new CalibrateApplet();
        private static EyeControlApplet EyeGazeSettingsApplet { get; } = new EyeGazeSettingsApplet();
        #endregion

        #region Constructor

        public AccessMethodSettingsViewModel(IPageSetEditor editor)
        {
            // Resolved through CoreIoc.Provider rather than passed in, so an IEyeControlWrapper
            // must be registered before this view model is created.
            _eyeTracker = CoreIoc.Provider.Resolve<IEyeControlWrapper>();
            // The handlers refresh WindowsControlMode and the access-method warning; Dispose
            // removes both again.
            _eyeTracker.OnWindowsControlModeChanged += OnEyeTrackingWindowsControlModeChanged;
            _eyeTracker.OnEyeTrackerConnectionStateChanged += OnEyeTrackerConnectionStateChanged;
            // A snapshot taken once. UpdateAccessMethodWarningText reports any chosen method that
            // is not in this list as not available.
            _accessMethods = CoreIoc.Provider.Resolve<IAccessMethodTypeService>().GetAllAccessMethods();
            // Decides which not-connected message the gaze warning uses.
            _operatingSystem = CoreIoc.Provider.Resolve<IDevice>().GetInfo().OperatingSystem;

            // Assigning Editor builds the settings bindings and the grid subscription. With a null
            // editor, the setter's Equals check matches the initial null field and returns before
            // anything is bound.
            Editor = editor;

            // Runs after Editor so that the warning helpers it calls can already see the user's
            // settings.
            Localize();
        }
        #endregion 

        #region IDisposable
        /// <summary>
        /// Only the managed path does work: it disposes and nulls the binding contexts and the grid
        /// subscription, then removes both eye tracker handlers. Because the fields are nulled, a
        /// second call finds nothing left to dispose, and removing a handler that is already gone
        /// has no effect.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _bindingContext?.Dispose();
                _bindingContext = null;

                _voiceBindingContext?.Dispose();
                _voiceBindingContext = null;

                _gridDimensionSubscription?.Dispose();
                _gridDimensionSubscription = null;

                _eyeTracker.OnWindowsControlModeChanged -= OnEyeTrackingWindowsControlModeChanged;
                _eyeTracker.OnEyeTrackerConnectionStateChanged -= OnEyeTrackerConnectionStateChanged;
            }
        }

        /// <summary>
        /// Reached through the weak GridDimension subscription made in the Editor setter. A new
        /// grid size can make the navigation buttons fit, or stop them fitting.
        /// </summary>
        private void OnGridDimensionChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            UpdateNavigationButtonWarningLabel();
        }
        #endregion

        #region Subeditor helpers
        /// <summary>
        /// Replaces SubEditorViewModel with a new editor for the requested setting and drops the
        /// previous one. A value not listed in the switch leaves the current sub-editor in place.
        /// Only the AccessMethod editor receives a close callback, which sets SubEditorViewModel
        /// back to null.
        /// </summary>
        public void ShowSubEditor(AmsSubEditorType accessMethodSubEditor)
        {
            switch (accessMethodSubEditor)
            {
                case AmsSubEditorType.AccessMethod:
                    // Receives this view model, the name of the property it edits, a title key,
                    // and the callback that clears SubEditorViewModel.
                    SubEditorViewModel = new AccessMethodTypeViewModel(this, nameof(AccessMethodType), nameof(Strings.AccessMethod), () => SubEditorViewModel = null);
                    break;

                case AmsSubEditorType.TouchNavigationType:
                    // The picker is given this view model and the TouchNavigationType property
                    // name, so it works on that property here.
                    SubEditorViewModel = new EnumPickerViewModel(this, nameof(TouchNavigationType), nameof(Strings.NavigationTypeTitle), nameof(Strings.AccessMethod), null, null, true);
                    break;

                case AmsSubEditorType.TouchEnterHoldTime:
                    // Hold-time editors pass true and release-time editors pass false in the same
                    // argument slot, each with its matching title key.
                    SubEditorViewModel = new AccessMethodSettingHoldReleaseTimeViewModel(Editor, this, nameof(TouchEnterHoldTime), null, true, nameof(Strings.HoldTimeTitle), nameof(Strings.AccessMethod));
                    break;

                case AmsSubEditorType.TouchEnterReleaseTime:
                    SubEditorViewModel = new AccessMethodSettingHoldReleaseTimeViewModel(Editor, this, nameof(TouchEnterReleaseTime), null, false, nameof(Strings.ConnectMultipleTapsTitle), nameof(Strings.AccessMethod));
                    break;

                case AmsSubEditorType.TouchEnterDelayTime:
                    // Delay-time editors use the longer constructor with a fixed set of numbers.
                    // The scanning release editor further down passes the same set, except 100 in
                    // place of 250.
                    SubEditorViewModel = new AccessMethodSettingHoldReleaseTimeViewModel(Editor, this, nameof(TouchEnterDelayTime), 1000, 2000, 3000, 250, 5000, nameof(Strings.DelayTime), nameof(Strings.DelayTime), nameof(Strings.AccessMethod));
                    break;

                case AmsSubEditorType.TouchEnterHighlighting:
                    // The touch variants pass true here, while the mouse dwell and scanning
                    // highlight editors pass false.
                    SubEditorViewModel = new AccessMethodSettingHighlightViewModel(Editor, true, nameof(Strings.Highlighting));
                    break;

                case AmsSubEditorType.TouchExitHoldTime:
                    SubEditorViewModel = new AccessMethodSettingHoldReleaseTimeViewModel(Editor, this, nameof(TouchExitHoldTime), null, true, nameof(Strings.HoldTimeTitle), nameof(Strings.AccessMethod));
                    break;

                case AmsSubEditorType.TouchExitReleaseTime:
                    SubEditorViewModel = new AccessMethodSettingHoldReleaseTimeViewModel(Editor, this, nameof(TouchExitReleaseTime), null, false, nameof(Strings.ConnectMultipleTapsTitle), nameof(Strings.AccessMethod));
                    break;

                case AmsSubEditorType.TouchExitDelayTime:
                    SubEditorViewModel = new AccessMethodSettingHoldReleaseTimeViewModel(Editor, this, nameof(TouchExitDelayTime), 1000, 2000, 3000, 250, 5000, nameof(Strings.DelayTime), nameof(Strings.DelayTime), nameof(Strings.AccessMethod));
                    break;

                case AmsSubEditorType.TouchExitHighlighting:
                    SubEditorViewModel = new AccessMethodSettingHighlightViewModel(Editor, true, nameof(Strings.Highlighting));
                    break;

                case AmsSubEditorType.TouchExitFeedbackVoice:
                    SubEditorViewModel = new AccessMethodSettingFeedbackVoiceViewModel(Editor, nameof(Strings.FeedbackTitle));
                    break;
                case AmsSubEditorType.AuditoryTouchHoldTime:
                    SubEditorViewModel = new AccessMethodSettingHoldReleaseTimeViewModel(Editor, this, nameof(AuditoryTouchHoldTime), null, true, nameof(Strings.HoldTimeTitle), nameof(Strings.AccessMethod));
                    break;

                case AmsSubEditorType.AuditoryTouchReleaseTime:
                    SubEditorViewModel = new AccessMethodSettingHoldReleaseTimeViewModel(Editor, this, nameof(AuditoryTouchReleaseTime), null, false, nameof(Strings.ConnectMultipleTapsTitle), nameof(Strings.AccessMethod));
                    break;

                case AmsSubEditorType.AuditoryTouchDelayTime:
                    SubEditorViewModel = new AccessMethodSettingHoldReleaseTimeViewModel(Editor, this, nameof(AuditoryTouchDelayTime), 1000, 2000, 3000, 250, 5000, nameof(Strings.DelayTime), nameof(Strings.DelayTime), nameof(Strings.AccessMethod));
                    break;

                case AmsSubEditorType.AuditoryTouchHighlighting:
                    SubEditorViewModel = new AccessMethodSettingHighlightViewModel(Editor, true, nameof(Strings.Highlighting));
                    break;

                case AmsSubEditorType.AuditoryTouchFeedbackVoice:
                    SubEditorViewModel = new AccessMethodSettingFeedbackVoiceViewModel(Editor, nameof(Strings.FeedbackTitle));
                    break;

                case AmsSubEditorType.MouseDwellSelectionType:
                    // The mouse dwell and gaze selection editors get the page set editor and a
                    // title key, but not this view model.
                    SubEditorViewModel = new MouseDwellSelectionTypeViewModel(Editor, nameof(Strings.SelectionTypeTitle));
                    break;

                case AmsSubEditorType.MouseDwellHighlighting:
                    SubEditorViewModel = new AccessMethodSettingHighlightViewModel(Editor, false, nameof(Strings.Highlighting));
                    break;

                case AmsSubEditorType.MouseDwellFeedbackVoice:
                    SubEditorViewModel = new AccessMethodSettingFeedbackVoiceViewModel(Editor, nameof(Strings.FeedbackTitle));
                    break;
                
                case AmsSubEditorType.ScanningScanType:
                    SubEditorViewModel = new AccessMethodSettingScanningTypeViewModel(Editor);
                    break;

                case AmsSubEditorType.ScanningScanPattern:
                    SubEditorViewModel = new AccessMethodSettingScanningPatternViewModel(Editor);
                    break;

                case AmsSubEditorType.ScanningHighlighting:
                    SubEditorViewModel = new AccessMethodSettingHighlightViewModel(Editor, false, nameof(Strings.Highlighting));
                    break;

                case AmsSubEditorType.ScanningHoldTime:
                    SubEditorViewModel = new AccessMethodSettingHoldReleaseTimeViewModel(Editor, this, nameof(ScanningHoldTime), null, true, nameof(Strings.HoldTimeTitle), nameof(Strings.AccessMethod));
                    break;

                case AmsSubEditorType.ScanningReleaseTime:
                    // The scanning release time is capped at half the current scan interval. For
                    // example, AutoScan with ScanningAutoscanTime 3000 gives a cap of 1500, and
                    // OneSwitch with a pause of 1001 gives 500 through integer division. Any other
                    // scan type passes null, meaning no cap.
                    HoldReleaseLimitingPropertyInfo lockedReleaseProperty = null;
                    if (ScanningScanType == ScanType.AutoScan)
                    {
                        lockedReleaseProperty = new HoldReleaseLimitingPropertyInfo(Strings.AutoscanSpeed, ScanningAutoscanTime / 2, true);
                    }
                    else if (ScanningScanType == ScanType.OneSwitch)
                    {
                        lockedReleaseProperty = new HoldReleaseLimitingPropertyInfo(Strings.OneSwitchPauseTime, (ScanningOneSwitchPauseTime / 2), true);
                    }

                    // The editor is handed the same limit that UpdateScanningTimeConstraints
                    // enforces, together with the localized name of the setting that produces it.
                    SubEditorViewModel = new AccessMethodSettingHoldReleaseTimeViewModel(Editor, this, nameof(ScanningReleaseTime), lockedReleaseProperty, 1000, 2000, 3000, 100, 5000, nameof(Strings.DelayTime), nameof(Strings.DelayTime), nameof(Strings.AccessMethod));
                    break;

                case AmsSubEditorType.ScanningFeedbackVoice:
                    SubEditorViewModel = new AccessMethodSettingFeedbackVoiceViewModel(Editor, nameof(Strings.FeedbackTitle));
                    break;

                case AmsSubEditorType.GazeSelectionActivationType:
                    SubEditorViewModel = new GazeSelectionActivationTypeViewModel(Editor, nameof(Strings.SelectionTypeTitle));
                    break;

                case AmsSubEditorType.GazeSelectionFeedback:
                    SubEditorViewModel = new GazeSelectionFeedbackViewModel(Editor, nameof(Strings.GazeFeedbackTitle));
                    break;

                case AmsSubEditorType.GazeSelectionWindowsControlType:
                    // Takes no page set editor, because WindowsControlMode is stored on the eye
                    // tracker and not in user settings.
                    SubEditorViewModel = new GazeSelectionWindowsControlTypeViewModel(nameof(Strings.AccessMethod));
                    break;

                case AmsSubEditorType.GazeSelectionFeedbackVoice:
                    SubEditorViewModel = new AccessMethodSettingFeedbackVoiceViewModel(Editor, nameof(Strings.FeedbackTitle));
                    break;

                case AmsSubEditorType.GazeSelectionOffscreenMenu:
                    SubEditorViewModel = new GazeSelectionOffscreenMenuViewModel(Editor, nameof(Strings.OffscreenMenuTitle), nameof(Strings.AccessMethod));
                    break;
                
                case AmsSubEditorType.GazeSelectionDelayAfterPageChange:
                    // Uses the generic time editor bound to GazeSelectionDelayAfterPageChange,
                    // with the None highlight string among its label arguments.
                    SubEditorViewModel = new GenericAccessTimeViewModel(Editor, this, nameof(GazeSelectionDelayAfterPageChange), nameof(Strings.GazeSelectionDelayAfterPageChangeTitle), nameof(Strings.AccessMethod), 0, 2000, 5000, 0, 10000, nameof(Strings.AccessMethodHighlightType_None), null, null);
                    break;

                case AmsSubEditorType.GazeSelectionCalibration:
                    SubEditorViewModel = new GazeCalibrationSettingsViewModel(Editor, nameof(Strings.GazeCalibrationSettings));
                    break;
            }
        }

        /// <summary>
        /// Raised by the eye tracker. WindowsControlMode is read straight from the tracker, so only
        /// the notification needs repeating.
        /// </summary>
        private void OnEyeTrackingWindowsControlModeChanged(object sender, WindowsControlMode e)
        {
            RaisePropertyChanged(() => WindowsControlMode);
        }

        /// <summary>
        /// A connection change can add or remove the GazeSelection warning. AccessMethodType is
        /// raised too, so views bound to it refresh.
        /// </summary>
        private void OnEyeTrackerConnectionStateChanged(object sender, bool isConnected)
        {
            UpdateAccessMethodWarningText();
            RaisePropertyChanged(() => AccessMethodType);
        }
        #endregion

        #region Private helpers
        /// <summary>
        /// Shows the warning only when the user wants button navigation and
        /// Page.CanShowNavigationButtons rejects the page set's grid dimension; otherwise the label
        /// is emptied. A non-null settings object means Editor and PageSet were reachable, which
        /// the _editor.PageSet lookup depends on.
        /// </summary>
        private void UpdateNavigationButtonWarningLabel()
        {
            var settings = CurrentUser?.Settings;
            if (settings != null && settings.UseButtonNavigation && !Page.CanShowNavigationButtons(_editor.PageSet.GridDimension))
            {
                NavigationButtonWarningLabel = Strings.NavigationButtonsNotShownWarning;
            }
            else
            {
                NavigationButtonWarningLabel = string.Empty;
            }
        }

        /// <summary>
        /// There are three outcomes. A method missing from the device list gives
        /// AccessMethodNotAvailable. GazeSelection with no tracker connected gives a
        /// Windows-specific or a general not-connected message. Anything else gives null, which
        /// makes CurrentAccessMethodIsValid true.
        /// </summary>
        private void UpdateAccessMethodWarningText()
        {
            if (_accessMethods.Contains(AccessMethodType))
            {
                if (AccessMethodType == AccessMethodType.GazeSelection
                    && !_eyeTracker.IsEyeTrackerConnected)
                {
                    AccessMethodWarningText = _operatingSystem == Briteza.Device.OperatingSystem.Windows ? Strings.TDEyeTrackingDeviceNotConnected : Strings.EyeTrackerNotConnected;
                    return;
                }

                AccessMethodWarningText = null;
            }
            else
            {
                AccessMethodWarningText = Strings.AccessMethodNotAvailable;
            }
        }

        /// <summary>
        /// Keeps ScanningReleaseTime at or below half the scan interval for AutoScan and OneSwitch.
        /// For example, with an autoscan time of 1500 and a release time of 900 the cap is 750, so
        /// ScanningReleaseTime is set to 750, and its setter saves that value. Other scan types
        /// leave the release time alone.
        /// </summary>
        private void UpdateScanningTimeConstraints()
        {
            // While the Editor setter is building bindings, the scan type and intervals can be
            // partly assigned. Clamping at that point could cut the release time against an
            // interval that is not yet loaded.
            if (!_bindingsFired)
            {
                return;
            }

            if (_scanningScanType == ScanType.AutoScan && ScanningReleaseTime > (ScanningAutoscanTime / 2))
            {
                // Assigning through the property, not a field, also saves the clamped value and
                // raises ScanningDelayTimeValueLabel.
                ScanningReleaseTime = (ScanningAutoscanTime / 2);
            }
            else if (_scanningScanType == ScanType.OneSwitch && ScanningReleaseTime > (ScanningOneSwitchPauseTime / 2))
            {
                ScanningReleaseTime = (ScanningOneSwitchPauseTime / 2);
            }
        }
        #endregion 

        #region Localize
        /// <summary>
        /// Reapplies every localized text from Strings. It runs at construction and is public, so
        /// it can run again. Each label setter raises a change only when its text actually differs.
        /// </summary>
        public void Localize()
        {
            AccessMethodHeaderLabel = Strings.AccessMethod;
            OptionsHeaderLabel = Strings.OptionsTitle;

            NavigationTypeLabel = Strings.NavigationType;
            HoldTimeLabel = Strings.HoldTime;
            ReleaseTimeLabel = Strings.ConnectMultipleTapsLong;
            DelayTimeLabel = Strings.DelayTime;
            SelectionFeedbackSoundLabel = Strings.SelectionFeedbackSound;
            ButtonBoundaryFeedbackSoundLabel = Strings.ButtonBoundaryFeedbackSound;
            RequireTwoSelectionsLabel = Strings.AudioCueOnFirstSelection;
            TopBarNavButtonsAccessibleLabel = Strings.AccessibleTopBarNavButtons;

            HighlightingLabel = Strings.Highlighting;
            FeedbackVoiceLabel = Strings.Feedback;

            SelectionTypeLabel = Strings.SelectionType;
            ZoomLabel = Strings.ZoomTitle;
            ScanTypeLabel = Strings.ScanType;
            ScanPatternLabel = Strings.ScanPattern2;

            WindowsControlTypeLabel = Strings.WindowsControlType;
            ShowTrackStatusLabel = Strings.ShowTrackStatusTitle;
            CalibrateLabel = Strings.CalibrateTitle;
            GazeFeedbackLabel = Strings.GazeFeedback;
            GazeCalibrationSettingsLabel = Strings.GazeCalibrationSettings;
            GazeSelectionDelayAfterPageChangeLabel = Strings.GazeSelectionDelayAfterPageChangeTitle;

            PauseAccessMethodButtonTitle = Strings.PauseAccessMethodButtonEnabledTitle2;
            GazeOffscreenPauseLabel = Strings.GazeOffscreenPause;
            GazeOffscreenMenuLabel = Strings.OffscreenMenuTitle;
            // GazeOffscreenMenuValueLabel has no backing field and is built from localized strings
            // each time it is read, so it is raised here by hand.
            RaisePropertyChanged(() => GazeOffscreenMenuValueLabel);

            // The warning labels are recomputed rather than assigned, because their text depends
            // on the current user, grid and tracker state.
            UpdateNavigationButtonWarningLabel();

            TitleLabel = Strings.AccessMethod;
            UpdateAccessMethodWarningText();
            // Passes localization on to an open sub-editor, if there is one.
            SubEditorViewModel?.TryLocalize();
        }

        #endregion
    }
}
