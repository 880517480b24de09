/*
 * Drives a modal dialog that records a short sound, lets the user play it back or delete it, and
 * passes the sound to a delegate on save. A static one-way binding description links Sound,
 * RecordingState and SoundLengthText between this object and an AudioRecordingViewModel. The
 * RecordingState setter maps each state to a RecordSoundMode. The Mode setter raises notifications
 * for the visibility flags, toggles the save button and sets or clears the error text. Commands
 * call into the recording view model to start or end capture, play, pause or reset. App activation
 * events re-run the microphone permission check or end capture, and Dispose unregisters the event
 * handler and tears down the bindings.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Briteza.Device;

namespace Snap.Core.ViewModels.Common
{
    public class RecordSoundDialogViewModel : ModalViewModel, IDisposable, IApplicationEventHandler
    {
        /// <summary>
        /// Built once in the static constructor and shared by every instance; each instance wraps
        /// it in its own binding context.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<RecordSoundDialogViewModel, AudioRecordingViewModel> _audioRecordingBindingDescription;
        private readonly IApplicationEventService _appEventService;
        /// <summary>
        /// Resolved at field initialisation, before the constructor body runs, so it is ready for
        /// the FireAndForget call in the Mode setter.
        /// </summary>
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<RecordSoundDialogViewModel>>();
        private readonly ITextOrSoundViewModelDelegate _textOrSoundViewModelDelegate;
        /// <summary>
        /// Set by OnAppWillResignActive and read then cleared on the next RecordingState change, so
        /// it affects only that one transition.
        /// </summary>
        private bool _appBecameInactive;
        private AppLauncherService _appLauncher;
        private IApplicationInfo _applicationInfo;
        private SimpleOneWayBindingContext<RecordSoundDialogViewModel, AudioRecordingViewModel> _audioRecordingBinding;
        private string _badDataErrorText;
        private string _deniedErrorText;
        private string _inactiveErrorText;
        private RecordSoundMode _mode;
        private RecordingState _recordingState;
        private IBritezaSound _sound;
        /// <summary>
        /// True only between a user stop during recording and the next ReadyData state; it tells a
        /// user stop apart from a capture that ended on its own.
        /// </summary>
        private bool _stopCaptureCommanded;
        private SimpleOneWayBindingContext<RecordSoundDialogViewModel, ITextOrSoundViewModelDelegate> _textOrSoundDelegateBinding;
        private string _timerErrorText;
        private AudioRecordingViewModel _audioRecordingViewModel;
        private string _cancelText;
        private bool _enableSaveButton;
        private string _dialogTitle;
        private string _errorText;
        private string _limitText;
        private Func<Task> _checkMicrophonePermissionAsync;
        private IMvxCommand _recordCommand;
        private string _recordText;
        private string _saveText;
        private IMvxCommand _stopCommand;
        private string _soundLengthText;
        private string _openSettingsText;

        public RecordSoundDialogViewModel(ITextOrSoundViewModelDelegate ddelegate,
            Action<ModalResult> resultAction) : base(resultAction)
        {
            _textOrSoundViewModelDelegate = ddelegate;
            _appEventService = CoreIoc.Provider.Resolve<IApplicationEventService>();
            // Registers this instance for app activation events; Dispose unregisters it, so the
            // service keeps a reference until Dispose is called.
            _appEventService.RegisterApplicationEventHandler(this);
            _applicationInfo = CoreIoc.Provider.Resolve<IApplicationInfo>();
            _appLauncher = CoreIoc.Provider.Resolve<AppLauncherService>();
            
            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            RecordImage = resourceService.GetImage("big_circle_record_red.emf");
            StopImage = resourceService.GetImage("big_circle_stop_teal.emf");
            PlayImage = resourceService.GetImage("big_circle_play_teal.emf");
            PauseImage = resourceService.GetImage("big_circle_pause_teal.emf");
            DeleteImage = resourceService.GetImage("delete.emf");
            // The delegate's GetAudioPlaybackDeviceId method group is handed over as the way to
            // look up the playback device.
            AudioRecordingViewModel =
                new AudioRecordingViewModel(this._textOrSoundViewModelDelegate.GetAudioPlaybackDeviceId);
            // Audio data is reset before the binding context is created, so the dialog starts
            // without a previous recording.
            AudioRecordingViewModel.ResetAudioData();
            _audioRecordingBinding = new SimpleOneWayBindingContext<RecordSoundDialogViewModel, AudioRecordingViewModel>(
                this,
                AudioRecordingViewModel,
                _audioRecordingBindingDescription, true);

            DeleteCommand = new MvxCommand(OnDeleteCommand);
            PlayCommand = new MvxCommand(OnPlayCommand);
            PauseCommand = new MvxCommand(OnPauseCommand);
            StopCommand = new MvxAsyncCommand(OnStopCommandAsync);
            RecordCommand = new MvxCommand(OnRecordCommand);
            CancelCommand = new MvxAsyncCommand(OnCancelCommandAsync);
            // Can-execute reads EnableSaveButton; the Mode setter raises CanExecuteChanged
            // whenever that flag flips, so the save button tracks the mode.
            SaveCommand = new MvxCommand(OnSaveCommand, () => EnableSaveButton);
            // Opens the platform's microphone privacy settings through the URI supplied by the app
            // launcher service.
            LaunchMicPrivacySettingsCommand = new MvxCommand(() =>
            {
                this._appLauncher.LaunchApp(new Uri(_appLauncher.MicPrivacySettingAppUri), true);
            });

            // Called last, because the title and denied text need the delegate and
            // _applicationInfo, which are assigned above.
            Localize();
        }

        public string DeniedErrorText
        {
            get => _deniedErrorText;
            set
            {
                if (string.Equals(_deniedErrorText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _deniedErrorText = value;
                RaisePropertyChanged(nameof(DeniedErrorText));
            }
        }

        public AudioRecordingViewModel AudioRecordingViewModel
        {
            get => _audioRecordingViewModel;
            private set
            {
                if (Equals(_audioRecordingViewModel, value))
                {
                    return;
                }

                _audioRecordingViewModel = value;
                RaisePropertyChanged(nameof(AudioRecordingViewModel));
            }
        }

        public IMvxCommand CancelCommand { get; }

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
                RaisePropertyChanged(nameof(CancelText));
            }
        }

        public IMvxCommand DeleteCommand { get; }

        public IBritezaImage DeleteImage { get; }

        public string DialogTitle
        {
            get => _dialogTitle;
            private set
            {
                if (string.Equals(_dialogTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _dialogTitle = value;
                RaisePropertyChanged(nameof(DialogTitle));
            }
        }

        public bool EnableSaveButton
        {
            get => _enableSaveButton;
            private set
            {
                if (_enableSaveButton == value)
                {
                    return;
                }

                _enableSaveButton = value;
                RaisePropertyChanged(nameof(EnableSaveButton));
            }
        }

        /// <summary>
        /// ShowErrorText is derived from this value being non-null, so its notification is raised
        /// too; an empty string still counts as shown.
        /// </summary>
        public string ErrorText
        {
            get => _errorText;
            set
            {
                if (string.Equals(_errorText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _errorText = value;
                RaisePropertyChanged(nameof(ShowErrorText));
                RaisePropertyChanged(nameof(ErrorText));
            }
        }

        public string LimitText
        {
            get => _limitText;
            private set
            {
                if (string.Equals(_limitText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _limitText = value;
                RaisePropertyChanged(nameof(LimitText));
            }
        }

        public IMvxCommand LaunchMicPrivacySettingsCommand { get; }

        public Func<Task> CheckMicrophonePermissionAsync
        {
            get => _checkMicrophonePermissionAsync;
            set
            {
                if (Equals(_checkMicrophonePermissionAsync, value))
                {
                    return;
                }

                _checkMicrophonePermissionAsync = value;
                RaisePropertyChanged(nameof(CheckMicrophonePermissionAsync));
            }
        }

        /// <summary>
        /// Every Show flag and RecordImageOpacity is computed from Mode, so this setter must raise
        /// their notifications; a new Mode-derived property needs adding to the list below.
        /// </summary>
        public RecordSoundMode Mode
        {
            get => _mode;
            set
            {
                if (_mode == value)
                {
                    return;
                }

                // The previous mode is kept so that leaving Denied for Start can clear the denied
                // message.
                var previousMode = _mode;
                _mode = value;
                RaisePropertyChanged(nameof(ShowAudioContainer));
                RaisePropertyChanged(nameof(ShowClearButton));
                RaisePropertyChanged(nameof(ShowOpenSettingsText));
                RaisePropertyChanged(nameof(ShowPauseButton));
                RaisePropertyChanged(nameof(ShowPlayButton));
                RaisePropertyChanged(nameof(ShowRecordButton));
                RaisePropertyChanged(nameof(ShowRecordText));
                RaisePropertyChanged(nameof(ShowStopButton));
                RaisePropertyChanged(nameof(ShowTimeText));
                RaisePropertyChanged(nameof(ShowLimitText));
                RaisePropertyChanged(nameof(RecordImageOpacity));
                
                RaisePropertyChanged(nameof(Mode));
                // Save is enabled only when a recording exists (Recorded, Playing or Paused); the
                // command is re-queried only when the flag actually changes.
                var oldEnableSave = EnableSaveButton;
                EnableSaveButton = _mode == RecordSoundMode.Recorded || _mode == RecordSoundMode.Playing || _mode == RecordSoundMode.Paused;
                if (oldEnableSave != EnableSaveButton)
                {
                    SaveCommand.TryRaiseCanExecuteChanged();
                }

                // The branches are exclusive: going from Denied to Start clears the error but does
                // not re-check the permission, while entering Start from any other mode with a
                // checker set starts a permission check.
                if (_mode == RecordSoundMode.Denied)
                {
                    ErrorText = DeniedErrorText;
                }
                else if (previousMode == RecordSoundMode.Denied && _mode == RecordSoundMode.Start)
                {
                    ErrorText = null;
                }
                else if (_mode == RecordSoundMode.Start && CheckMicrophonePermissionAsync != null)
                {
                    // Runs without awaiting, so the setter returns at once; FireAndForget is given
                    // the logger for failures.
                    CheckMicrophonePermissionAsync().FireAndForget(_logger);
                }
            }
        }

        public IMvxCommand PauseCommand { get; }

        public IBritezaImage PauseImage { get; }

        public IMvxCommand PlayCommand { get; }

        public IBritezaImage PlayImage { get; }

        public IMvxCommand RecordCommand
        {
            get => _recordCommand;
            set
            {
                if (Equals(_recordCommand, value))
                {
                    return;
                }

                _recordCommand = value;
                RaisePropertyChanged(nameof(RecordCommand));
            }
        }

        public IBritezaImage RecordImage { get; }

        /// <summary>
        /// The state is stored and announced first, then translated into a Mode; the switch has no
        /// default, so an unlisted state leaves Mode unchanged.
        /// </summary>
        public RecordingState RecordingState
        {
            get => _recordingState;
            set
            {
                if (value == _recordingState)
                {
                    return;
                }

                var previousRecordingState = _recordingState;
                _recordingState = value;
                RaisePropertyChanged(nameof(RecordingState));
                // Cached and cleared at once, so an inactive flag from an earlier resign cannot
                // leak into a later, unrelated transition.
                var cachedBecameInactive = _appBecameInactive;
                _appBecameInactive = false;
                // Any error is cleared on every state except ReadyData, which keeps an existing
                // message and may replace it below.
                if (_recordingState != RecordingState.ReadyData)
                {
                    ErrorText = null;
                }
                switch (_recordingState)
                {
                    // ErrorText is set after Mode, because the Mode setter clears ErrorText when
                    // going from Denied to Start and would otherwise wipe the too-short message.
                    case RecordingState.BadData:
                        AudioRecordingViewModel.ResetAudioData();
                        Mode = RecordSoundMode.Start;
                        ErrorText = _badDataErrorText;
                        break;

                    case RecordingState.NoData:
                        Mode = RecordSoundMode.Start;
                        break;

                    case RecordingState.ReadyData:
                        // A capture that reaches ReadyData without a user stop ended on its own.
                        // For example, after OnAppWillResignActive the cached flag is true, so the
                        // inactive message is shown; otherwise the time limit message is shown.
                        if (previousRecordingState == RecordingState.Capturing && !_stopCaptureCommanded)
                        {
                            if (cachedBecameInactive)
                            {
                                ErrorText = _inactiveErrorText;
                            }
                            else
                            {
                                ErrorText = _timerErrorText;
                            }
                        }

                        // Reset here so that the next recording starts with the flag off, whatever
                        // path ended this one.
                        _stopCaptureCommanded = false;
                        Mode = RecordSoundMode.Recorded;
                        break;

                    case RecordingState.Capturing:
                        Mode = RecordSoundMode.Recording;
                        break;

                    case RecordingState.Playing:
                        Mode = RecordSoundMode.Playing;
                        break;

                    case RecordingState.Paused:
                        Mode = RecordSoundMode.Paused;
                        break;
                }
            }
        }

        /// <summary>
        /// The setter returns early when the value is unchanged, so the forward to
        /// AudioRecordingViewModel.Sound happens only on a real change.
        /// </summary>
        public IBritezaSound Sound
        {
            get => _sound;
            set
            {
                if (Equals(value, _sound))
                {
                    return;
                }

                _sound = value;
                RaisePropertyChanged(nameof(Sound));
                AudioRecordingViewModel.Sound = _sound;
            }
        }

        public string RecordText
        {
            get => _recordText;
            private set
            {
                if (string.Equals(_recordText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _recordText = value;
                RaisePropertyChanged(nameof(RecordText));
            }
        }

        public IMvxCommand SaveCommand { get; }

        public string SaveText
        {
            get => _saveText;
            private set
            {
                if (string.Equals(_saveText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _saveText = value;
                RaisePropertyChanged(nameof(SaveText));
            }
        }

        /// <summary>
        /// Start and Denied show the record button and text, Recording shows only stop, Playing
        /// shows pause, stop and clear, Recorded shows play and clear, and Paused shows play, stop
        /// and clear.
        /// </summary>
        public bool ShowAudioContainer => Mode != RecordSoundMode.Start && Mode != RecordSoundMode.Denied;

        public bool ShowClearButton =>
            Mode == RecordSoundMode.Recorded || Mode == RecordSoundMode.Paused ||
            Mode == RecordSoundMode.Playing;

        public bool ShowErrorText => ErrorText != null;

        public bool ShowOpenSettingsText => Mode == RecordSoundMode.Denied;

        public bool ShowPauseButton => Mode == RecordSoundMode.Playing;

        public bool ShowPlayButton => Mode == RecordSoundMode.Recorded || Mode == RecordSoundMode.Paused;

        public bool ShowRecordButton => Mode == RecordSoundMode.Start || Mode == RecordSoundMode.Denied;

        public bool ShowRecordText => Mode == RecordSoundMode.Start || Mode == RecordSoundMode.Denied;

        public bool ShowStopButton =>
            Mode == RecordSoundMode.Recording || Mode == RecordSoundMode.Playing ||
            Mode == RecordSoundMode.Paused;

        public bool ShowTimeText => Mode != RecordSoundMode.Start && Mode != RecordSoundMode.Denied;

        public IMvxCommand StopCommand
        {
            get => _stopCommand;
            set
            {
                if (Equals(_stopCommand, value))
                {
                    return;
                }

                _stopCommand = value;
                RaisePropertyChanged(nameof(StopCommand));
            }
        }

        public IBritezaImage StopImage { get; }

        public string SoundLengthText
        {
            get => _soundLengthText;
            private set
            {
                if (string.Equals(_soundLengthText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _soundLengthText = value;
                RaisePropertyChanged(nameof(SoundLengthText));
            }
        }

        /// <summary>
        /// True in every mode except Denied, so the limit guide also shows before any recording
        /// starts.
        /// </summary>
        public bool ShowLimitText => Mode != RecordSoundMode.Denied;
        
        public string OpenSettingsText
        {
            get => _openSettingsText;
            private set
            {
                if (string.Equals(_openSettingsText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _openSettingsText = value;
                RaisePropertyChanged(nameof(OpenSettingsText));
            }
        }

        /// <summary>
        /// The record image is dimmed to 0.3 while the microphone is denied and is fully opaque in
        /// every other mode.
        /// </summary>
        public float RecordImageOpacity
        {
            get
            {
                if (Mode != RecordSoundMode.Denied)
                {
                    return 1.0f;
                }

                return 0.3f;
            }
        }

        /// <summary>
        /// Must be called when the dialog closes to unregister from app events and dispose the
        /// bindings.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// IgnoreSoundToCancel serves as a guard: a second cancel while the first is still awaiting
        /// the stop returns at once.
        /// </summary>
        private async Task OnCancelCommandAsync()
        {
            if (AudioRecordingViewModel.IgnoreSoundToCancel)
            {
                return;
            }

            // Set before stopping, so the recording view model already sees the flag while capture
            // or playback ends.
            AudioRecordingViewModel.IgnoreSoundToCancel = true;
            await OnStopCommandAsync();
            
            // The dialog closes only after capture or playback has finished ending.
            Close(ModalResult.Cancel);
        }

        /// <summary>
        /// Public, so it can be run again to refresh texts. The title is formatted with the audio
        /// cue label or the message label, depending on the delegate.
        /// </summary>
        public void Localize()
        {
            DialogTitle = string.Format(
                Localizer.Instance.Localize("RecordSoundDialogTitle", Strings.Culture),
                _textOrSoundViewModelDelegate.IsAudioCue
                    ? Strings.ContentLabel_AudioCue
                    : Strings.ContentLabel_Message);
            RecordText = Strings.RecordSoundDialogRecord;
            SaveText = Strings.GenericSave;
            CancelText = Strings.GenericCancel;
            // These three error texts are kept in fields and shown only when the RecordingState
            // setter picks them.
            _timerErrorText = Strings.RecordSoundDialogTimeLimitReached;
            _inactiveErrorText = Strings.RecordSoundDialogBecameInactive;
            LimitText = Strings.RecordSoundDialogTimeLimitGuide;
            _badDataErrorText = Strings.RecordSoundDialogTooShortRecording;

            // Only Windows and iOS set the denied and open-settings texts; on any other system
            // both keep their earlier values, which are null on the first call.
            switch (CoreIoc.Provider.Resolve<IDevice>().GetInfo().OperatingSystem)
            {
                case Briteza.Device.OperatingSystem.Windows:
                    DeniedErrorText = string.Format(
                        Localizer.Instance.Localize("RecordSoundDialogMicDeniedWin", Strings.Culture),
                        _applicationInfo.GetLocalizedApplicationName());
                    OpenSettingsText = Strings.OpenWindowsSettings;
                    break;
                case Briteza.Device.OperatingSystem.iOS:
                    DeniedErrorText = string.Format(
                        Localizer.Instance.Localize("RecordSoundDialogMicDeniediOS", Strings.Culture),
                        _applicationInfo.GetLocalizedApplicationName());
                    OpenSettingsText = Strings.OpeniOSSettings;
                    break;
            }
        }

        /// <summary>
        /// Nulling the binding fields after disposal means that another call will not dispose them
        /// again.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _appEventService.UnRegisterApplicationEventHandler(this);

                _audioRecordingBinding?.Dispose();
                _audioRecordingBinding = null;

                _textOrSoundDelegateBinding?.Dispose();
                _textOrSoundDelegateBinding = null;
            }
        }

        /// <summary>
        /// Playback is ended before the audio data is reset, so the data is not cleared while it is
        /// still playing.
        /// </summary>
        private void OnDeleteCommand()
        {
            AudioRecordingViewModel.EndPlayback();
            AudioRecordingViewModel.ResetAudioData();
        }

        /// <summary>
        /// The same call as play; the recording view model chooses pause or play from its current
        /// state.
        /// </summary>
        private void OnPauseCommand()
        {
            AudioRecordingViewModel.PerformPlaybackActionForState();
        }

        /// <summary>
        /// Does nothing until a sound exists; pause has no such check, since it is shown only while
        /// playing.
        /// </summary>
        private void OnPlayCommand()
        {
            if (Sound == null)
            {
                return;
            }

            AudioRecordingViewModel.PerformPlaybackActionForState();
        }

        /// <summary>
        /// Ignored while the microphone is denied. Mode is set before capture starts so the stop
        /// button shows at once, and the stop flag is cleared so a later ReadyData is treated as
        /// automatic until the user stops.
        /// </summary>
        private void OnRecordCommand()
        {
            if (Mode == RecordSoundMode.Denied)
            {
                return;
            }

            Mode = RecordSoundMode.Recording;
            _stopCaptureCommanded = false;
            AudioRecordingViewModel.StartCaptureHelper();
        }

        /// <summary>
        /// Copies the recorded sound into the delegate and closes with Ok; reachable only when
        /// EnableSaveButton allows it.
        /// </summary>
        private void OnSaveCommand()
        {
            _textOrSoundViewModelDelegate.Sound = _sound;
            Close(ModalResult.Ok);
        }

        /// <summary>
        /// While recording, the flag is set before awaiting EndCaptureAsync, so the ReadyData
        /// transition during the await counts as a user stop and shows no error. In any other mode,
        /// only playback is ended.
        /// </summary>
        private async Task OnStopCommandAsync()
        {
            if (Mode == RecordSoundMode.Recording)
            {
                _stopCaptureCommanded = true;
                await AudioRecordingViewModel.EndCaptureAsync();
            }
            else
            {
                AudioRecordingViewModel.EndPlayback();
            }
        }

        /// <summary>
        /// Re-runs the microphone permission check on return to the foreground, or completes at
        /// once if no checker is set.
        /// </summary>
        public Task OnAppDidBecomeActive()
        {
            return CheckMicrophonePermissionAsync == null ? Task.CompletedTask : CheckMicrophonePermissionAsync();
        }

        /// <summary>
        /// The flag is set before capture ends, so the resulting ReadyData transition shows the
        /// inactive message instead of the time limit one.
        /// </summary>
        public Task OnAppWillResignActive()
        {
            _appBecameInactive = true;
            
            return AudioRecordingViewModel.EndCaptureAsync();
        }

        /// <summary>
        /// Declares which properties the binding links; each instance's binding context uses this
        /// shared description.
        /// </summary>
        static RecordSoundDialogViewModel()
        {
            var bindingDescription =
                new SimpleOneWayBindingDescription<RecordSoundDialogViewModel, AudioRecordingViewModel>();
            bindingDescription.Add(vm => vm.Sound, vm => vm.Sound);
            bindingDescription.Add(vm => vm.RecordingState, vm => vm.RecordingState);
            bindingDescription.Add(vm => vm.SoundLengthText, vm => vm.SoundLengthText);

            _audioRecordingBindingDescription = bindingDescription;
        }
    }
}
