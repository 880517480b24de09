/*
 * Provides the bindable surface of the access-method settings view model: the Editor property that
 * wires everything up, the static binding descriptions, one property per setting, and the summary
 * labels. Settings properties come in two kinds. Some read CurrentUser.Settings directly, fall
 * back to UserSettings defaults or false without a user, and store and Save on set. Others keep a
 * private field that the binding context fills from the settings, and only raise notifications
 * when set. Summary labels are computed on every read, so each setter also raises the labels built
 * from it. Changing Editor raises the whole surface and rebuilds the bindings for the new user.
 */
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using MvvmCross.ViewModels;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Utilities;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Briteza.Tts;
using Briteza.Device;
using Snap.Core.DataModel;
using Snap.Core.ViewModels.Converters;

namespace Snap.Core.ViewModels.Editor.UserSettings.Access
{
    using UserSettings = Snap.Core.EntityModel.UserSettings;

    public partial class AccessMethodSettingsViewModel : SnapViewModelBase, IParentEditorViewModel
    {
        /// <summary>
        /// Public dispose path. It runs the managed cleanup in Dispose(bool) and tells the garbage
        /// collector not to finalize this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region SubEditorViewModel Implementation

        /// <summary>
        /// The nested editor currently shown, or null. ShowSubEditor sets it and the access method
        /// editor's close callback clears it. Assigning the same instance raises nothing.
        /// </summary>
        public IMvxViewModel SubEditorViewModel
        {
            get
            {
                return _subEditorViewModel;
            }
            set
            {
                if (Equals(this._subEditorViewModel, value))
                {
                    return;
                }

                this._subEditorViewModel = value;
                RaisePropertyChanged(() => SubEditorViewModel);
            }
        }

        /// <summary>
        /// A new editor means a different user behind every property. The setter therefore raises
        /// change for each dependent property, passes the editor to an open sub-editor, and
        /// rebuilds the bindings. Order matters here: the old contexts and subscription are
        /// disposed before new ones are made, and _bindingsFired stays false until both contexts
        /// and the grid subscription exist.
        /// </summary>
        public IPageSetEditor Editor
        {
            get
            {
                return this._editor;
            }
            set
            {
                if (Equals(this._editor, value))
                {
                    return;
                }

                this._editor = value;
                // CurrentUser is raised first; every property after it reads its value through
                // CurrentUser.
                RaisePropertyChanged(() => CurrentUser);
                RaisePropertyChanged(() => AccessMethodType);
                RaisePropertyChanged(() => IsScanningAccessMethod);
                RaisePropertyChanged(() => IsMouseDwellAccessMethod);
                RaisePropertyChanged(() => IsGazeSelectionAccessMethod);
                RaisePropertyChanged(() => IsWindowsControlModeVisible);

                RaisePropertyChanged(() => ShowTouchNavigationType);
                RaisePropertyChanged(() => TouchNavigationType);
                RaisePropertyChanged(() => TouchSelectionFeedbackSound);

                RaisePropertyChanged(() => TouchEnterHoldTime);
                RaisePropertyChanged(() => TouchEnterHoldTimeValueLabel);
                RaisePropertyChanged(() => TouchEnterReleaseTime);
                RaisePropertyChanged(() => TouchEnterReleaseTimeValueLabel);
                RaisePropertyChanged(() => TouchEnterDelayTime);
                RaisePropertyChanged(() => TouchEnterDelayTimeValueLabel);
                RaisePropertyChanged(() => TouchEnterSelectionFeedbackSound);
                RaisePropertyChanged(() => TouchEnterTopBarNavButtonsAccessible);

                RaisePropertyChanged(() => TouchExitHoldTime);
                RaisePropertyChanged(() => TouchExitHoldTimeValueLabel);
                RaisePropertyChanged(() => TouchExitReleaseTime);
                RaisePropertyChanged(() => TouchExitReleaseTimeValueLabel);
                RaisePropertyChanged(() => TouchExitDelayTime);
                RaisePropertyChanged(() => TouchExitDelayTimeValueLabel);
                RaisePropertyChanged(() => TouchExitSelectionFeedbackSound);
                RaisePropertyChanged(() => TouchExitTopBarNavButtonsAccessible);

                RaisePropertyChanged(() => AuditoryTouchHoldTime);
                RaisePropertyChanged(() => AuditoryTouchHoldTimeValueLabel);
                RaisePropertyChanged(() => AuditoryTouchReleaseTime);
                RaisePropertyChanged(() => AuditoryTouchReleaseTimeValueLabel);
                RaisePropertyChanged(() => AuditoryTouchDelayTime);
                RaisePropertyChanged(() => AuditoryTouchDelayTimeValueLabel);
                RaisePropertyChanged(() => AuditoryTouchSelectionFeedbackSound);
                RaisePropertyChanged(() => AuditoryTouchTopBarNavButtonsAccessible);
                RaisePropertyChanged(() => AuditoryTouchRequireTwoSelections);
                RaisePropertyChanged(() => AuditoryTouchButtonBoundaryFeedbackSound);

                RaisePropertyChanged(() => ScanningHoldTime);
                RaisePropertyChanged(() => ScanningHoldTimeValueLabel);
                RaisePropertyChanged(() => ScanningReleaseTime);
                RaisePropertyChanged(() => ScanningDelayTimeValueLabel);
                RaisePropertyChanged(() => ScanningZoom);
                RaisePropertyChanged(() => ScanningPauseAccessMethodButtonEnabled);
                RaisePropertyChanged(() => ScanningSelectionFeedbackSound);

                RaisePropertyChanged(() => MouseDwellPauseAccessMethodButtonEnabled);
                RaisePropertyChanged(() => GazeSelectionPauseAccessMethodButtonEnabled);
                RaisePropertyChanged(() => MouseDwellSelectionFeedbackSound);
                RaisePropertyChanged(() => MouseDwellTopBarNavButtonsAccessible);

                RaisePropertyChanged(() => GazeSelectionDelayAfterPageChange);
                RaisePropertyChanged(() => GazeSelectionDelayAfterPageChangeValueLabel);
                RaisePropertyChanged(() => GazeSelectionSelectionFeedbackSound);
                RaisePropertyChanged(() => GazeSelectionTopBarNavButtonsAccessible);
                RaisePropertyChanged(() => GazeSelectionOffscreenPauseIos);

                RaisePropertyChanged(() => FallbackAudioFeedbackVoice);
                RaisePropertyChanged(() => FeedbackVoice);
                RaisePropertyChanged(() => AuditoryTouchFeedbackVoiceValueLabel);

                // Editor itself is raised only after all of its dependents.
                RaisePropertyChanged(() => Editor);

                if (SubEditorViewModel != null)
                {
                    // Passes the new editor to an open sub-editor through TrySetPageSetEditor.
                    SubEditorViewModel.TrySetPageSetEditor(value);
                }

                // Disposed before the new ones are built, so only one settings context, one voice
                // context and one grid subscription are alive at a time.
                _bindingContext?.Dispose();
                _bindingContext = null;

                _voiceBindingContext?.Dispose();
                _voiceBindingContext = null;

                _gridDimensionSubscription?.Dispose();
                _gridDimensionSubscription = null;

                // With no user nothing is rebound. Settings-backed properties then report their
                // defaults, and field-backed ones keep whatever values they last received.
                var settings = CurrentUser;
                if (settings != null)
                {
                    // Cleared before the contexts are built, so any setter that runs during
                    // construction skips the scanning clamp.
                    _bindingsFired = false;
                    // Builds the context from BindingDescription. After the old contexts were
                    // disposed, this is the only route from the new user's settings to the
                    // field-backed properties.
                    _bindingContext = new SimpleOneWayBindingContext<AccessMethodSettingsViewModel, UserSettings>(this, CurrentUser.Settings, BindingDescription, true);
                    // The voice context reads FallbackAudioFeedbackVoice, which dereferences
                    // CurrentUser, so it is built only inside this user check.
                    _voiceBindingContext = new SimpleOneWayBindingContext<AccessMethodSettingsViewModel, Voice>(this, FallbackAudioFeedbackVoice, VoiceBindingDescription, true);

                    // Subscribes by the literal name "GridDimension", so the string has to match
                    // the page set's property name.
                    _gridDimensionSubscription = _editor.PageSet.SafeWeakSubscribe<GridDimension>("GridDimension", OnGridDimensionChanged);

                    UpdateNavigationButtonWarningLabel();

                    // Set only now, so the UpdateScanningTimeConstraints call below is the first
                    // that can clamp ScanningReleaseTime for this user.
                    _bindingsFired = true;

                    UpdateScanningTimeConstraints();
                }
            }
        }

        #endregion

        #region AccessMethodType
        /// <summary>
        /// A single pair linking FeedbackVoice to the Info of a Voice; the Voice supplied is the
        /// user's fallback feedback voice.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<AccessMethodSettingsViewModel, Voice> VoiceBindingDescription =
            new()
            {
                { vm => vm.FeedbackVoice, m => m.Info},
            };

        /// <summary>
        /// Each entry pairs a view model property with the UserSettings property that feeds it.
        /// Some names differ between the two sides, such as MouseDwellTime from
        /// MouseDwellDwellTime, MouseDwellSwitch from MouseDwellSwitchInput and
        /// ScanningAutoscanTime from ScanningAutoscanMoveTime. A field-backed property only
        /// receives values if it has an entry here.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<AccessMethodSettingsViewModel, UserSettings> BindingDescription =
            new()
            {
                { vm => vm.AccessMethodType, m => m.AccessMethodType },
                { vm => vm.TouchNavigationType, m => m.TouchNavigationType },
                { vm => vm.TouchSelectionFeedbackSound, m => m.TouchSelectionFeedbackSound },
                { vm => vm.TouchEnterHoldTime, m => m.TouchEnterHoldTime },
                { vm => vm.TouchEnterReleaseTime, m => m.TouchEnterReleaseTime },
                { vm => vm.TouchEnterDelayTime, m => m.TouchEnterDelayTime },
                { vm => vm.TouchEnterHighlightType, m => m.TouchEnterHighlightType },
                { vm => vm.TouchEnterSelectionFeedbackSound, m => m.TouchEnterSelectionFeedbackSound },
                { vm => vm.TouchExitHoldTime, m => m.TouchExitHoldTime },
                { vm => vm.TouchExitReleaseTime, m => m.TouchExitReleaseTime },
                { vm => vm.TouchExitDelayTime, m => m.TouchExitDelayTime },
                { vm => vm.TouchExitHighlightType, m => m.TouchExitHighlightType },
                { vm => vm.TouchExitUseFeedbackVoice, m => m.TouchExitUseFeedbackVoice },
                { vm => vm.TouchExitSelectionFeedbackSound, m => m.TouchExitSelectionFeedbackSound },

                { vm => vm.AuditoryTouchHoldTime, m => m.AuditoryTouchHoldTime },
                { vm => vm.AuditoryTouchReleaseTime, m => m.AuditoryTouchReleaseTime },
                { vm => vm.AuditoryTouchDelayTime, m => m.AuditoryTouchDelayTime },
                { vm => vm.AuditoryTouchHighlightType, m => m.AuditoryTouchHighlightType },
                { vm => vm.AuditoryTouchSelectionFeedbackSound, m => m.AuditoryTouchSelectionFeedbackSound },
                { vm => vm.AuditoryTouchButtonBoundaryFeedbackSound, m => m.AuditoryTouchButtonBoundaryFeedbackSound },
                { vm => vm.AuditoryTouchRequireTwoSelections, m => m.AuditoryTouchRequireTwoSelections },

                { vm => vm.MouseDwellSelectType, m => m.MouseDwellSelectType },
                { vm => vm.MouseDwellTime, m => m.MouseDwellDwellTime },
                { vm => vm.MouseDwellSwitch, m => m.MouseDwellSwitchInput },
                { vm => vm.MouseDwellHighlightType, m => m.MouseDwellHighlightType },
                { vm => vm.MouseDwellUseFeedbackVoice, m => m.MouseDwellUseFeedbackVoice },
                { vm => vm.MouseDwellPauseAccessMethodButtonEnabled, m => m.MouseDwellPauseAccessMethodButtonEnabled },
                { vm => vm.MouseDwellSelectionFeedbackSound, m => m.MouseDwellSelectionFeedbackSound },

                { vm => vm.ScanningScanType, m => m.ScanningScanType },
                { vm => vm.ScanningScanPattern, m => m.ScanningScanPattern },
                { vm => vm.ScanningHighlightType, m => m.ScanningHighlightType },
                { vm => vm.ScanningHoldTime, m => m.ScanningHoldTime },
                { vm => vm.ScanningReleaseTime, m => m.ScanningReleaseTime },
                { vm => vm.ScanningAutoscanTime, m => m.ScanningAutoscanMoveTime },
                { vm => vm.ScanningOneSwitchPauseTime, m => m.ScanningOneSwitchPauseTime },
                { vm => vm.ScanningUseFeedbackVoice, m => m.ScanningUseFeedbackVoice },
                { vm => vm.ScanningZoom, m => m.ScanningZoom },
                { vm => vm.ScanningPauseAccessMethodButtonEnabled, m => m.ScanningPauseAccessMethodButtonEnabled },
                { vm => vm.ScanningSelectionFeedbackSound, m => m.ScanningSelectionFeedbackSound },

                { vm => vm.GazeSelectionSwitch, m => m.GazeSelectionSwitchInput },
                { vm => vm.GazeSelectionUseFeedbackVoice, m => m.GazeSelectionUseFeedbackVoice },
                { vm => vm.GazeSelectionPauseAccessMethodButtonEnabled, m => m.GazeSelectionPauseAccessMethodButtonEnabled },
                { vm => vm.GazeSelectionOffscreenPause, m => m.GazeSelectionOffscreenPause },
                { vm => vm.GazeSelectionOffscreenSleep, m => m.GazeSelectionOffscreenSleep },
                { vm => vm.GazeSelectionOffscreenNativeAccess, m => m.GazeSelectionOffscreenNativeAccess },
                { vm => vm.GazeSelectionSelectionFeedbackSound, m => m.GazeSelectionSelectionFeedbackSound },
                { vm => vm.GazeSelectionActivationMethod, m => m.GazeSelectionActivationMethod },
                { vm => vm.GazeSelectionDwellTime, m => m.GazeSelectionDwellTime },
                { vm => vm.GazeSelectionDwellFeedbackType, m => m.GazeSelectionDwellFeedbackType },
                { vm => vm.GazeSelectionStaticFeedbackType, m => m.GazeSelectionStaticFeedbackType },
                { vm => vm.GazeSelectionFeedbackColor, m => m.GazeSelectionFeedbackColor },
                { vm => vm.GazeSelectionFeedbackRadius, m => m.GazeSelectionFeedbackRadius },

                { vm => vm.GazeCalibrationNumberOfPoints, m => m.GazeCalibrationNumberOfPoints },
                { vm => vm.GazeCalibrationEyeToTrack, m => m.GazeCalibrationEyeToTrack },
                { vm => vm.GazeCalibrationRandomize, m => m.GazeCalibrationRandomize },
                { vm => vm.GazeCalibrationStepthrough, m => m.GazeCalibrationStepthrough },
            };

        /// <summary>
        /// Filled once in the constructor and compared against AccessMethodType by
        /// UpdateAccessMethodWarningText.
        /// </summary>
        private readonly IEnumerable<AccessMethodType> _accessMethods;
        /// <summary>
        /// Read only when choosing between the Windows-specific and the general eye-tracker
        /// warning.
        /// </summary>
        private readonly Briteza.Device.OperatingSystem _operatingSystem;
        /// <summary>
        /// Backing field for SubEditorViewModel.
        /// </summary>
        private IMvxViewModel _subEditorViewModel;

        /// <summary>
        /// Null whenever Editor or its PageSet is null. The null-conditional chains in the
        /// properties below depend on that.
        /// </summary>
        public IUser CurrentUser
        {
            get
            {
                return Editor?.PageSet?.User;
            }
        }

        /// <summary>
        /// Without settings, the getter returns UserSettings.DefaultAccessMethodType. Setting a new
        /// value with a user present stores it, derives button navigation, refreshes both warnings,
        /// saves, and rebinds the feedback voice. Without a user, only the notifications are
        /// raised.
        /// </summary>
        public AccessMethodType AccessMethodType
        {
            get
            {
                return CurrentUser?.Settings?.AccessMethodType ?? UserSettings.DefaultAccessMethodType;
            }
            set
            {
                if (AccessMethodType == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.AccessMethodType = value;
                    var navigationType = AccessMethodHelper.GetActiveNavigationType(Editor?.PageSet);
                    // Both the page set preference and the settings flag take the same value:
                    // false only for Swipe, true for every other navigation type.
                    CurrentUser.PageSet.PreferNavigationButtons = settings.UseButtonNavigation = navigationType != NavigationType.Swipe;
                    UpdateNavigationButtonWarningLabel();
                    UpdateAccessMethodWarningText();
                    settings.Save();

                    // The voice context is disposed and rebuilt against whatever
                    // FallbackAudioFeedbackVoice returns after the change.
                    _voiceBindingContext?.Dispose();
                    this._voiceBindingContext = new SimpleOneWayBindingContext<AccessMethodSettingsViewModel, Voice>(this, FallbackAudioFeedbackVoice, VoiceBindingDescription, true);
                }

                // These flags are derived from AccessMethodType, so they are raised alongside it.
                RaisePropertyChanged(() => IsScanningAccessMethod);
                RaisePropertyChanged(() => IsMouseDwellAccessMethod);
                RaisePropertyChanged(() => IsGazeSelectionAccessMethod);
                RaisePropertyChanged(() => IsWindowsControlModeVisible);
                RaisePropertyChanged(() => AccessMethodType);
            }
        }

        /// <summary>
        /// True exactly when AccessMethodWarningText is null. An empty string would still count as
        /// a warning.
        /// </summary>
        public bool CurrentAccessMethodIsValid
        {
            get
            {
                return AccessMethodWarningText == null;
            }
        }

        /// <summary>
        /// Fed only by UpdateAccessMethodWarningText. CurrentAccessMethodIsValid is raised together
        /// with it, because that flag is derived from this text.
        /// </summary>
        public string AccessMethodWarningText
        {
            get
            {
                return _accessMethodWarningText;
            }
            private set
            {
                if (string.Equals(this._accessMethodWarningText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._accessMethodWarningText = value;
                RaisePropertyChanged(() => CurrentAccessMethodIsValid);
                RaisePropertyChanged(() => AccessMethodWarningText);
            }
        }
        #endregion

        #region TouchNavigationType
        /// <summary>
        /// True when there is no user or page set, so the option shows until a page set says
        /// otherwise.
        /// </summary>
        public bool ShowTouchNavigationType
        {
            get
            {
                return CurrentUser?.PageSet?.HasSwipeNavigationCapability ?? true;
            }
        }

        /// <summary>
        /// Changing it affects button navigation only while the current access method is Touch; for
        /// any other method, only the stored value changes.
        /// </summary>
        public NavigationType TouchNavigationType
        {
            get
            {
                return CurrentUser?.Settings?.TouchNavigationType ?? UserSettings.DefaultNavigationType;
            }
            set
            {
                if (TouchNavigationType == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.TouchNavigationType = value;
                    if (settings.AccessMethodType == AccessMethodType.Touch)
                    {
                        // Any navigation type other than Swipe turns button navigation on, for
                        // both the page set and the settings.
                        CurrentUser.PageSet.PreferNavigationButtons = settings.UseButtonNavigation = value != NavigationType.Swipe;
                        UpdateNavigationButtonWarningLabel();
                    }

                    settings.Save();
                }

                RaisePropertyChanged(() => TouchNavigationType);
            }
        }

        /// <summary>
        /// This is the pattern for settings-backed properties: read through CurrentUser.Settings
        /// with a fallback (false here), then store and Save only when a user exists. The change is
        /// raised either way once the equality check passes.
        /// </summary>
        public bool TouchSelectionFeedbackSound
        {
            get
            {
                return CurrentUser?.Settings?.TouchSelectionFeedbackSound ?? false;
            }
            set
            {
                if (TouchSelectionFeedbackSound == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.TouchSelectionFeedbackSound = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => TouchSelectionFeedbackSound);
            }
        }

        /// <summary>
        /// A value in milliseconds: TouchEnterHoldTimeValueLabel divides it by 1000 to show
        /// seconds. The label is raised before the value itself.
        /// </summary>
        public int TouchEnterHoldTime
        {
            get
            {
                return CurrentUser?.Settings?.TouchEnterHoldTime ?? UserSettings.DefaultHoldTime;
            }
            set
            {
                if (TouchEnterHoldTime == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.TouchEnterHoldTime = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => TouchEnterHoldTimeValueLabel);
                RaisePropertyChanged(() => TouchEnterHoldTime);
            }
        }

        /// <summary>
        /// Same pattern as the hold time, defaulting to UserSettings.DefaultReleaseTime; a value of
        /// 0 shows as Off.
        /// </summary>
        public int TouchEnterReleaseTime
        {
            get
            {
                return CurrentUser?.Settings?.TouchEnterReleaseTime ?? UserSettings.DefaultReleaseTime;
            }
            set
            {
                if (TouchEnterReleaseTime == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.TouchEnterReleaseTime = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => TouchEnterReleaseTimeValueLabel);
                RaisePropertyChanged(() => TouchEnterReleaseTime);
            }
        }

        /// <summary>
        /// Defaults to UserSettings.DefaultDelayTime. Its sub-editor uses the longer hold/release
        /// constructor with the delay-time title.
        /// </summary>
        public int TouchEnterDelayTime
        {
            get
            {
                return CurrentUser?.Settings?.TouchEnterDelayTime ?? UserSettings.DefaultDelayTime;
            }
            set
            {
                if (TouchEnterDelayTime == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.TouchEnterDelayTime = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => TouchEnterDelayTimeValueLabel);
                RaisePropertyChanged(() => TouchEnterDelayTime);
            }
        }

        public bool TouchEnterSelectionFeedbackSound
        {
            get
            {
                return CurrentUser?.Settings?.TouchEnterSelectionFeedbackSound ?? false;
            }
            set
            {
                if (TouchEnterSelectionFeedbackSound == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.TouchEnterSelectionFeedbackSound = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => TouchEnterSelectionFeedbackSound);
            }
        }

        /// <summary>
        /// The accessible-top-bar flag for the touch-enter method; it defaults to false without a
        /// user.
        /// </summary>
        public bool TouchEnterTopBarNavButtonsAccessible
        {
            get
            {
                return CurrentUser?.Settings?.TouchEnterTopBarNavButtonsAccessible ?? false;
            }
            set
            {
                if (TouchEnterTopBarNavButtonsAccessible == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.TouchEnterTopBarNavButtonsAccessible = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => TouchEnterTopBarNavButtonsAccessible);
            }
        }

        /// <summary>
        /// Field-backed: the settings binding fills it from TouchEnterHighlightType, and setting it
        /// here does not reach UserSettings.
        /// </summary>
        public AccessMethodHighlightType TouchEnterHighlightType
        {
            get
            {
                return _touchEnterHighlightType;
            }
            set
            {
                if (_touchEnterHighlightType == value)
                {
                    return;
                }

                _touchEnterHighlightType = value;
                RaisePropertyChanged(() => TouchEnterHighlightType);
            }
        }

        /// <summary>
        /// Touch-exit counterpart of TouchEnterHoldTime, stored in a separate setting with the same
        /// default.
        /// </summary>
        public int TouchExitHoldTime
        {
            get
            {
                return CurrentUser?.Settings?.TouchExitHoldTime ?? UserSettings.DefaultHoldTime;
            }
            set
            {
                if (TouchExitHoldTime == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.TouchExitHoldTime = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => TouchExitHoldTimeValueLabel);
                RaisePropertyChanged(() => TouchExitHoldTime);
            }
        }

        /// <summary>
        /// Touch-exit release time. A value of 0 makes TouchExitReleaseTimeValueLabel show Off.
        /// </summary>
        public int TouchExitReleaseTime
        {
            get
            {
                return CurrentUser?.Settings?.TouchExitReleaseTime ?? UserSettings.DefaultReleaseTime;
            }
            set
            {
                if (TouchExitReleaseTime == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.TouchExitReleaseTime = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => TouchExitReleaseTimeValueLabel);
                RaisePropertyChanged(() => TouchExitReleaseTime);
            }
        }

        /// <summary>
        /// Touch-exit delay time, saved on each change when a user exists.
        /// </summary>
        public int TouchExitDelayTime
        {
            get
            {
                return CurrentUser?.Settings?.TouchExitDelayTime ?? UserSettings.DefaultDelayTime;
            }
            set
            {
                if (TouchExitDelayTime == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.TouchExitDelayTime = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => TouchExitDelayTimeValueLabel);
                RaisePropertyChanged(() => TouchExitDelayTime);
            }
        }

        public bool TouchExitSelectionFeedbackSound
        {
            get
            {
                return CurrentUser?.Settings?.TouchExitSelectionFeedbackSound ?? false;
            }
            set
            {
                if (TouchExitSelectionFeedbackSound == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.TouchExitSelectionFeedbackSound = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => TouchExitSelectionFeedbackSound);
            }
        }

        public bool TouchExitTopBarNavButtonsAccessible
        {
            get
            {
                return CurrentUser?.Settings?.TouchExitTopBarNavButtonsAccessible ?? false;
            }
            set
            {
                if (TouchExitTopBarNavButtonsAccessible == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.TouchExitTopBarNavButtonsAccessible = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => TouchExitTopBarNavButtonsAccessible);
            }
        }

        /// <summary>
        /// Field-backed like the touch-enter highlight type, filled from TouchExitHighlightType.
        /// </summary>
        public AccessMethodHighlightType TouchExitHighlightType
        {
            get
            {
                return _touchExitHighlightType;
            }
            set
            {
                if (_touchExitHighlightType == value)
                {
                    return;
                }

                _touchExitHighlightType = value;
                RaisePropertyChanged(() => TouchExitHighlightType);
            }
        }

        /// <summary>
        /// Field-backed. A change also raises TouchExitFeedbackVoiceValueLabel, which shows On or
        /// Off from this flag.
        /// </summary>
        public bool TouchExitUseFeedbackVoice
        {
            get
            {
                return _touchExitUseFeedbackVoice;
            }
            set
            {
                if (_touchExitUseFeedbackVoice == value)
                {
                    return;
                }

                _touchExitUseFeedbackVoice = value;
                RaisePropertyChanged(() => TouchExitFeedbackVoiceValueLabel);
                RaisePropertyChanged(() => TouchExitUseFeedbackVoice);
            }
        }

        /// <summary>
        /// Auditory-touch hold time, with the same default and label rules as the touch variants.
        /// </summary>
        public int AuditoryTouchHoldTime
        {
            get
            {
                return CurrentUser?.Settings?.AuditoryTouchHoldTime ?? UserSettings.DefaultHoldTime;
            }
            set
            {
                if (AuditoryTouchHoldTime == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.AuditoryTouchHoldTime = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => AuditoryTouchHoldTimeValueLabel);
                RaisePropertyChanged(() => AuditoryTouchHoldTime);
            }
        }

        /// <summary>
        /// Auditory-touch release time; 0 shows as Off.
        /// </summary>
        public int AuditoryTouchReleaseTime
        {
            get
            {
                return CurrentUser?.Settings?.AuditoryTouchReleaseTime ?? UserSettings.DefaultReleaseTime;
            }
            set
            {
                if (AuditoryTouchReleaseTime == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.AuditoryTouchReleaseTime = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => AuditoryTouchReleaseTimeValueLabel);
                RaisePropertyChanged(() => AuditoryTouchReleaseTime);
            }
        }

        /// <summary>
        /// Auditory-touch delay time, saved on each change when a user exists.
        /// </summary>
        public int AuditoryTouchDelayTime
        {
            get
            {
                return CurrentUser?.Settings?.AuditoryTouchDelayTime ?? UserSettings.DefaultDelayTime;
            }
            set
            {
                if (AuditoryTouchDelayTime == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.AuditoryTouchDelayTime = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => AuditoryTouchDelayTimeValueLabel);
                RaisePropertyChanged(() => AuditoryTouchDelayTime);
            }
        }

        public bool AuditoryTouchSelectionFeedbackSound
        {
            get
            {
                return CurrentUser?.Settings?.AuditoryTouchSelectionFeedbackSound ?? false;
            }
            set
            {
                if (AuditoryTouchSelectionFeedbackSound == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.AuditoryTouchSelectionFeedbackSound = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => AuditoryTouchSelectionFeedbackSound);
            }
        }

        public bool AuditoryTouchTopBarNavButtonsAccessible
        {
            get
            {
                return CurrentUser?.Settings?.AuditoryTouchTopBarNavButtonsAccessible ?? false;
            }
            set
            {
                if (AuditoryTouchTopBarNavButtonsAccessible == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.AuditoryTouchTopBarNavButtonsAccessible = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => AuditoryTouchTopBarNavButtonsAccessible);
            }
        }

        /// <summary>
        /// Stored in AuditoryTouchRequireTwoSelections; the text shown next to it comes from
        /// Strings.AudioCueOnFirstSelection in Localize.
        /// </summary>
        public bool AuditoryTouchRequireTwoSelections
        {
            get
            {
                return CurrentUser?.Settings?.AuditoryTouchRequireTwoSelections ?? false;
            }
            set
            {
                if (AuditoryTouchRequireTwoSelections == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.AuditoryTouchRequireTwoSelections = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => AuditoryTouchRequireTwoSelections);
            }
        }

        /// <summary>
        /// Stored in AuditoryTouchButtonBoundaryFeedbackSound; it falls back to false without a
        /// user.
        /// </summary>
        public bool AuditoryTouchButtonBoundaryFeedbackSound
        {
            get
            {
                return CurrentUser?.Settings?.AuditoryTouchButtonBoundaryFeedbackSound ?? false;
            }
            set
            {
                if (AuditoryTouchButtonBoundaryFeedbackSound == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.AuditoryTouchButtonBoundaryFeedbackSound = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => AuditoryTouchButtonBoundaryFeedbackSound);
            }
        }

        /// <summary>
        /// Field-backed, filled from AuditoryTouchHighlightType by the binding.
        /// </summary>
        public AccessMethodHighlightType AuditoryTouchHighlightType
        {
            get
            {
                return _auditoryTouchHighlightType;
            }
            set
            {
                if (_auditoryTouchHighlightType == value)
                {
                    return;
                }

                _auditoryTouchHighlightType = value;
                RaisePropertyChanged(() => AuditoryTouchHighlightType);
            }
        }

        #endregion

        #region ScanningScanType

        /// <summary>
        /// Field-backed from ScanningScanType. A change refreshes ScanningHoldTimeEnabled and
        /// re-applies the release-time cap for the new type. For example, switching to AutoScan
        /// with an autoscan time of 1000 lowers a release time of 800 to 500.
        /// </summary>
        public ScanType ScanningScanType
        {
            get
            {
                return _scanningScanType;
            }
            set
            {
                if (_scanningScanType == value)
                {
                    return;
                }

                _scanningScanType = value;
                RaisePropertyChanged(() => ScanningHoldTimeEnabled);
                RaisePropertyChanged(() => ScanningScanType);

                // Returns early while bindings are being built, so the first clamp for a new user
                // comes from the Editor setter.
                UpdateScanningTimeConstraints();
            }
        }

        /// <summary>
        /// Bound from ScanningAutoscanMoveTime. Lowering it can lower ScanningReleaseTime; for
        /// example, 2000 caps the release time at 1000 while the scan type is AutoScan.
        /// </summary>
        public int ScanningAutoscanTime
        {
            get
            {
                return _scanningAutoScanTime;
            }
            set
            {
                if (_scanningAutoScanTime == value)
                {
                    return;
                }

                _scanningAutoScanTime = value;
                RaisePropertyChanged(() => ScanningAutoscanTime);

                UpdateScanningTimeConstraints();
            }
        }

        /// <summary>
        /// Same role as the autoscan time, but its cap applies only when the scan type is
        /// OneSwitch.
        /// </summary>
        public int ScanningOneSwitchPauseTime
        {
            get
            {
                return _scanningOneSwitchPauseTime;
            }
            set
            {
                if (_scanningOneSwitchPauseTime == value)
                {
                    return;
                }

                _scanningOneSwitchPauseTime = value;
                RaisePropertyChanged(() => ScanningOneSwitchPauseTime);

                UpdateScanningTimeConstraints();
            }
        }

        /// <summary>
        /// Field-backed; the scan pattern sub-editor does not use this view model as its parent.
        /// </summary>
        public ScanPattern ScanningScanPattern
        {
            get
            {
                return _scanningScanPattern;
            }
            set
            {
                if (_scanningScanPattern == value)
                {
                    return;
                }

                _scanningScanPattern = value;
                RaisePropertyChanged(() => ScanningScanPattern);
            }
        }

        /// <summary>
        /// Field-backed from ScanningHighlightType.
        /// </summary>
        public AccessMethodHighlightType ScanningHighlightType
        {
            get
            {
                return _scanningHighlightType;
            }
            set
            {
                if (_scanningHighlightType == value)
                {
                    return;
                }

                _scanningHighlightType = value;
                RaisePropertyChanged(() => ScanningHighlightType);
            }
        }

        /// <summary>
        /// False only for TwoSwitch scanning; ScanningScanType raises it on every change.
        /// </summary>
        public bool ScanningHoldTimeEnabled
        {
            get
            {
                return ScanningScanType != ScanType.TwoSwitch;
            }
        }

        /// <summary>
        /// Scanning hold time in milliseconds; 0 shows as Off.
        /// </summary>
        public int ScanningHoldTime
        {
            get
            {
                return CurrentUser?.Settings?.ScanningHoldTime ?? UserSettings.DefaultHoldTime;
            }
            set
            {
                if (ScanningHoldTime == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.ScanningHoldTime = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => ScanningHoldTimeValueLabel);
                RaisePropertyChanged(() => ScanningHoldTime);
            }
        }

        /// <summary>
        /// ScanningDelayTimeValueLabel formats this value. UpdateScanningTimeConstraints also
        /// assigns it, and that assignment is saved like a user edit.
        /// </summary>
        public int ScanningReleaseTime
        {
            get
            {
                return CurrentUser?.Settings?.ScanningReleaseTime ?? UserSettings.DefaultReleaseTime;
            }
            set
            {
                if (ScanningReleaseTime == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.ScanningReleaseTime = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => ScanningDelayTimeValueLabel);
                RaisePropertyChanged(() => ScanningReleaseTime);
            }
        }

        /// <summary>
        /// Falls back to UserSettings.DefaultScanningZoom rather than false without a user.
        /// </summary>
        public bool ScanningZoom
        {
            get
            {
                return CurrentUser?.Settings?.ScanningZoom ?? UserSettings.DefaultScanningZoom;
            }
            set
            {
                if (ScanningZoom == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.ScanningZoom = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => ScanningZoom);
            }
        }

        /// <summary>
        /// Field-backed. A change also raises ScanningFeedbackVoiceValueLabel.
        /// </summary>
        public bool ScanningUseFeedbackVoice
        {
            get
            {
                return _scanningUseFeedbackVoice;
            }
            set
            {
                if (_scanningUseFeedbackVoice == value)
                {
                    return;
                }

                _scanningUseFeedbackVoice = value;
                RaisePropertyChanged(() => ScanningFeedbackVoiceValueLabel);
                RaisePropertyChanged(() => ScanningUseFeedbackVoice);
            }
        }

        /// <summary>
        /// Falls back to UserSettings.DefaultPauseAccessMethodButtonEnabled, the same default the
        /// mouse dwell and gaze variants use.
        /// </summary>
        public bool ScanningPauseAccessMethodButtonEnabled
        {
            get
            {
                return CurrentUser?.Settings?.ScanningPauseAccessMethodButtonEnabled ?? UserSettings.DefaultPauseAccessMethodButtonEnabled;
            }
            set
            {
                if (ScanningPauseAccessMethodButtonEnabled == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.ScanningPauseAccessMethodButtonEnabled = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => ScanningPauseAccessMethodButtonEnabled);
            }
        }

        public bool ScanningSelectionFeedbackSound
        {
            get
            {
                return CurrentUser?.Settings?.ScanningSelectionFeedbackSound ?? false;
            }
            set
            {
                if (ScanningSelectionFeedbackSound == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.ScanningSelectionFeedbackSound = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => ScanningSelectionFeedbackSound);
            }
        }
        #endregion

        #region MouseDwell
        /// <summary>
        /// Mouse dwell counterpart of the scanning pause-button setting, stored separately.
        /// </summary>
        public bool MouseDwellPauseAccessMethodButtonEnabled
        {
            get
            {
                return CurrentUser?.Settings?.MouseDwellPauseAccessMethodButtonEnabled ?? UserSettings.DefaultPauseAccessMethodButtonEnabled;
            }
            set
            {
                if (MouseDwellPauseAccessMethodButtonEnabled == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.MouseDwellPauseAccessMethodButtonEnabled = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => MouseDwellPauseAccessMethodButtonEnabled);
            }
        }

        /// <summary>
        /// Gaze selection pause-button setting, stored separately from the scanning and mouse dwell
        /// ones.
        /// </summary>
        public bool GazeSelectionPauseAccessMethodButtonEnabled
        {
            get
            {
                return CurrentUser?.Settings?.GazeSelectionPauseAccessMethodButtonEnabled ?? UserSettings.DefaultPauseAccessMethodButtonEnabled;
            }
            set
            {
                if (GazeSelectionPauseAccessMethodButtonEnabled == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.GazeSelectionPauseAccessMethodButtonEnabled = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => GazeSelectionPauseAccessMethodButtonEnabled);
            }
        }

        /// <summary>
        /// Raises the three outputs that depend on the activation method: the activation summary,
        /// the feedback summary and swatch visibility.
        /// </summary>
        public GazeSelectionActivationMethod GazeSelectionActivationMethod
        {
            get
            {
                return _gazeSelectionActivationMethod;
            }
            set
            {
                if (_gazeSelectionActivationMethod == value)
                {
                    return;
                }

                _gazeSelectionActivationMethod = value;
                RaisePropertyChanged(() => GazeSelectionActivationValueLabel);
                RaisePropertyChanged(() => GazeFeedbackValueLabel);
                RaisePropertyChanged(() => GazeFeedbackSwatchVisible);
                RaisePropertyChanged(() => GazeSelectionActivationMethod);
            }
        }

        /// <summary>
        /// Field-backed from MouseDwellSelectType; a change rebuilds MouseDwellSelectionValueLabel.
        /// </summary>
        public MouseDwellSelectType MouseDwellSelectType
        {
            get
            {
                return _mouseDwellSelectionType;
            }
            set
            {
                if (_mouseDwellSelectionType == value)
                {
                    return;
                }

                _mouseDwellSelectionType = value;
                RaisePropertyChanged(() => MouseDwellSelectionValueLabel);
                RaisePropertyChanged(() => MouseDwellSelectType);
            }
        }

        /// <summary>
        /// Bound from MouseDwellDwellTime. It appears in the summary only when the select type is
        /// Dwell.
        /// </summary>
        public int MouseDwellTime
        {
            get
            {
                return _mouseDwellTime;
            }
            set
            {
                if (_mouseDwellTime == value)
                {
                    return;
                }

                _mouseDwellTime = value;
                RaisePropertyChanged(() => MouseDwellSelectionValueLabel);
                RaisePropertyChanged(() => MouseDwellTime);
            }
        }

        /// <summary>
        /// Bound from MouseDwellSwitchInput. It appears in the summary only when the select type is
        /// not Dwell.
        /// </summary>
        public SwitchHotKey MouseDwellSwitch
        {
            get
            {
                return _mouseDwellSwitch;
            }
            set
            {
                if (_mouseDwellSwitch == value)
                {
                    return;
                }

                _mouseDwellSwitch = value;
                RaisePropertyChanged(() => MouseDwellSelectionValueLabel);
                RaisePropertyChanged(() => MouseDwellSwitch);
            }
        }

        /// <summary>
        /// Builds a summary of the form "&lt;type&gt; - &lt;detail&gt;". Dwell shows the dwell time
        /// in seconds with one decimal in the current culture, so 1500 becomes 1.5s. Any other type
        /// shows the switch name from SwitchTypeConverter. A converter result that is not a string
        /// leaves that part empty.
        /// </summary>
        public string MouseDwellSelectionValueLabel
        {
            get
            {
                var selectionTypeLabel = MouseDwellSelectTypeConverter.Convert(MouseDwellSelectType, typeof(string), null, null) as string;

                string entryTimeLabel;
                if (MouseDwellSelectType == MouseDwellSelectType.Dwell)
                {
                    entryTimeLabel = $"{((float)MouseDwellTime) / 1000:F1}s";
                }
                else
                {
                    entryTimeLabel = SwitchTypeConverter.Convert(MouseDwellSwitch, typeof(string), null, null) as string;
                }

                return $"{selectionTypeLabel} - {entryTimeLabel}";
            }
        }

        /// <summary>
        /// Field-backed from MouseDwellHighlightType.
        /// </summary>
        public AccessMethodHighlightType MouseDwellHighlightType
        {
            get
            {
                return _mouseDwellHighlightType;
            }
            set
            {
                if (_mouseDwellHighlightType == value)
                {
                    return;
                }

                _mouseDwellHighlightType = value;
                RaisePropertyChanged(() => MouseDwellHighlightType);
            }
        }

        /// <summary>
        /// Field-backed. A change also raises MouseDwellFeedbackVoiceValueLabel.
        /// </summary>
        public bool MouseDwellUseFeedbackVoice
        {
            get
            {
                return _mouseDwellUseFeedbackVoice;
            }
            set
            {
                if (_mouseDwellUseFeedbackVoice == value)
                {
                    return;
                }

                _mouseDwellUseFeedbackVoice = value;
                RaisePropertyChanged(() => MouseDwellFeedbackVoiceValueLabel);
                RaisePropertyChanged(() => MouseDwellUseFeedbackVoice);
            }
        }

        /// <summary>
        /// Mouse dwell selection sound, stored in the user's settings and false without a user.
        /// </summary>
        public bool MouseDwellSelectionFeedbackSound
        {
            get
            {
                return CurrentUser?.Settings?.MouseDwellSelectionFeedbackSound ?? false;
            }
            set
            {
                if (MouseDwellSelectionFeedbackSound == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.MouseDwellSelectionFeedbackSound = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => MouseDwellSelectionFeedbackSound);
            }
        }

        /// <summary>
        /// Mouse dwell accessible-top-bar flag, saved on each change when a user exists.
        /// </summary>
        public bool MouseDwellTopBarNavButtonsAccessible
        {
            get
            {
                return CurrentUser?.Settings?.MouseDwellTopBarNavButtonsAccessible ?? false;
            }
            set
            {
                if (MouseDwellTopBarNavButtonsAccessible == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.MouseDwellTopBarNavButtonsAccessible = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => MouseDwellTopBarNavButtonsAccessible);
            }
        }
        #endregion

        #region GazeSelection

        /// <summary>
        /// Bound from GazeSelectionSwitchInput. It appears in the activation summary only when the
        /// method is neither Blink nor Dwell.
        /// </summary>
        public SwitchHotKey GazeSelectionSwitch
        {
            get
            {
                return _gazeSelectionSwitch;
            }
            set
            {
                if (_gazeSelectionSwitch == value)
                {
                    return;
                }

                _gazeSelectionSwitch = value;
                RaisePropertyChanged(() => GazeSelectionActivationValueLabel);
                RaisePropertyChanged(() => GazeSelectionSwitch);
            }
        }

        /// <summary>
        /// Field-backed. A change also raises GazeSelectionFeedbackVoiceValueLabel.
        /// </summary>
        public bool GazeSelectionUseFeedbackVoice
        {
            get
            {
                return _gazeSelectionUseFeedbackVoice;
            }
            set
            {
                if (_gazeSelectionUseFeedbackVoice == value)
                {
                    return;
                }

                _gazeSelectionUseFeedbackVoice = value;
                RaisePropertyChanged(() => GazeSelectionFeedbackVoiceValueLabel);
                RaisePropertyChanged(() => GazeSelectionUseFeedbackVoice);
            }
        }

        /// <summary>
        /// Used in the activation summary only while the method is Dwell.
        /// </summary>
        public int GazeSelectionDwellTime
        {
            get
            {
                return _gazeSelectionDwellTime;
            }
            set
            {
                if (_gazeSelectionDwellTime == value)
                {
                    return;
                }

                _gazeSelectionDwellTime = value;
                RaisePropertyChanged(() => GazeSelectionActivationValueLabel);
                RaisePropertyChanged(() => GazeSelectionDwellTime);
            }
        }

        /// <summary>
        /// Read by the feedback summary and the swatch check only while activation is Dwell.
        /// </summary>
        public DwellFeedbackType GazeSelectionDwellFeedbackType
        {
            get
            {
                return _gazeSelectionDwellFeedbackType;
            }
            set
            {
                if (_gazeSelectionDwellFeedbackType == value)
                {
                    return;
                }

                _gazeSelectionDwellFeedbackType = value;
                RaisePropertyChanged(() => GazeFeedbackValueLabel);
                RaisePropertyChanged(() => GazeFeedbackSwatchVisible);
                RaisePropertyChanged(() => GazeSelectionDwellFeedbackType);
            }
        }

        /// <summary>
        /// Read by the feedback summary for every activation method other than Dwell, and by the
        /// swatch check for Switch.
        /// </summary>
        public StaticFeedbackType GazeSelectionStaticFeedbackType
        {
            get
            {
                return _gazeSelectionStaticFeedbackType;
            }
            set
            {
                if (_gazeSelectionStaticFeedbackType == value)
                {
                    return;
                }

                _gazeSelectionStaticFeedbackType = value;
                RaisePropertyChanged(() => GazeFeedbackValueLabel);
                RaisePropertyChanged(() => GazeFeedbackSwatchVisible);
                RaisePropertyChanged(() => GazeSelectionStaticFeedbackType);
            }
        }

        /// <summary>
        /// Compared through object.Equals, so whether a change counts depends on the color type's
        /// own equality.
        /// </summary>
        public BritezaColor GazeSelectionFeedbackColor
        {
            get
            {
                return _gazeSelectionFeedbackColor;
            }
            set
            {
                if (Equals(_gazeSelectionFeedbackColor, value))
                {
                    return;
                }

                _gazeSelectionFeedbackColor = value;
                RaisePropertyChanged(() => GazeFeedbackValueLabel);
                RaisePropertyChanged(() => GazeSelectionFeedbackColor);
            }
        }

        /// <summary>
        /// Sets the size word in GazeFeedbackValueLabel. The setter compares doubles exactly, so
        /// any different value counts as a change.
        /// </summary>
        public double GazeSelectionFeedbackRadius
        {
            get
            {
                return _gazeSelectionFeedbackRadius;
            }
            set
            {
                if (_gazeSelectionFeedbackRadius == value)
                {
                    return;
                }

                _gazeSelectionFeedbackRadius = value;
                RaisePropertyChanged(() => GazeFeedbackValueLabel);
                RaisePropertyChanged(() => GazeSelectionFeedbackRadius);
            }
        }
        
        /// <summary>
        /// Blink returns the type label alone. Dwell appends seconds, so 800 gives 0.8s. Any other
        /// method appends the switch name.
        /// </summary>
        public string GazeSelectionActivationValueLabel
        {
            get
            {
                var selectionTypeLabel = GazeActivationTypeConverter.Convert(GazeSelectionActivationMethod, typeof(string), null, null) as string;
                if (GazeSelectionActivationMethod == GazeSelectionActivationMethod.Blink)
                {
                    return selectionTypeLabel;
                }

                string entryTimeLabel;
                if (GazeSelectionActivationMethod == GazeSelectionActivationMethod.Dwell)
                {
                    entryTimeLabel = $"{((float)GazeSelectionDwellTime) / 1000:F1}s";
                }
                else
                {
                    entryTimeLabel = SwitchTypeConverter.Convert(GazeSelectionSwitch, typeof(string), null, null) as string;
                }

                return $"{selectionTypeLabel} - {entryTimeLabel}";
            }
        }

        /// <summary>
        /// Defaults to 0 without a user. The value label formats it with SnapUtils.GetTimeString,
        /// not the seconds pattern the other times use.
        /// </summary>
        public int GazeSelectionDelayAfterPageChange
        {
            get
            {
                return CurrentUser?.Settings?.GazeSelectionDelayAfterPageChange ?? 0;
            }
            set
            {
                if (GazeSelectionDelayAfterPageChange == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.GazeSelectionDelayAfterPageChange = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => GazeSelectionDelayAfterPageChangeValueLabel);
                RaisePropertyChanged(() => GazeSelectionDelayAfterPageChange);
            }
        }

        /// <summary>
        /// Localized title for the delay-after-page-change row, set from Localize.
        /// </summary>
        public string GazeSelectionDelayAfterPageChangeLabel
        {
            get
            {
                return _gazeSelectionDelayAfterPageChangeLabel;
            }
            private set
            {
                if (string.Equals(this._gazeSelectionDelayAfterPageChangeLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._gazeSelectionDelayAfterPageChangeLabel = value;
                RaisePropertyChanged(() => GazeSelectionDelayAfterPageChangeLabel);
            }
        }

        public string GazeSelectionDelayAfterPageChangeValueLabel => SnapUtils.GetTimeString(GazeSelectionDelayAfterPageChange);

        /// <summary>
        /// Dwell activation uses the dwell feedback type; every other method, Blink included, uses
        /// the static feedback type. Invisible feedback returns only the type name. Otherwise the
        /// result reads color, type, size.
        /// </summary>
        public string GazeFeedbackValueLabel
        {
            get
            {
                string typeLabel;
                var noColorLabel = false;

                if (GazeSelectionActivationMethod == GazeSelectionActivationMethod.Dwell)
                {
                    var feedbackType = GazeSelectionDwellFeedbackType;
                    if (feedbackType == DwellFeedbackType.Invisible)
                    {
                        noColorLabel = true;
                    }

                    typeLabel = DwellFeedbackConverter.Convert(feedbackType, typeof(string), null, null) as string;
                }
                else
                {
                    var feedbackType = GazeSelectionStaticFeedbackType;
                    if (feedbackType == StaticFeedbackType.Invisible)
                    {
                        noColorLabel = true;
                    }

                    typeLabel = StaticFeedbackConverter.Convert(feedbackType, typeof(string), null, null) as string;
                }

                if (noColorLabel)
                {
                    return typeLabel;
                }

                // Reached only when feedback is visible, so an invisible type never shows a color
                // or size.
                var feedbackColorLabel = BritezaColorToStringValueConverter.Convert(GazeSelectionFeedbackColor);
                var radius = GazeSelectionFeedbackRadius;

                string feedbackSizeLabel;
                // Each lower bound is inclusive: 45 is Large, 44.9 and 25 are Medium, and 24.9 is
                // Small.
                if (radius >= 45)
                {
                    feedbackSizeLabel = Strings.LargeTitle;
                }
                else if (radius >= 25)
                {
                    feedbackSizeLabel = Strings.MediumTitle;
                }
                else
                {
                    feedbackSizeLabel = Strings.SmallTitle;
                }

                return $"{feedbackColorLabel}, {typeLabel}, {feedbackSizeLabel}";
            }
        }

        /// <summary>
        /// Returns Off when all three offscreen options are false. Otherwise it lists the enabled
        /// ones in the order pause, native access, sleep, joined by Combine with ", ".
        /// </summary>
        public string GazeOffscreenMenuValueLabel
        {
            get
            {
                if(!GazeSelectionOffscreenPause && !GazeSelectionOffscreenNativeAccess && !GazeSelectionOffscreenSleep)
                {
                    return Strings.GenericOff;
                }

                var tmp = new List<string>();

                if(GazeSelectionOffscreenPause) { tmp.Add(Strings.PauseTitle); }
                if(GazeSelectionOffscreenNativeAccess) { tmp.Add(Strings.WhitelistApplication_ComputerControl); }
                if(GazeSelectionOffscreenSleep) { tmp.Add(Strings.SleepDeviceBtnLabel); }

                return tmp.Combine(", ");
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||. The result is therefore true for Switch with visible
        /// static feedback, or for Dwell with visible dwell feedback; Blink never shows the swatch.
        /// </summary>
        public bool GazeFeedbackSwatchVisible
        {
            get
            {
                return GazeSelectionActivationMethod == GazeSelectionActivationMethod.Switch &&
                       GazeSelectionStaticFeedbackType != StaticFeedbackType.Invisible ||
                       GazeSelectionActivationMethod == GazeSelectionActivationMethod.Dwell &&
                       GazeSelectionDwellFeedbackType != DwellFeedbackType.Invisible;
            }
        }

        /// <summary>
        /// Needs both Windows-control support on the eye tracker and GazeSelection as the current
        /// method. AccessMethodType and Editor changes raise it.
        /// </summary>
        public bool IsWindowsControlModeVisible
        {
            get
            {
                return _eyeTracker.IsWindowsControlSupported && IsGazeSelectionAccessMethod;
            }
        } 

        /// <summary>
        /// Read and written on the eye tracker itself, not in user settings. Changes made outside
        /// this view model arrive through OnEyeTrackingWindowsControlModeChanged.
        /// </summary>
        public WindowsControlMode WindowsControlMode
        {
            get { return _eyeTracker.WindowsControlMode; }
            set
            {
                if (WindowsControlMode == value)
                {
                    return;
                }

                _eyeTracker.WindowsControlMode = value;
                RaisePropertyChanged(() => WindowsControlMode);
            }
        }

        /// <summary>
        /// The launch is started with FireAndForget and not awaited, so the command returns at
        /// once. It can always execute.
        /// </summary>
        public ICommand ShowTrackStatusCommand => _commands.Get(
            () => {
                TrackStatusApplet.Launch().FireAndForget();
            },
            () => true,
            nameof(ShowTrackStatusCommand));

        /// <summary>
        /// Same launch pattern as ShowTrackStatusCommand, using the shared CalibrateApplet.
        /// </summary>
        public ICommand CalibrateCommand => _commands.Get(
            () => {
                CalibrateApplet.Launch().FireAndForget();
            },
            () => true,
            nameof(CalibrateCommand));

        /// <summary>
        /// Gaze selection sound, stored in the user's settings and false without a user.
        /// </summary>
        public bool GazeSelectionSelectionFeedbackSound
        {
            get
            {
                return CurrentUser?.Settings?.GazeSelectionSelectionFeedbackSound ?? false;
            }
            set
            {
                if (GazeSelectionSelectionFeedbackSound == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.GazeSelectionSelectionFeedbackSound = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => GazeSelectionSelectionFeedbackSound);
            }
        }

        /// <summary>
        /// Gaze selection accessible-top-bar flag, saved on each change when a user exists.
        /// </summary>
        public bool GazeSelectionTopBarNavButtonsAccessible
        {
            get
            {
                return CurrentUser?.Settings?.GazeSelectionTopBarNavButtonsAccessible ?? false;
            }
            set
            {
                if (GazeSelectionTopBarNavButtonsAccessible == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.GazeSelectionTopBarNavButtonsAccessible = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => GazeSelectionTopBarNavButtonsAccessible);
            }
        }

        /// <summary>
        /// Reads and writes the settings' GazeSelectionOffscreenPause directly and saves it.
        /// GazeSelectionOffscreenPause below holds only the bound copy of the same setting. Editor
        /// raises this property on change.
        /// </summary>
        public bool GazeSelectionOffscreenPauseIos
        {
            get
            {
                return CurrentUser?.Settings?.GazeSelectionOffscreenPause ?? UserSettings.DefaultOffscreenPause;
            }
            set
            {
                if (GazeSelectionOffscreenPauseIos == value)
                {
                    return;
                }

                var settings = CurrentUser?.Settings;
                if (settings != null)
                {
                    settings.GazeSelectionOffscreenPause = value;
                    settings.Save();
                }

                RaisePropertyChanged(() => GazeSelectionOffscreenPauseIos);
            }
        }

        /// <summary>
        /// Bound copy of the offscreen-pause setting. Changing it here leaves the stored setting as
        /// it is and refreshes GazeOffscreenMenuValueLabel.
        /// </summary>
        public bool GazeSelectionOffscreenPause
        {
            get
            {
                return _gazeSelectionOffscreenPause;
            }
            set
            {
                if (_gazeSelectionOffscreenPause == value)
                {
                    return;
                }

                _gazeSelectionOffscreenPause = value;
                RaisePropertyChanged(() => GazeOffscreenMenuValueLabel);
                RaisePropertyChanged(() => GazeSelectionOffscreenPause);
            }
        }

        /// <summary>
        /// Bound from GazeSelectionOffscreenSleep; it appears last in the offscreen menu summary.
        /// </summary>
        public bool GazeSelectionOffscreenSleep
        {
            get
            {
                return _gazeSelectionOffscreenSleep;
            }
            set
            {
                if (_gazeSelectionOffscreenSleep == value)
                {
                    return;
                }

                _gazeSelectionOffscreenSleep = value;
                RaisePropertyChanged(() => GazeOffscreenMenuValueLabel);
                RaisePropertyChanged(() => GazeSelectionOffscreenSleep);
            }
        }

        /// <summary>
        /// Bound from GazeSelectionOffscreenNativeAccess; it appears second in the offscreen menu
        /// summary.
        /// </summary>
        public bool GazeSelectionOffscreenNativeAccess
        {
            get
            {
                return _gazeSelectionOffscreenNativeAccess;
            }
            set
            {
                if (_gazeSelectionOffscreenNativeAccess == value)
                {
                    return;
                }

                _gazeSelectionOffscreenNativeAccess = value;
                RaisePropertyChanged(() => GazeOffscreenMenuValueLabel);
                RaisePropertyChanged(() => GazeSelectionOffscreenNativeAccess);
            }
        }

        /// <summary>
        /// Uses the enum name when a converter gives no string, then appends the randomize and
        /// stepthrough titles when those flags are on. For example, with only stepthrough on, the
        /// result reads points, eye, stepthrough.
        /// </summary>
        public string GazeCalibrationSettingsValueLabel
        {
            get
            {
                var numberOfPoints = NumberOfPointsConverter.Convert(GazeCalibrationNumberOfPoints, typeof(string), null, null) as string;
                numberOfPoints ??= GazeCalibrationNumberOfPoints.ToString();
                var eyeToTrack = EyeToTrackConverter.Convert(GazeCalibrationEyeToTrack, typeof(string), null, null) as string;
                eyeToTrack ??= GazeCalibrationEyeToTrack.ToString();
                var randomize = GazeCalibrationRandomize ? Strings.GazeCalibrationRandomize : null;
                var stepthrough = GazeCalibrationStepthrough ? Strings.GazeCalibrationStepthrough : null;
                string attrs;
                if (randomize != null && stepthrough != null)
                {
                    attrs = ", " + randomize + ", " + stepthrough;
                }
                else if (randomize != null)
                {
                    attrs = ", " + randomize;
                }
                else if (stepthrough != null)
                {
                    attrs = ", " + stepthrough;
                }
                else
                {
                    attrs = null;
                }
                // attrs is null when neither flag is set, and interpolating null adds nothing, so
                // there is no trailing comma.
                return $"{numberOfPoints}, {eyeToTrack}{attrs}";
            }
        }


        /// <summary>
        /// Field-backed; each calibration property raises GazeCalibrationSettingsValueLabel before
        /// itself.
        /// </summary>
        public GazeCalibrationNumberOfPoints GazeCalibrationNumberOfPoints
        {
            get
            {
                return _gazeCalibrationNumberOfPoints;
            }
            set
            {
                if (_gazeCalibrationNumberOfPoints == value)
                {
                    return;
                }

                _gazeCalibrationNumberOfPoints = value;
                RaisePropertyChanged(() => GazeCalibrationSettingsValueLabel);
                RaisePropertyChanged(() => GazeCalibrationNumberOfPoints);
            }
        }

        public GazeCalibrationEyeToTrack GazeCalibrationEyeToTrack
        {
            get
            {
                return _gazeCalibrationEyeToTrack;
            }
            set
            {
                if (_gazeCalibrationEyeToTrack == value)
                {
                    return;
                }

                _gazeCalibrationEyeToTrack = value;
                RaisePropertyChanged(() => GazeCalibrationSettingsValueLabel);
                RaisePropertyChanged(() => GazeCalibrationEyeToTrack);
            }
        }

        public bool GazeCalibrationRandomize
        {
            get
            {
                return _gazeCalibrationRandomize;
            }
            set
            {
                if (_gazeCalibrationRandomize == value)
                {
                    return;
                }

                _gazeCalibrationRandomize = value;
                RaisePropertyChanged(() => GazeCalibrationSettingsValueLabel);
                RaisePropertyChanged(() => GazeCalibrationRandomize);
            }
        }

        public bool GazeCalibrationStepthrough
        {
            get
            {
                return _gazeCalibrationStepthrough;
            }
            set
            {
                if (_gazeCalibrationStepthrough == value)
                {
                    return;
                }

                _gazeCalibrationStepthrough = value;
                RaisePropertyChanged(() => GazeCalibrationSettingsValueLabel);
                RaisePropertyChanged(() => GazeCalibrationStepthrough);
            }
        }
        #endregion

        #region Labels
        /// <summary>
        /// Set only from Localize through the private setter. The ordinal comparison skips a
        /// notification when the same text is assigned again.
        /// </summary>
        public string AccessMethodHeaderLabel
        {
            get
            {
                return _accessMethodHeaderLabel;
            }
            private set
            {
                if (string.Equals(this._accessMethodHeaderLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._accessMethodHeaderLabel = value;
                RaisePropertyChanged(() => AccessMethodHeaderLabel);
            }
        }

        public string OptionsHeaderLabel
        {
            get
            {
                return _optionsHeaderLabel;
            }
            private set
            {
                if (string.Equals(this._optionsHeaderLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._optionsHeaderLabel = value;
                RaisePropertyChanged(() => OptionsHeaderLabel);
            }
        }

        public string NavigationTypeLabel
        {
            get
            {
                return _navigationTypeLabel;
            }
            private set
            {
                if (string.Equals(this._navigationTypeLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._navigationTypeLabel = value;
                RaisePropertyChanged(() => NavigationTypeLabel);
            }
        }

        public string HoldTimeLabel
        {
            get
            {
                return _holdTimeLabel;
            }
            private set
            {
                if (string.Equals(this._holdTimeLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._holdTimeLabel = value;
                RaisePropertyChanged(() => HoldTimeLabel);
            }
        }

        public string ReleaseTimeLabel
        {
            get
            {
                return _releaseTimeLabel;
            }
            private set
            {
                if (string.Equals(this._releaseTimeLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._releaseTimeLabel = value;
                RaisePropertyChanged(() => ReleaseTimeLabel);
            }
        }

        public string DelayTimeLabel
        {
            get
            {
                return _delayTimeLabel;
            }
            private set
            {
                if (string.Equals(this._delayTimeLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._delayTimeLabel = value;
                RaisePropertyChanged(() => DelayTimeLabel);
            }
        }

        public string SelectionFeedbackSoundLabel
        {
            get
            {
                return _selectionSelectionFeedbackSoundLabel;
            }
            private set
            {
                if (string.Equals(this._selectionSelectionFeedbackSoundLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._selectionSelectionFeedbackSoundLabel = value;
                RaisePropertyChanged(() => SelectionFeedbackSoundLabel);
            }
        }

        public string ButtonBoundaryFeedbackSoundLabel
        {
            get
            {
                return _buttonBoundaryFeedbackSoundLabel;
            }
            private set
            {
                if (string.Equals(this._buttonBoundaryFeedbackSoundLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._buttonBoundaryFeedbackSoundLabel = value;
                RaisePropertyChanged(() => ButtonBoundaryFeedbackSoundLabel);
            }
        }

        public string RequireTwoSelectionsLabel
        {
            get
            {
                return _requireTwoSelectionsLabel;
            }
            private set
            {
                if (string.Equals(this._requireTwoSelectionsLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._requireTwoSelectionsLabel = value;
                RaisePropertyChanged(() => RequireTwoSelectionsLabel);
            }
        }

        public string TopBarNavButtonsAccessibleLabel
        {
            get
            {
                return _topBarNavButtonsAccessibleLabel;
            }
            private set
            {
                if (string.Equals(this._topBarNavButtonsAccessibleLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._topBarNavButtonsAccessibleLabel = value;
                RaisePropertyChanged(() => TopBarNavButtonsAccessibleLabel);
            }
        }

        public string HighlightingLabel
        {
            get
            {
                return _highlightingLabel;
            }
            private set
            {
                if (string.Equals(this._highlightingLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._highlightingLabel = value;
                RaisePropertyChanged(() => HighlightingLabel);
            }
        }

        public string FeedbackVoiceLabel
        {
            get
            {
                return _feedbackVoiceLabel;
            }
            private set
            {
                if (string.Equals(this._feedbackVoiceLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._feedbackVoiceLabel = value;
                RaisePropertyChanged(() => FeedbackVoiceLabel);
            }
        }

        public string ZoomLabel
        {
            get
            {
                return _zoomLabel;
            }
            private set
            {
                if (string.Equals(this._zoomLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._zoomLabel = value;
                RaisePropertyChanged(() => ZoomLabel);
            }
        }

        public string SelectionTypeLabel
        {
            get
            {
                return _selectionTypeLabel;
            }
            private set
            {
                if (string.Equals(this._selectionTypeLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._selectionTypeLabel = value;
                RaisePropertyChanged(() => SelectionTypeLabel);
            }
        }

        public string ScanTypeLabel
        {
            get
            {
                return _scanTypeLabel;
            }
            private set
            {
                if (string.Equals(this._scanTypeLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._scanTypeLabel = value;
                RaisePropertyChanged(() => ScanTypeLabel);
            }
        }

        public string ScanPatternLabel
        {
            get
            {
                return _scanPatternLabel;
            }
            private set
            {
                if (string.Equals(this._scanPatternLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._scanPatternLabel = value;
                RaisePropertyChanged(() => ScanPatternLabel);
            }
        }

        public string WindowsControlTypeLabel
        {
            get
            {
                return _windowsControlTypeLabel;
            }
            private set
            {
                if (string.Equals(this._windowsControlTypeLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._windowsControlTypeLabel = value;
                RaisePropertyChanged(() => WindowsControlTypeLabel);
            }
        }

        public string ShowTrackStatusLabel
        {
            get
            {
                return _showTrackStatusLabel;
            }
            private set
            {
                if (string.Equals(this._showTrackStatusLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._showTrackStatusLabel = value;
                RaisePropertyChanged(() => ShowTrackStatusLabel);
            }
        }

        public string CalibrateLabel
        {
            get
            {
                return _calibrateLabel;
            }
            private set
            {
                if (string.Equals(this._calibrateLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._calibrateLabel = value;
                RaisePropertyChanged(() => CalibrateLabel);
            }
        }

        public string GazeFeedbackLabel
        {
            get
            {
                return _gazeFeedbackLabel;
            }
            private set
            {
                if (string.Equals(this._gazeFeedbackLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._gazeFeedbackLabel = value;
                RaisePropertyChanged(() => GazeFeedbackLabel);
            }
        }

        public string GazeCalibrationSettingsLabel
        {
            get
            {
                return _gazeCalibrationSettingsLabel;
            }
            private set
            {
                if (string.Equals(this._gazeCalibrationSettingsLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._gazeCalibrationSettingsLabel = value;
                RaisePropertyChanged(() => GazeCalibrationSettingsLabel);
            }
        }

        public string GazeSelectionTrackGazePositionLabel
        {
            get
            {
                return _gazeSelectionTrackGazePositionLabel;
            }
            private set
            {
                if (string.Equals(this._gazeSelectionTrackGazePositionLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._gazeSelectionTrackGazePositionLabel = value;
                RaisePropertyChanged(() => GazeSelectionTrackGazePositionLabel);
            }
        }

        public string GazeOffscreenPauseLabel
        {
            get
            {
                return _gazeOffscreenPauseLabel;
            }
            private set
            {
                if (string.Equals(this._gazeOffscreenPauseLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._gazeOffscreenPauseLabel = value;
                RaisePropertyChanged(() => GazeOffscreenPauseLabel);
            }
         }

        public string GazeOffscreenMenuLabel
        {
            get
            {
                return _gazeOffscreenMenuLabel;
            }
            private set
            {
                if (string.Equals(this._gazeOffscreenMenuLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._gazeOffscreenMenuLabel = value;
                RaisePropertyChanged(() => GazeOffscreenMenuLabel);
            }
         }

        /// <summary>
        /// 0 shows the Off string. Otherwise milliseconds become seconds with one decimal in the
        /// current culture, so 1200 gives 1.2s.
        /// </summary>
        public string TouchEnterHoldTimeValueLabel
        {
            get
            {
                if (TouchEnterHoldTime == 0)
                {
                    return Strings.GenericOff;
                }

                return $"{((float)TouchEnterHoldTime) / 1000:F1}s";
            }
        }

        public string TouchEnterReleaseTimeValueLabel
        {
            get
            {
                if (TouchEnterReleaseTime == 0)
                {
                    return Strings.GenericOff;
                }

                return $"{((float)TouchEnterReleaseTime) / 1000:F1}s";
            }
        }

        public string TouchEnterDelayTimeValueLabel
        {
            get
            {
                if (TouchEnterDelayTime == 0)
                {
                    return Strings.GenericOff;
                }

                return $"{((float)TouchEnterDelayTime) / 1000:F1}s";
            }
        }

        public string TouchExitHoldTimeValueLabel
        {
            get
            {
                if (TouchExitHoldTime == 0)
                {
                    return Strings.GenericOff;
                }

                return $"{((float)TouchExitHoldTime) / 1000:F1}s";
            }
        }

        public string TouchExitReleaseTimeValueLabel
        {
            get
            {
                if (TouchExitReleaseTime == 0)
                {
                    return Strings.GenericOff;
                }

                return $"{((float)TouchExitReleaseTime) / 1000:F1}s";
            }
        }

        public string TouchExitDelayTimeValueLabel
        {
            get
            {
                if (TouchExitDelayTime == 0)
                {
                    return Strings.GenericOff;
                }

                return $"{((float)TouchExitDelayTime) / 1000:F1}s";
            }
        }

        /// <summary>
        /// Shows On or Off from TouchExitUseFeedbackVoice; that setter raises this label.
        /// </summary>
        public string TouchExitFeedbackVoiceValueLabel
        {
            get
            {
                if (!TouchExitUseFeedbackVoice)
                {
                    return Strings.GenericOff;
                }

                return Strings.GenericOn;
            }
        }

        public string AuditoryTouchHoldTimeValueLabel
        {
            get
            {
                if (AuditoryTouchHoldTime == 0)
                {
                    return Strings.GenericOff;
                }

                return $"{((float)AuditoryTouchHoldTime) / 1000:F1}s";
            }
        }

        public string AuditoryTouchReleaseTimeValueLabel
        {
            get
            {
                if (AuditoryTouchReleaseTime == 0)
                {
                    return Strings.GenericOff;
                }

                return $"{((float)AuditoryTouchReleaseTime) / 1000:F1}s";
            }
        }

        public string AuditoryTouchDelayTimeValueLabel
        {
            get
            {
                if (AuditoryTouchDelayTime == 0)
                {
                    return Strings.GenericOff;
                }

                return $"{((float)AuditoryTouchDelayTime) / 1000:F1}s";
            }
        }

        /// <summary>
        /// Display name of the fallback feedback voice. Like FeedbackVoice, it needs a current
        /// user, because FallbackAudioFeedbackVoice dereferences CurrentUser.
        /// </summary>
        public string AuditoryTouchFeedbackVoiceValueLabel
        {
            get
            {
                return FeedbackVoice.DisplayName;
            }
        }

        public string MouseDwellFeedbackVoiceValueLabel
        {
            get
            {
                if (!MouseDwellUseFeedbackVoice)
                {
                    return Strings.GenericOff;
                }

                return Strings.GenericOn;
            }
        }

        public string ScanningHoldTimeValueLabel
        {
            get
            {
                if (ScanningHoldTime == 0)
                {
                    return Strings.GenericOff;
                }

                return $"{((float)ScanningHoldTime) / 1000:F1}s";
            }
        }

        /// <summary>
        /// Formats ScanningReleaseTime, the value that the scanning release editor and the
        /// scan-time cap both change.
        /// </summary>
        public string ScanningDelayTimeValueLabel
        {
            get
            {
                if (ScanningReleaseTime == 0)
                {
                    return Strings.GenericOff;
                }

                return $"{((float)ScanningReleaseTime) / 1000:F1}s";
            }
        }

        public string ScanningFeedbackVoiceValueLabel
        {
            get
            {
                if (!ScanningUseFeedbackVoice)
                {
                    return Strings.GenericOff;
                }

                return Strings.GenericOn;
            }
        }

        public string GazeSelectionFeedbackVoiceValueLabel
        {
            get
            {
                if (!GazeSelectionUseFeedbackVoice)
                {
                    return Strings.GenericOff;
                }

                return Strings.GenericOn;
            }
        }

        /// <summary>
        /// Set only by UpdateNavigationButtonWarningLabel; an empty string means no warning.
        /// </summary>
        public string NavigationButtonWarningLabel
        {
            get
            {
                return navigationButtonWarningLabel;
            }
            private set
            {
                if (string.Equals(navigationButtonWarningLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                navigationButtonWarningLabel = value;
                RaisePropertyChanged(() => NavigationButtonWarningLabel);
            }
        }

        public string TitleLabel
        {
            get
            {
                return _titleLabel;
            }
            private set
            {
                if (string.Equals(_titleLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _titleLabel = value;
                RaisePropertyChanged(() => TitleLabel);
            }
        }

        public string PauseAccessMethodButtonTitle
        {
            get
            {
                return _pauseAccessMethodButtonTitle;
            }
            private set
            {
                if (string.Equals(_pauseAccessMethodButtonTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pauseAccessMethodButtonTitle = value;
                RaisePropertyChanged(() => PauseAccessMethodButtonTitle);
            }
        }
        #endregion

        #region Audio Feedback Voice

        /// <summary>
        /// The user's feedback voice looked up with a null index. CurrentUser is used without a
        /// check, so reading this needs a user.
        /// </summary>
        private Voice FallbackAudioFeedbackVoice
        {
            get
            {
                return CurrentUser.AudioFeedbackVoices[null];
            }
        }

        /// <summary>
        /// Reads through the fallback voice each time. The setter saves only when the new info is
        /// not equivalent to the stored one, but raises both notifications either way.
        /// </summary>
        public TtsVoiceInfo FeedbackVoice
        {
            get
            {
                return FallbackAudioFeedbackVoice.Info;
            }
            set
            {
                if (!FallbackAudioFeedbackVoice.Info.IsEquivalent(value))
                {
                    FallbackAudioFeedbackVoice.Info = value;
                    FallbackAudioFeedbackVoice.Save();
                }

                RaisePropertyChanged(() => AuditoryTouchFeedbackVoiceValueLabel);
                RaisePropertyChanged(() => FeedbackVoice);
            }
        }

        #endregion
        /// <summary>
        /// True only while AccessMethodType is Scanning; the AccessMethodType and Editor setters
        /// raise it.
        /// </summary>
        public bool IsScanningAccessMethod
        {
            get
            {
                return AccessMethodType == AccessMethodType.Scanning;
            }
        }

        /// <summary>
        /// True only while AccessMethodType is MouseDwell.
        /// </summary>
        public bool IsMouseDwellAccessMethod
        {
            get
            {
                return AccessMethodType == AccessMethodType.MouseDwell;
            }
        }

        /// <summary>
        /// True only while AccessMethodType is GazeSelection; IsWindowsControlModeVisible builds on
        /// it.
        /// </summary>
        public bool IsGazeSelectionAccessMethod
        {
            get
            {
                return AccessMethodType == AccessMethodType.GazeSelection;
            }
        }
    }
}
