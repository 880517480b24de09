/*
 * Backs the user settings editor. It mirrors the current user's speaking voice, speech output
 * device, QuadaDor login and Google account state into bindable properties, and writes edits back
 * to the user's fallback voice and settings with Save(true). Whenever IUserService.CurrentUser
 * changes, InitializeNewUser moves the descriptor subscription, the three one-way binding contexts
 * and the Google scope handler over to the new user. Rate and pitch previews share one preview
 * token, so only one preview plays at a time, and the playback callback drives the play/pause
 * images. Login and disconnect flows run through modal dialogs whose results come back through
 * TaskCompletionSource fields or callbacks, and Dispose releases what the constructor and
 * InitializeNewUser took on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.GoogleAssistant;
using Snap.Core.GoogleAuthorization;
using Snap.Core.Http;
using Snap.Core.Ioc;
using Snap.Core.Storage;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Tts;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions;
using Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;
using Snap.Core.ViewModels.Utilities;
using Briteza.AudioOutputDevices;
using Briteza.Sas;
using Briteza.Tts;

namespace Snap.Core.ViewModels.Editor.UserSettings
{
    /// <summary>
    /// Also hosts the sub-editor in SubEditorViewModel, which it creates in ShowSubEditor and
    /// passes editor and localization updates to.
    /// </summary>
    public class UserSettingsViewModel : SnapViewModelBase, IParentEditorViewModel
    {
        /// <summary>
        /// Pairs each view-model property with a CurrentUser.Settings property; InitializeNewUser
        /// builds a binding context from it for each user. Both target setters call
        /// UpdateLoginStatus, so a change to either stored value recomputes the QuadaDor connected
        /// state.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<UserSettingsViewModel, EntityModel.UserSettings> SettingsBindingDescription =
            new SimpleOneWayBindingDescription<UserSettingsViewModel, EntityModel.UserSettings>
            {
                { vm => vm.QuadaDorEmail,         m => m.MyTbdEmailAddress },
                { vm => vm.QuadaDorPasswordBytes, m => m.MyTbdPassword     },
            };

        /// <summary>
        /// Pairs the speaking-voice properties with the fallback voice's Info, Rate and Pitch.
        /// Those setters compare against FallbackVoice itself, so a value that already matches the
        /// voice returns early for rate and pitch and skips the save for SpeakingVoice.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<UserSettingsViewModel, Voice> VoiceBindingDescription =
            new SimpleOneWayBindingDescription<UserSettingsViewModel, Voice>
            {
                { vm => vm.SpeakingVoice,     m => m.Info  },
                { vm => vm.SpeakingVoiceRate, m => m.Rate  },
                { vm => vm.SpeakingVoicePitch, m => m.Pitch  },
            };

        /// <summary>
        /// Pairs GoogleAccountEmail with the current user's GoogleAuthorizer; the context for it is
        /// rebuilt for each user in InitializeNewUser.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<UserSettingsViewModel, GoogleAuthorizer> GoogleAuthorizerBindingDescription =
            new SimpleOneWayBindingDescription<UserSettingsViewModel, GoogleAuthorizer>
            {
                { vm => vm.GoogleAccountEmail, m => m.GoogleAccountEmail},
            };

        /// <summary>
        /// Resolved from CoreIoc when the instance is created; used only to log exceptions from the
        /// Google connection flows.
        /// </summary>
        private readonly Microsoft.Extensions.Logging.ILogger _logger = Snap.Core.Ioc.CoreIoc.Provider.Resolve<Microsoft.Extensions.Logging.ILogger<UserSettingsViewModel>>();
        private readonly IDialogPresenter _dialogPresenter;
        private readonly IBritezaImage _pauseImage;
        private readonly IBritezaImage _playImage;
        private readonly IResourceService _resourceService;
        private readonly IUserService _userService;

        private IAudioOutputDeviceCollection _audioDeviceCollection;
        private AlertDialogViewModel _confirmGoogleAccountDisconnectAlertViewModel;

        private AlertDialogViewModel _confirmQuadaDorDisconnectAlertViewModel;
        private IDisposable _currentUserSubscription;
        private IPageSetEditor _editor;
        private IGlobalSettings _globalSettings;
        /// <summary>
        /// Pending Google disconnect confirmation. While it is non-null,
        /// ConfirmGoogleAccountDisconnectAsync returns false instead of opening a second dialog;
        /// OnGoogleAccountDisconnectConfirmed completes and clears it.
        /// </summary>
        private TaskCompletionSource<bool> _googleAccountConfirmationTaskCompletionSource;
        private UserSettingsGoogleConsentDialogViewModel _googleAccountConsentViewModel;
        private SimpleOneWayBindingContext<UserSettingsViewModel, GoogleAuthorizer> _googleAuthorizerBindingContext;
        private string _googleEmail;
        private AlertDialogViewModel _googleUnsupportedLanguageAlertViewModel;
        /// <summary>
        /// Re-entrancy guard for OnToggleGoogleAccountLogin, so repeated presses while a toggle is
        /// in flight do nothing.
        /// </summary>
        private bool _isTogglingGoogleLogin;

        /// <summary>
        /// Created for each QuadaDor login attempt and handed to EnsureUserLoggedIn; Dispose
        /// cancels and disposes it.
        /// </summary>
        private CancellationTokenSource _loginCancellationTokenSource;
        /// <summary>
        /// Pending QuadaDor logout confirmation; same protocol as the Google one: non-null only
        /// while the confirm dialog is open.
        /// </summary>
        private TaskCompletionSource<bool> _quadaDorConfirmationTaskCompletionSource;
        private string _quadaDorEmail;
        /// <summary>
        /// Raw stored password; QuadaDorPassword decodes it as UTF-8 whenever it is read.
        /// </summary>
        private byte[] _quadaDorPasswordBytes;
        private VoicePreviewState _pitchPreviewState;
        /// <summary>
        /// Token of the single voice preview in progress, shared by the rate and pitch buttons.
        /// Null when nothing plays; the playback callback resets it when playback ends or aborts.
        /// </summary>
        private ISasCancellationToken _previewToken;
        private VoicePreviewState _ratePreviewState;
        private ISnapSas _sas;
        private SimpleOneWayBindingContext<UserSettingsViewModel, EntityModel.UserSettings> _settingsBindingContext;
        private string _speechOutputDeviceId;
        private IDisposable _userDescriptorSubscription;
        private SimpleOneWayBindingContext<UserSettingsViewModel, Voice> _voiceBindingContext;

        private string _titleLabel;
        private string _userHeaderLabel;
        private string _quadaDorLoggedHeaderLabel;
        private string _quadaDorLoggedInStatusLabel;
        private string _quadaDorLogoutConfirm;
        private string _quadaDorLogoutCancel;
        private IUser _currentUser;
        private string _voiceHeaderLabel;
        private string _speakingVoiceTitleLabel;
        private string _speakingVoiceRateTitleLabel;
        private string _speakingVoicePitchTitleLabel;
        private string _pronunciationExceptionsTitleLabel;
        private string _speechOutputDeviceLabel;
        private string _speechOutputDeviceName;
        private int _speakingVoiceRateLabel;
        private int _speakingVoicePitchLabel;
        private bool _isRateEnabled;
        private bool _isPitchEnabled;
        private bool _isPronunciationExceptionsEnabled;
        private IBritezaImage _ratePreviewStateImage;
        private IBritezaImage _pitchPreviewStateImage;
        private bool _isConnectedToQuadaDorAccount;
        private bool _isConnectedToGoogleAccount;
        private string _quadaDorConnectedStatusText;
        private string _languageVoicesLabel;
        private CultureInfo _locale;
        private string _googleAccountHeaderLabel;

        /// <summary>
        /// Order matters: the services must be resolved before InitializeNewUser, which reads
        /// _userService and binds to the user, and Localize runs after it because it reads rate and
        /// pitch from the user's fallback voice.
        /// </summary>
        public UserSettingsViewModel(IPageSetEditor editor)
        {
            _userService = Snap.Core.Ioc.CoreIoc.Provider.Resolve<IUserService>();
            _resourceService = Snap.Core.Ioc.CoreIoc.Provider.Resolve<IResourceService>();
            _dialogPresenter = Snap.Core.Ioc.CoreIoc.Provider.Resolve<IDialogPresenter>();
            _playImage = _resourceService.GetImage("listen_teal.emf");
            _pauseImage = _resourceService.GetImage("pause_thin.emf");
            // Weak subscription, so the user service does not keep this view model alive; each
            // CurrentUser change reruns InitializeNewUser.
            _currentUserSubscription = _userService.SafeWeakSubscribe<IUser>(nameof(IUserService.CurrentUser), OnCurrentUserChanged);
            InitializeNewUser();
            // No preview is running yet, so both buttons start with the play image.
            RatePreviewStateImage = _playImage;
            PitchPreviewStateImage = _playImage;
            Editor = editor;
            Localize();

            // Both preview commands go to OnTogglePreview; the flag only decides which button's
            // state and image the playback callback updates.
            ToggleRatePreview = new MvxCommand(() => { OnTogglePreview(false); });
            TogglePitchPreview = new MvxCommand(() => { OnTogglePreview(true); });
            QuadaDorToggleLoginCommand = new MvxCommand(OnToggleQuadaDorLogin);
            GoogleAccountToggleLoginCommand = new MvxCommand(OnToggleGoogleAccountLogin);
        }

        /// <summary>
        /// Resolved on first use and cached in _sas.
        /// </summary>
        private ISnapSas Sas => _sas ?? (_sas = Ioc.CoreIoc.Provider.Resolve<ISnapSas>());

        private IGlobalSettings GlobalSettings => _globalSettings ?? (_globalSettings = Ioc.CoreIoc.Provider.Resolve<IGlobalSettings>());

        /// <summary>
        /// Like the other label properties here, the setter is private, compares ordinally and
        /// raises PropertyChanged only on a real change; Localize fills these labels.
        /// </summary>
        public string TitleLabel
        {
            get => _titleLabel;
            private set
            {
                if (string.Equals(_titleLabel, value, StringComparison.Ordinal)) return;
                _titleLabel = value;
                RaisePropertyChanged(nameof(TitleLabel));
            }
        }

        public string UserHeaderLabel
        {
            get => _userHeaderLabel;
            private set
            {
                if (string.Equals(_userHeaderLabel, value, StringComparison.Ordinal)) return;
                _userHeaderLabel = value;
                RaisePropertyChanged(nameof(UserHeaderLabel));
            }
        }

        public string QuadaDorLoggedHeaderLabel
        {
            get => _quadaDorLoggedHeaderLabel;
            private set
            {
                if (string.Equals(_quadaDorLoggedHeaderLabel, value, StringComparison.Ordinal)) return;
                _quadaDorLoggedHeaderLabel = value;
                RaisePropertyChanged(nameof(QuadaDorLoggedHeaderLabel));
            }
        }

        public string QuadaDorLoggedInStatusLabel
        {
            get => _quadaDorLoggedInStatusLabel;
            private set
            {
                if (string.Equals(_quadaDorLoggedInStatusLabel, value, StringComparison.Ordinal)) return;
                _quadaDorLoggedInStatusLabel = value;
                RaisePropertyChanged(nameof(QuadaDorLoggedInStatusLabel));
            }
        }

        public string QuadaDorLogoutConfirm
        {
            get => _quadaDorLogoutConfirm;
            private set
            {
                if (string.Equals(_quadaDorLogoutConfirm, value, StringComparison.Ordinal)) return;
                _quadaDorLogoutConfirm = value;
                RaisePropertyChanged(nameof(QuadaDorLogoutConfirm));
            }
        }

        public string QuadaDorLogoutCancel
        {
            get => _quadaDorLogoutCancel;
            private set
            {
                if (string.Equals(_quadaDorLogoutCancel, value, StringComparison.Ordinal)) return;
                _quadaDorLogoutCancel = value;
                RaisePropertyChanged(nameof(QuadaDorLogoutCancel));
            }
        }

        /// <summary>
        /// Null while disconnected so the view shows no address; re-announced by UpdateLoginStatus
        /// and by the IsConnectedToQuadaDorAccount setter.
        /// </summary>
        public string QuadaDorEmailText => IsConnectedToQuadaDorAccount ? QuadaDorEmail : null;

        /// <summary>
        /// No equality check: every assignment, including ones from the settings binding,
        /// recomputes the login status.
        /// </summary>
        public string QuadaDorEmail
        {
            get => _quadaDorEmail;
            set
            {
                _quadaDorEmail = value;
                UpdateLoginStatus();
            }
        }

        public byte[] QuadaDorPasswordBytes
        {
            get => _quadaDorPasswordBytes;
            set
            {
                _quadaDorPasswordBytes = value;
                UpdateLoginStatus();
            }
        }

        /// <summary>
        /// Null when no bytes are stored; an empty array decodes to an empty string, which
        /// UpdateLoginStatus also counts as not connected.
        /// </summary>
        public string QuadaDorPassword => QuadaDorPasswordBytes != null ? Encoding.UTF8.GetString(QuadaDorPasswordBytes) : null;

        /// <summary>
        /// The voice and name properties read through this user, so they are re-announced together
        /// with it.
        /// </summary>
        public IUser CurrentUser
        {
            get => _currentUser;
            private set
            {
                if (Equals(_currentUser, value)) return;
                _currentUser = value;
                RaisePropertyChanged(nameof(FallbackVoice));
                RaisePropertyChanged(nameof(SpeakingVoiceRate));
                RaisePropertyChanged(nameof(SpeakingVoicePitch));
                RaisePropertyChanged(nameof(SpeakingVoice));
                RaisePropertyChanged(nameof(SpeakingVoiceLabel));
                RaisePropertyChanged(nameof(CurrentUserName));
                RaisePropertyChanged(nameof(CurrentUser));
            }
        }

        /// <summary>
        /// The voice stored under the null key of the user's SpeechVoices. Rate, pitch, voice
        /// choice and pronunciation exceptions in this editor all read and write this one entry, so
        /// CurrentUser must be set before any of them is used.
        /// </summary>
        private Voice FallbackVoice => CurrentUser.SpeechVoices[null];

        public string CurrentUserName
        {
            get
            {
                // For power users the unique ID is appended: FriendlyName "Home" with UniqueId
                // "u1" gives "Home (u1)"; otherwise just the friendly name, or null with no user.
                string baseName = CurrentUser?.Descriptor.FriendlyName;

                if (CurrentUser != null && GlobalSettings.PowerUser.IsEnabled)
                {
                    return baseName + " (" + CurrentUser.Descriptor.UniqueId + ")";
                }

                return baseName;
            }
        }

        public string VoiceHeaderLabel
        {
            get => _voiceHeaderLabel;
            private set
            {
                if (string.Equals(_voiceHeaderLabel, value, StringComparison.Ordinal)) return;
                _voiceHeaderLabel = value;
                RaisePropertyChanged(nameof(VoiceHeaderLabel));
            }
        }

        public string SpeakingVoiceTitleLabel
        {
            get => _speakingVoiceTitleLabel;
            private set
            {
                if (string.Equals(_speakingVoiceTitleLabel, value, StringComparison.Ordinal)) return;
                _speakingVoiceTitleLabel = value;
                RaisePropertyChanged(nameof(SpeakingVoiceTitleLabel));
            }
        }

        /// <summary>
        /// Display name of the fallback voice's Info; re-announced when SpeakingVoice or
        /// CurrentUser changes.
        /// </summary>
        public string SpeakingVoiceLabel => SpeakingVoice.DisplayName;

        public string SpeakingVoiceRateTitleLabel
        {
            get => _speakingVoiceRateTitleLabel;
            private set
            {
                if (string.Equals(_speakingVoiceRateTitleLabel, value, StringComparison.Ordinal)) return;
                _speakingVoiceRateTitleLabel = value;
                RaisePropertyChanged(nameof(SpeakingVoiceRateTitleLabel));
            }
        }

        public string SpeakingVoicePitchTitleLabel
        {
            get => _speakingVoicePitchTitleLabel;
            private set
            {
                if (string.Equals(_speakingVoicePitchTitleLabel, value, StringComparison.Ordinal)) return;
                _speakingVoicePitchTitleLabel = value;
                RaisePropertyChanged(nameof(SpeakingVoicePitchTitleLabel));
            }
        }

        public string PronunciationExceptionsTitleLabel
        {
            get => _pronunciationExceptionsTitleLabel;
            private set
            {
                if (string.Equals(_pronunciationExceptionsTitleLabel, value, StringComparison.Ordinal)) return;
                _pronunciationExceptionsTitleLabel = value;
                RaisePropertyChanged(nameof(PronunciationExceptionsTitleLabel));
            }
        }

        public string SpeechOutputDeviceLabel
        {
            get => _speechOutputDeviceLabel;
            private set
            {
                if (string.Equals(_speechOutputDeviceLabel, value, StringComparison.Ordinal)) return;
                _speechOutputDeviceLabel = value;
                RaisePropertyChanged(nameof(SpeechOutputDeviceLabel));
            }
        }

        public string SpeechOutputDeviceName
        {
            get => _speechOutputDeviceName;
            private set
            {
                if (string.Equals(_speechOutputDeviceName, value, StringComparison.Ordinal)) return;
                _speechOutputDeviceName = value;
                RaisePropertyChanged(nameof(SpeechOutputDeviceName));
            }
        }

        /// <summary>
        /// Integer shown for the rate slider, computed by GetSpeechRatePitchLabel when the rate is
        /// set and in Localize.
        /// </summary>
        public int SpeakingVoiceRateLabel
        {
            get => _speakingVoiceRateLabel;
            private set
            {
                if (_speakingVoiceRateLabel == value) return;
                _speakingVoiceRateLabel = value;
                RaisePropertyChanged(nameof(SpeakingVoiceRateLabel));
            }
        }

        public int SpeakingVoicePitchLabel
        {
            get => _speakingVoicePitchLabel;
            private set
            {
                if (_speakingVoicePitchLabel == value) return;
                _speakingVoicePitchLabel = value;
                RaisePropertyChanged(nameof(SpeakingVoicePitchLabel));
            }
        }

        /// <summary>
        /// An unset Rate on the fallback voice reads as 0. Setting a new value stops any running
        /// preview first, then stores, labels, saves and announces the value.
        /// </summary>
        public float SpeakingVoiceRate
        {
            get => FallbackVoice.Rate ?? 0;
            set
            {
                if (SpeakingVoiceRate == value) return;
                _previewToken?.Cancel();
                // Values within ±0.15 snap to 0 so a slider resting near the middle stores exactly
                // the neutral value: 0.12 is stored as 0 and labelled 10, while 0.2 is kept and
                // labelled 12. The equality check above runs on the value before snapping.
                if (value >= -0.15f && value <= 0.15f) value = 0;
                SpeakingVoiceRateLabel = GetSpeechRatePitchLabel(value);
                FallbackVoice.Rate = value;
                FallbackVoice.Save(true);
                RaisePropertyChanged(nameof(SpeakingVoiceRate));
            }
        }

        /// <summary>
        /// Same flow as SpeakingVoiceRate, applied to the fallback voice's Pitch, including the
        /// ±0.15 snap to 0.
        /// </summary>
        public float SpeakingVoicePitch
        {
            get => FallbackVoice.Pitch ?? 0;
            set
            {
                if (SpeakingVoicePitch == value) return;
                _previewToken?.Cancel();
                if (value >= -0.15f && value <= 0.15f) value = 0;
                SpeakingVoicePitchLabel = GetSpeechRatePitchLabel(value);
                FallbackVoice.Pitch = value;
                FallbackVoice.Save(true);
                RaisePropertyChanged(nameof(SpeakingVoicePitch));
            }
        }

        /// <summary>
        /// Rate is set enabled for every voice; pitch and pronunciation exceptions depend on the
        /// voice kind checked in the SpeakingVoice setter.
        /// </summary>
        public bool IsRateEnabled
        {
            get => _isRateEnabled;
            private set
            {
                if (_isRateEnabled == value) return;
                _isRateEnabled = value;
                RaisePropertyChanged(nameof(IsRateEnabled));
            }
        }

        public bool IsPitchEnabled
        {
            get => _isPitchEnabled;
            private set
            {
                if (_isPitchEnabled == value) return;
                _isPitchEnabled = value;
                RaisePropertyChanged(nameof(IsPitchEnabled));
            }
        }

        public bool IsPronunciationExceptionsEnabled
        {
            get => _isPronunciationExceptionsEnabled;
            private set
            {
                if (_isPronunciationExceptionsEnabled == value) return;
                _isPronunciationExceptionsEnabled = value;
                RaisePropertyChanged(nameof(IsPronunciationExceptionsEnabled));
            }
        }

        public IBritezaImage RatePreviewStateImage
        {
            get => _ratePreviewStateImage;
            private set
            {
                if (Equals(_ratePreviewStateImage, value)) return;
                _ratePreviewStateImage = value;
                RaisePropertyChanged(nameof(RatePreviewStateImage));
            }
        }

        public IBritezaImage PitchPreviewStateImage
        {
            get => _pitchPreviewStateImage;
            private set
            {
                if (Equals(_pitchPreviewStateImage, value)) return;
                _pitchPreviewStateImage = value;
                RaisePropertyChanged(nameof(PitchPreviewStateImage));
            }
        }

        /// <summary>
        /// Besides the state, swaps the button image: the pause image while playing, the play image
        /// otherwise.
        /// </summary>
        public VoicePreviewState RatePreviewState
        {
            get => _ratePreviewState;
            private set
            {
                if (_ratePreviewState == value) return;
                _ratePreviewState = value;
                RaisePropertyChanged(nameof(RatePreviewState));
                RatePreviewStateImage = value == VoicePreviewState.Playing ? _pauseImage : _playImage;
            }
        }

        public VoicePreviewState PitchPreviewState
        {
            get => _pitchPreviewState;
            private set
            {
                if (_pitchPreviewState == value) return;
                _pitchPreviewState = value;
                RaisePropertyChanged(nameof(PitchPreviewState));
                PitchPreviewStateImage = value == VoicePreviewState.Playing ? _pauseImage : _playImage;
            }
        }

        /// <summary>
        /// A changed ID is written to the user's settings, saved, and then resolved to a display
        /// name asynchronously. An ordinally equal value does nothing, so InitializeNewUser's
        /// assignment only saves when the new user's stored ID differs from the current one.
        /// </summary>
        public string SpeechOutputDeviceId
        {
            get => _speechOutputDeviceId;
            set
            {
                if (string.Equals(_speechOutputDeviceId, value, StringComparison.Ordinal)) return;

                _speechOutputDeviceId = value;
                RaisePropertyChanged(nameof(SpeechOutputDeviceId));
                CurrentUser.Settings.SpeechOutputDeviceId = _speechOutputDeviceId;
                CurrentUser.Settings.Save(true);
                OnSpeechOutputDeviceIdChanged();
            }
        }

        /// <summary>
        /// Written by UpdateLoginStatus from the stored email and password; QuadaDorEmailText
        /// depends on it.
        /// </summary>
        public bool IsConnectedToQuadaDorAccount
        {
            get => _isConnectedToQuadaDorAccount;
            set
            {
                if (_isConnectedToQuadaDorAccount == value) return;
                _isConnectedToQuadaDorAccount = value;
                // QuadaDorEmailText depends on this flag, so it is re-announced with it.
                RaisePropertyChanged(nameof(QuadaDorEmailText));
                RaisePropertyChanged(nameof(IsConnectedToQuadaDorAccount));
            }
        }

        /// <summary>
        /// The three Google text properties are derived from this flag, so they are announced
        /// whenever it flips.
        /// </summary>
        public bool IsConnectedToGoogleAccount
        {
            get => _isConnectedToGoogleAccount;
            private set
            {
                if (_isConnectedToGoogleAccount == value) return;
                _isConnectedToGoogleAccount = value;
                RaisePropertyChanged(nameof(GoogleLoggedInStatusLabel));
                RaisePropertyChanged(nameof(GoogleAccountConnectedStatusText));
                RaisePropertyChanged(nameof(GoogleAccountEmailText));
                RaisePropertyChanged(nameof(IsConnectedToGoogleAccount));
            }
        }

        public IMvxCommand ToggleRatePreview { get; }

        public IMvxCommand TogglePitchPreview { get; }

        public IMvxCommand QuadaDorToggleLoginCommand { get; }

        public IMvxCommand GoogleAccountToggleLoginCommand { get; }

        public string QuadaDorConnectedStatusText
        {
            get => _quadaDorConnectedStatusText;
            private set
            {
                if (string.Equals(_quadaDorConnectedStatusText, value, StringComparison.Ordinal)) return;
                _quadaDorConnectedStatusText = value;
                RaisePropertyChanged(nameof(QuadaDorConnectedStatusText));
            }
        }

        /// <summary>
        /// The getter reads the fallback voice's Info. The setter saves only when the new info is
        /// not equivalent to the stored one, but it always recomputes which controls are enabled
        /// and re-announces the label.
        /// </summary>
        public TtsVoiceInfo SpeakingVoice
        {
            get => FallbackVoice.Info;
            set
            {
                if (!FallbackVoice.Info.IsEquivalent(value))
                {
                    FallbackVoice.Info = value;
                    FallbackVoice.Save(true);
                }

                // For the voice kind this check flags, pitch and pronunciation exceptions are
                // turned off while rate stays on.
                bool isElevenLabs = value.IsElevenLabsVoice();

                IsRateEnabled = true;
                IsPitchEnabled = !isElevenLabs;
                IsPronunciationExceptionsEnabled = !isElevenLabs;
                RaisePropertyChanged(nameof(SpeakingVoiceLabel));
                RaisePropertyChanged(nameof(SpeakingVoice));
            }
        }

        public string LanguageVoicesLabel
        {
            get => _languageVoicesLabel;
            private set
            {
                if (string.Equals(_languageVoicesLabel, value, StringComparison.Ordinal)) return;
                _languageVoicesLabel = value;
                RaisePropertyChanged(nameof(LanguageVoicesLabel));
            }
        }

        public CultureInfo Locale
        {
            get => _locale;
            set
            {
                if (Equals(_locale, value)) return;
                _locale = value;
                RaisePropertyChanged(nameof(Locale));
            }
        }

        /// <summary>
        /// The backing field is written through InvokeOnMainThread; the two change notifications
        /// follow on the calling thread.
        /// </summary>
        public string GoogleAccountEmail
        {
            get => _googleEmail;
            set
            {
                if (string.Equals(_googleEmail, value, StringComparison.Ordinal)) return;
                InvokeOnMainThread(() => _googleEmail = value);
                RaisePropertyChanged(nameof(GoogleAccountEmailText));
                RaisePropertyChanged(nameof(GoogleAccountEmail));
            }
        }

        public string GoogleAccountHeaderLabel
        {
            get => _googleAccountHeaderLabel;
            private set
            {
                if (string.Equals(_googleAccountHeaderLabel, value, StringComparison.Ordinal)) return;
                _googleAccountHeaderLabel = value;
                RaisePropertyChanged(nameof(GoogleAccountHeaderLabel));
            }
        }

        /// <summary>
        /// Reuses the QuadaDor not-logged-in string for the disconnected Google state.
        /// </summary>
        public string GoogleLoggedInStatusLabel => IsConnectedToGoogleAccount ?
            Strings.GoogleAccountConnectedAs :
            Strings.MyTobiiPeltemexNotLoggedIn;

        public string GoogleAccountConnectedStatusText => IsConnectedToGoogleAccount ?
            Strings.GenericDisconnect :
            Strings.ConnectToGoogleText;

        public string GoogleAccountEmailText => IsConnectedToGoogleAccount ? GoogleAccountEmail : null;

        /// <summary>
        /// Resolved on first use and cached; OnSpeechOutputDeviceIdChanged is its only reader.
        /// </summary>
        private IAudioOutputDeviceCollection AudioOutputDevices => _audioDeviceCollection ?? (_audioDeviceCollection = Ioc.CoreIoc.Provider.Resolve<IAudioOutputDeviceCollection>());

        /// <summary>
        /// Releases what the constructor and InitializeNewUser took on: both subscriptions, a
        /// running preview, a login attempt, the three binding contexts and the Google scope
        /// handler.
        /// </summary>
        public void Dispose()
        {
            _currentUserSubscription?.Dispose();
            _currentUserSubscription = null;

            _userDescriptorSubscription?.Dispose();
            _userDescriptorSubscription = null;

            _previewToken?.Cancel();

            _loginCancellationTokenSource?.Cancel();
            _loginCancellationTokenSource?.Dispose();
            _loginCancellationTokenSource = null;

            _settingsBindingContext?.Dispose();
            _settingsBindingContext = null;

            _voiceBindingContext?.Dispose();
            _voiceBindingContext = null;

            _googleAuthorizerBindingContext?.Dispose();
            _googleAuthorizerBindingContext = null;

            // Unhooks the scope handler so the authorizer no longer calls back into this instance.
            if (CurrentUser?.GoogleAuthorizer != null)
            {
                CurrentUser.GoogleAuthorizer.AuthorizedScopesChanged -= OnGoogleAuthorizedScopesChanged;
            }

            GC.SuppressFinalize(this);
        }

        private IMvxViewModel _subEditorViewModel;

        public IMvxViewModel SubEditorViewModel
        {
            get => _subEditorViewModel;
            set
            {
                if (Equals(_subEditorViewModel, value)) return;
                _subEditorViewModel = value;
                RaisePropertyChanged(nameof(SubEditorViewModel));
            }
        }

        /// <summary>
        /// A new editor is also pushed to the open sub-editor, if any, through TrySetPageSetEditor.
        /// </summary>
        public IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                if (Equals(_editor, value)) return;
                _editor = value;
                RaisePropertyChanged(nameof(Editor));
                SubEditorViewModel?.TrySetPageSetEditor(value);
            }
        }

        /// <summary>
        /// Refreshes every label from Strings and asks the open sub-editor to do the same; safe to
        /// call again when the language changes.
        /// </summary>
        public void Localize()
        {
            TitleLabel = UserHeaderLabel = Strings.UserTitle;
            QuadaDorLoggedHeaderLabel = Strings.MyTobiiPeltemexAccount;
            QuadaDorLogoutConfirm = Strings.Logout;
            QuadaDorLogoutCancel = Strings.GenericCancel;
            VoiceHeaderLabel = Strings.VoiceTitle;
            SpeakingVoiceTitleLabel = Strings.SpeakingVoice;
            SpeakingVoiceRateTitleLabel = Strings.VoiceRate;
            SpeakingVoicePitchTitleLabel = Strings.VoicePitch;
            PronunciationExceptionsTitleLabel = Strings.PronunciationExceptions;
            SpeechOutputDeviceLabel = Strings.SpeechOutputDevice;
            // Only overwrites the device name when no device is chosen; a chosen device keeps the
            // name resolved by OnSpeechOutputDeviceIdChanged.
            if (string.IsNullOrEmpty(SpeechOutputDeviceId)) SpeechOutputDeviceName = Strings.DefaultAudioDevice;
            LanguageVoicesLabel = Strings.LanguageVoicesLabel;
            GoogleAccountHeaderLabel = Strings.GoogleAccount;
            // The numeric labels are recomputed from the stored values, e.g. a stored rate of 0.5
            // shows 15.
            SpeakingVoicePitchLabel = GetSpeechRatePitchLabel(SpeakingVoicePitch);
            SpeakingVoiceRateLabel = GetSpeechRatePitchLabel(SpeakingVoiceRate);
            SubEditorViewModel?.TryLocalize();
        }

        /// <summary>
        /// Replaces the sub-editor with the one for the chosen section; a value not handled by the
        /// switch leaves the current sub-editor in place.
        /// </summary>
        public void ShowSubEditor(UserSettingsSubEditorType subEditor)
        {
            // Stops any voice preview before navigating away from the sliders.
            _previewToken?.Cancel();

            switch (subEditor)
            {
                case UserSettingsSubEditorType.User:
                    SubEditorViewModel = new UserPickerViewModel(_editor, "UserTitle");
                    break;
                case UserSettingsSubEditorType.SpeechVoice:
                    // The picker gets this view model and the SpeakingVoice property name,
                    // together with the editor and title keys.
                    SubEditorViewModel = new VoicePickerViewModel(this, nameof(SpeakingVoice), _editor, "SpeakingVoiceTitle", "UserTitle");
                    break;
                case UserSettingsSubEditorType.PronunciationExceptions:
                    SubEditorViewModel = new PronunciationExceptionsViewModel(_editor, FallbackVoice, "UserTitle");
                    break;
                case UserSettingsSubEditorType.SpeechOutputDevice:
                    // The device picker likewise gets this view model and the SpeechOutputDeviceId
                    // property name, whose setter saves the choice.
                    SubEditorViewModel = new AudioOutputDevicePickerViewModel(this, nameof(SpeechOutputDeviceId), "SpeechOutputDeviceTitle", "UserTitle");
                    break;
                case UserSettingsSubEditorType.LanguageVoices:
                    SubEditorViewModel = new LanguageVoicesViewModel(_editor, CurrentUser.SpeechVoices, nameof(LanguageVoicesLabel), "UserTitle");
                    break;
            }
        }

        private void OnCurrentUserChanged(object sender, PropertyChangedEventArgs args)
        {
            InitializeNewUser();
        }

        /// <summary>
        /// Only the name depends on the descriptor, e.g. a renamed user or a changed unique ID
        /// shown to power users.
        /// </summary>
        private void OnCurrentUserDescriptorChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            RaisePropertyChanged(nameof(CurrentUserName));
        }

        /// <summary>
        /// Rebinds the editor to whichever user IUserService now reports; called from the
        /// constructor and on each CurrentUser change.
        /// </summary>
        private void InitializeNewUser()
        {
            // Detaches from the previous user's authorizer before CurrentUser is replaced, so that
            // user's scope changes no longer toggle the connected flag.
            if (CurrentUser?.GoogleAuthorizer != null)
            {
                CurrentUser.GoogleAuthorizer.AuthorizedScopesChanged -= OnGoogleAuthorizedScopesChanged;
            }

            CurrentUser = _userService.CurrentUser;
            _userDescriptorSubscription?.Dispose();
            // The old descriptor subscription is disposed first, so only the current user's
            // descriptor is watched.
            _userDescriptorSubscription = CurrentUser.SafeWeakSubscribe<IUserDescriptor>(nameof(CurrentUser.Descriptor), OnCurrentUserDescriptorChanged);

            // Goes through the setter, so the device name is refreshed only when the new user's
            // stored ID differs from the current one.
            SpeechOutputDeviceId = CurrentUser.Settings.SpeechOutputDeviceId;

            _settingsBindingContext?.Dispose();
            _settingsBindingContext = null;
            // Each binding context is disposed and rebuilt against the new user's objects, so
            // values from the previous user stop flowing in.
            _settingsBindingContext = new SimpleOneWayBindingContext<UserSettingsViewModel, EntityModel.UserSettings>(this, CurrentUser.Settings, SettingsBindingDescription, true);

            _voiceBindingContext?.Dispose();
            _voiceBindingContext = new SimpleOneWayBindingContext<UserSettingsViewModel, Voice>(this, FallbackVoice, VoiceBindingDescription, true);

            _googleAuthorizerBindingContext?.Dispose();
            _googleAuthorizerBindingContext = new SimpleOneWayBindingContext<UserSettingsViewModel, GoogleAuthorizer>(this, CurrentUser.GoogleAuthorizer, GoogleAuthorizerBindingDescription, true);
            // Runs without being awaited; the connected flag is set when the authorization check
            // finishes, and the scope handler below covers later changes.
            InitializeGoogleAccountConnectionState();
            CurrentUser.GoogleAuthorizer.AuthorizedScopesChanged += OnGoogleAuthorizedScopesChanged;
        }

        /// <summary>
        /// Connected means at least one authorized scope; an empty set marks the account
        /// disconnected.
        /// </summary>
        private void OnGoogleAuthorizedScopesChanged(object sender, IEnumerable<GoogleAuthScope> newScopes)
        {
            IsConnectedToGoogleAccount = newScopes.Any();
        }

        /// <summary>
        /// Not awaited by the ID setter. A missing or disconnected device shows the default device
        /// label rather than a stale name.
        /// </summary>
        private async void OnSpeechOutputDeviceIdChanged()
        {
            IAudioOutputDevice device = await AudioOutputDevices.TryGetDevice(SpeechOutputDeviceId);

            if (device != null && device.IsConnected)
            {
                SpeechOutputDeviceName = device.DisplayName;
            }
            else
            {
                SpeechOutputDeviceName = Strings.DefaultAudioDevice;
            }
        }

        /// <summary>
        /// Asks whether both scopes the consent flow requests are already authorized. Any exception
        /// is logged and leaves the flag false, so a failed check shows the account as
        /// disconnected.
        /// </summary>
        private async void InitializeGoogleAccountConnectionState()
        {
            bool connected = false;

            try
            {
                connected = await CurrentUser.GoogleAuthorizer.GetIsAuthorized(new[]
                {
                    GoogleAuthScope.AssistantSdk,
                    GoogleAuthScope.AllCloudPlatform,
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception thrown attempting to initialize Google account connection state.");
            }

            IsConnectedToGoogleAccount = connected;
        }

        /// <summary>
        /// Pressing either preview button while a preview runs cancels it instead of starting a
        /// second one; the callback then resets the state and clears _previewToken.
        /// </summary>
        private void OnTogglePreview(bool isPitch)
        {
            if (_previewToken != null)
            {
                _previewToken.Cancel();
                return;
            }

            // The playback context is built in the callback given to Play, so rate, pitch, voice
            // and output device are read then, while volume comes from the user Play passes in.
            _previewToken = Sas.Play(
                SnapSas.DefaultSequencer,
                new SnapSas.SasHelperPlaybackQuery(
                    (PlaybackState state, IUser user) => new PlaybackContext
                    {
                        Token = new SpeechToken
                        {
                            Speakable = new SpeakableText(Sas.GetVoicePreviewText(SpeakingVoice), SpeakingVoice.Language).ToSasSpeakable(),
                            Voice = SpeakingVoice.ToSasVoiceInfo(),
                            Rate = SpeakingVoiceRate,
                            Pitch = SpeakingVoicePitch,
                            Volume = user.GetVolume(false),
                            PlaybackDeviceId = SpeechOutputDeviceId,
                        },
                        PlaybackDelegate = (trigger, tag) =>
                        {
                            // Only the button that started the preview changes state:
                            // PlaybackBegan shows pause, end or abort shows play again.
                            if (trigger == PlaybackTrigger.PlaybackBegan)
                            {
                                if (isPitch)
                                {
                                    PitchPreviewState = VoicePreviewState.Playing;
                                }
                                else
                                {
                                    RatePreviewState = VoicePreviewState.Playing;
                                }
                            }
                            else if (trigger == PlaybackTrigger.PlaybackEnded ||
                                     trigger == PlaybackTrigger.PlaybackAborted)
                            {
                                if (isPitch)
                                {
                                    PitchPreviewState = VoicePreviewState.ReadyToPlay;
                                }
                                else
                                {
                                    RatePreviewState = VoicePreviewState.ReadyToPlay;
                                }

                                // Clearing the token here is what lets the next press start a new
                                // preview.
                                _previewToken = null;
                            }
                        },
                    }));
        }

        /// <summary>
        /// Connected means both a non-empty email and a non-empty decoded password: an email with
        /// no password counts as logged out.
        /// </summary>
        private void UpdateLoginStatus()
        {
            IsConnectedToQuadaDorAccount = !string.IsNullOrEmpty(_quadaDorEmail) && !string.IsNullOrEmpty(QuadaDorPassword);

            QuadaDorLoggedInStatusLabel = IsConnectedToQuadaDorAccount ?
                Strings.MyTobiiPeltemexLoggedInAs :
                Strings.MyTobiiPeltemexNotLoggedIn;

            QuadaDorConnectedStatusText = IsConnectedToQuadaDorAccount ?
                Strings.Logout :
                Strings.Login;

            RaisePropertyChanged(nameof(QuadaDorEmailText));
        }

        /// <summary>
        /// When connected, logs out only after the user confirms; otherwise starts a login attempt
        /// with a fresh cancellation source.
        /// </summary>
        private async void OnToggleQuadaDorLogin()
        {
            if (IsConnectedToQuadaDorAccount)
            {
                if (await ConfirmQuadaDorDisconnectAsync())
                {
                    await CurrentUser.LogoutOfQuadaDor(true, true);
                }
            }
            else
            {
                _loginCancellationTokenSource = new CancellationTokenSource();

                // The login runs inside QuadaDor.TryOperation; the connected flag is not set here
                // but follows the stored email and password through the settings binding.
                await QuadaDor.TryOperation(() => CurrentUser.EnsureUserLoggedIn(_loginCancellationTokenSource.Token));
            }
        }

        /// <summary>
        /// Shows the logout confirmation and returns a task that completes when the dialog closes:
        /// true for Ok, false otherwise. A request while one is already pending returns false at
        /// once.
        /// </summary>
        private Task<bool> ConfirmQuadaDorDisconnectAsync()
        {
            if (_quadaDorConfirmationTaskCompletionSource != null)
            {
                return Task.FromResult(false);
            }

            _quadaDorConfirmationTaskCompletionSource = new TaskCompletionSource<bool>();

            _confirmQuadaDorDisconnectAlertViewModel = new AlertDialogViewModel(
                string.Empty,
                nameof(Strings.MyTobiiPeltemexLogoutConfirm),
                nameof(Strings.Logout),
                nameof(Strings.GenericCancel),
                OnQuadaDorAccountDisconnectConfirmed);

            _dialogPresenter.ShowDialog(new StandardDialogInfo(_confirmQuadaDorDisconnectAlertViewModel));

            return _quadaDorConfirmationTaskCompletionSource.Task;
        }

        /// <summary>
        /// Closes the dialog, then completes the pending task and clears it so a later logout can
        /// ask again.
        /// </summary>
        private void OnQuadaDorAccountDisconnectConfirmed(ModalResult result)
        {
            _dialogPresenter.CloseDialog(_confirmQuadaDorDisconnectAlertViewModel);
            _confirmQuadaDorDisconnectAlertViewModel = null;

            _quadaDorConfirmationTaskCompletionSource.SetResult(result == ModalResult.Ok);
            _quadaDorConfirmationTaskCompletionSource = null;
        }

        /// <summary>
        /// The guard is cleared after the try/catch, and the catch logs and swallows errors, so a
        /// failed attempt does not leave the command stuck.
        /// </summary>
        private async void OnToggleGoogleAccountLogin()
        {
            if (_isTogglingGoogleLogin)
            {
                return;
            }

            _isTogglingGoogleLogin = true;

            try
            {
                if (IsConnectedToGoogleAccount)
                {
                    // Signs out only after confirmation; the connected flag then follows the
                    // authorizer's scope change event.
                    if (await ConfirmGoogleAccountDisconnectAsync())
                    {
                        await CurrentUser.GoogleAuthorizer.SignOutAsync();
                    }
                }
                else
                {
                    await MaybeShowGoogleCountryWarningScreen();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error when attempting to toggle Google Account login state.");
            }

            _isTogglingGoogleLogin = false;
        }

        /// <summary>
        /// Checks the page set's language against the assistant's supported list using the active
        /// HttpClient. Supported languages go straight to consent; otherwise a warning dialog lets
        /// the user continue to consent or cancel.
        /// </summary>
        private async Task MaybeShowGoogleCountryWarningScreen()
        {
            HttpClient httpClient = Ioc.CoreIoc.Provider.Resolve<IHttpClientProvider>().ActiveClient;

            bool isLanguageSupported = await Ioc.CoreIoc.Provider.Resolve<IGoogleAssistant>().IsLanguageSupportedAsync(
                CurrentUser.PageSet.LanguageModel.CultureInfo,
                httpClient);

            if (isLanguageSupported)
            {
                ShowGoogleConsentScreen();
                return;
            }

            // The dialog's callback closes it and clears the field; only Ok continues to the
            // consent screen.
            _googleUnsupportedLanguageAlertViewModel = new AlertDialogViewModel(
                nameof(Strings.GenericWarning),
                nameof(Strings.GoogleAssistantWarningUnsupportedLanguage),
                nameof(Strings.GenericContinue),
                nameof(Strings.GenericCancel),
                result =>
                {
                    _dialogPresenter.CloseDialog(_googleUnsupportedLanguageAlertViewModel);
                    _googleUnsupportedLanguageAlertViewModel = null;

                    if (result == ModalResult.Ok)
                    {
                        ShowGoogleConsentScreen();
                    }
                });

            _dialogPresenter.ShowDialog(new StandardDialogInfo(_googleUnsupportedLanguageAlertViewModel));
        }

        /// <summary>
        /// Shows the consent dialog; on Ok it requests the same two scopes that
        /// InitializeGoogleAccountConnectionState checks, and any other result just closes it.
        /// </summary>
        private void ShowGoogleConsentScreen()
        {
            _googleAccountConsentViewModel = new UserSettingsGoogleConsentDialogViewModel(async result =>
            {
                _dialogPresenter.CloseDialog(_googleAccountConsentViewModel);
                _googleAccountConsentViewModel = null;

                if (result == ModalResult.Ok)
                {
                    try
                    {
                        // Errors from the authorization request are logged and not rethrown; on
                        // success the connected flag updates through AuthorizedScopesChanged.
                        await CurrentUser.GoogleAuthorizer.RequestAuthorization(new[] { GoogleAuthScope.AssistantSdk, GoogleAuthScope.AllCloudPlatform });
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error when attempting to request Google authorization.");
                    }
                }
            });

            _dialogPresenter.ShowDialog(new StandardDialogInfo(_googleAccountConsentViewModel));
        }

        /// <summary>
        /// Same pending-task protocol as ConfirmQuadaDorDisconnectAsync, with the Google disconnect
        /// texts.
        /// </summary>
        private Task<bool> ConfirmGoogleAccountDisconnectAsync()
        {
            if (_googleAccountConfirmationTaskCompletionSource != null)
            {
                return Task.FromResult(false);
            }

            _googleAccountConfirmationTaskCompletionSource = new TaskCompletionSource<bool>();

            _confirmGoogleAccountDisconnectAlertViewModel = new AlertDialogViewModel(
                string.Empty,
                nameof(Strings.GoogleAccountLogoutConfirm),
                nameof(Strings.GenericDisconnect),
                nameof(Strings.GenericCancel),
                OnGoogleAccountDisconnectConfirmed);

            _dialogPresenter.ShowDialog(new StandardDialogInfo(_confirmGoogleAccountDisconnectAlertViewModel));

            return _googleAccountConfirmationTaskCompletionSource.Task;
        }

        /// <summary>
        /// Completes the pending Google confirmation with true only for Ok, then clears it so a
        /// later disconnect can ask again.
        /// </summary>
        private void OnGoogleAccountDisconnectConfirmed(ModalResult result)
        {
            _dialogPresenter.CloseDialog(_confirmGoogleAccountDisconnectAlertViewModel);
            _confirmGoogleAccountDisconnectAlertViewModel = null;

            _googleAccountConfirmationTaskCompletionSource.SetResult(result == ModalResult.Ok);
            _googleAccountConfirmationTaskCompletionSource = null;
        }

        /// <summary>
        /// Maps a rate or pitch value to the integer shown beside its slider: the value times ten,
        /// truncated toward zero, plus ten. For example 0 gives 10, 0.5 gives 15, -1 gives 0, and
        /// -0.25 gives 8 because -2.5 truncates to -2.
        /// </summary>
        public int GetSpeechRatePitchLabel(float speechValue)
        {
            return ((int)(speechValue * 10) + 10);
        }
    }
}
