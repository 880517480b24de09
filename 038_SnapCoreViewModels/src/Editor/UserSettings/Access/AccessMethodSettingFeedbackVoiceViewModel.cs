/*
 * Presents and edits a user's audio feedback voice settings for the settings editor. Voice, rate
 * and pitch are read and written on the user's fallback feedback voice (the entry keyed by null).
 * Volume, mixing, the use flag and the output device are stored in the user's settings. Assigning
 * Editor re-reads everything from the new user and rebuilds a one-way binding from that voice back
 * to this view model. The three preview commands share one cancellation token, so only one preview
 * plays at a time. Value changes, opening a sub-editor, leaving the settings page and Dispose each
 * cancel that preview.
 */
using System;
using System.Linq.Expressions;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions;
using Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;
using Briteza.AudioOutputDevices;
using Briteza.Sas;
using Snap.Core.Tts;
using Briteza.Tts;
using Briteza.Tts.ElevenLabs;

namespace Snap.Core.ViewModels.Editor.UserSettings.Access;

public class AccessMethodSettingFeedbackVoiceViewModel : SnapViewModelBase, IParentEditorViewModel
{
    private readonly IEditingContextService _editingContextService;
    private readonly IResourceService _resourceService;
    private readonly string _titleKey;
    /// <summary>
    /// Shared by every instance and filled once in the static constructor. It maps FeedbackVoice,
    /// FeedbackVoiceRate and FeedbackVoicePitch to the Voice model's Info, Rate and Pitch.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<AccessMethodSettingFeedbackVoiceViewModel, Voice> VoiceBindingDescription;

    private IAudioOutputDeviceCollection _audioDeviceCollection;
    private string _audioFeedbackDeviceId;
    private int _feedbackVoiceRateLabel;
    private int _feedbackVoicePitchLabel;
    private string _title;
    private string _useFeedbackVoiceLabel;
    private string _feedbackVoiceLabel;
    private string _voiceRateLabel;
    private string _voicePitchLabel;
    private string _voiceVolumeLabel;
    private string _accessMethodLabel;
    private string _mixFeedbackTitleLabel;
    private string _pronunciationExceptionsTitleLabel;
    private string _audioFeedbackOutputDeviceLabel;
    private string _audioFeedbackOutputDeviceName;
    private string _audioFeedbackLanguageVoicesLabel;
    private string _feedbackVolumeLabel;
    private bool _isRateEnabled;
    private bool _isPitchEnabled;
    private bool _isPronunciationExceptionsEnabled;
    private IPageSetEditor _editor;
    private VoicePreviewState _ratePreviewState;
    private VoicePreviewState _pitchPreviewState;
    private VoicePreviewState _volumePreviewState;
    private IBritezaImage _ratePreviewStateImage;
    private IBritezaImage _pitchPreviewStateImage;
    private IBritezaImage _volumePreviewStateImage;
    /// <summary>
    /// Non-null while a preview is in flight. The playback delegate clears it when playback ends or
    /// is aborted, and OnTogglePreview uses it to tell whether a toggle should start or stop a
    /// preview.
    /// </summary>
    private ISasCancellationToken _previewToken;
    private ISnapSas _sas;
    /// <summary>
    /// Replaced on every Editor change so that it always watches the current user's fallback voice.
    /// Disposed in Dispose.
    /// </summary>
    private SimpleOneWayBindingContext<AccessMethodSettingFeedbackVoiceViewModel, Voice> _voiceBindingContext;
    private IMvxViewModel _subEditorViewModel;

    public AccessMethodSettingFeedbackVoiceViewModel(IPageSetEditor editor, string titleKey)
    {
        // Editor is assigned before Localize runs because Localize reads rate and pitch from the
        // current user's voice.
        Editor = editor;
        _titleKey = titleKey;

        Localize();
        _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
        _editingContextService = CoreIoc.Provider.Resolve<IEditingContextService>();
        // Lets a preview be cancelled when the user navigates away. Dispose removes this handler.
        _editingContextService.EditingContextAboutToChange += OnEditingContextAboutToChange;

        // Initialize preview images
        RatePreviewStateImage = _resourceService.GetImage("listen_teal.emf");
        PitchPreviewStateImage = _resourceService.GetImage("listen_teal.emf");
        VolumePreviewStateImage = _resourceService.GetImage("listen_teal.emf");

        // Each command passes a setter for its own preview state, so the shared playback delegate
        // only updates the icon of the slider that started the preview.
        ToggleRatePreview = new MvxCommand(() => OnTogglePreview(state => RatePreviewState = state));
        TogglePitchPreview = new MvxCommand(() => OnTogglePreview(state => PitchPreviewState = state));
        ToggleVolumePreview = new MvxCommand(() => OnTogglePreview(state => VolumePreviewState = state));
    }

    private ISnapSas Sas => _sas ??= CoreIoc.Provider.Resolve<ISnapSas>();

    public IUser CurrentUser => Editor?.PageSet?.User;
    /// <summary>
    /// The voice stored under the null key is the only one this view model edits. FeedbackVoice,
    /// FeedbackVoiceRate, FeedbackVoicePitch and the pronunciation exceptions editor all go through
    /// it.
    /// </summary>
    private Voice FallbackAudioFeedbackVoice => CurrentUser.AudioFeedbackVoices[null];

    public bool UseFeedbackVoiceVisible
    {
        // The toggle is hidden when the settings make feedback voice mandatory, because
        // UseFeedbackVoice then reads true whatever is stored.
        get => !AccessMethodHelper.IsFeedbackVoiceMandatory(CurrentUser.Settings);
    }

    public bool UseFeedbackVoice
    {
        // A mandatory feedback voice forces true even when the stored flag is false. The guard
        // below compares against this combined value, not the stored flag alone.
        get => AccessMethodHelper.GetActiveUseFeedbackVoice(CurrentUser.Settings) || AccessMethodHelper.IsFeedbackVoiceMandatory(CurrentUser.Settings);
        set
        {
            if (UseFeedbackVoice == value)
            {
                return;
            }

            AccessMethodHelper.SetActiveUseFeedbackVoice(CurrentUser.Settings, value);
            RaisePropertyChanged(() => UseFeedbackVoice);
        }
    }

    public Briteza.Tts.TtsVoiceInfo FeedbackVoice
    {
        get => FallbackAudioFeedbackVoice.Info;
        set
        {
            // The voice is saved only when the new info is not equivalent to the stored one. The
            // enable flags and notifications below still refresh on every assignment.
            if (!FallbackAudioFeedbackVoice.Info.IsEquivalent(value))
            {
                FallbackAudioFeedbackVoice.Info = value;
                FallbackAudioFeedbackVoice.Save();
            }

            // ElevenLabs voices keep rate adjustable but disable pitch and pronunciation
            // exceptions. Every other voice enables all three.
            var isElevenLabsVoice = value.IsElevenLabsVoice();
            IsRateEnabled = true;
            IsPitchEnabled = !isElevenLabsVoice;
            IsPronunciationExceptionsEnabled = !isElevenLabsVoice;
            RaisePropertyChanged(() => FeedbackVoiceValueLabel);
            RaisePropertyChanged(() => FeedbackVoice);
        }
    }

    public int FeedbackVoiceRateLabel
    {
        get => _feedbackVoiceRateLabel;
        private set
        {
            if (_feedbackVoiceRateLabel == value)
            {
                return;
            }

            _feedbackVoiceRateLabel = value;
            RaisePropertyChanged(() => FeedbackVoiceRateLabel);
        }
    }

    public float FeedbackVoiceRate
    {
        // A voice with no stored rate reads as 0, the neutral value.
        get => FallbackAudioFeedbackVoice.Rate ?? 0;
        set
        {
            if (FeedbackVoiceRate == value)
            {
                return;
            }

            // Cancels any playing preview so the next preview uses the new value.
            _previewToken?.Cancel();
            var displayValue = value;
            // Values within 0.15 of zero snap to exactly zero. For example, a slider value of 0.1
            // is stored as 0 and labelled 10. The guard above compares the raw value, so it can
            // still pass and store the snapped 0.
            if (displayValue is >= -0.15f and <= 0.15f)
            {
                displayValue = 0;
            }

            FeedbackVoiceRateLabel = GetFeedbackRatePitchLabel(displayValue);
            FallbackAudioFeedbackVoice.Rate = displayValue;
            FallbackAudioFeedbackVoice.Save();
            RaisePropertyChanged(() => FeedbackVoiceRate);
        }
    }

    public int FeedbackVoicePitchLabel
    {
        get => _feedbackVoicePitchLabel;
        private set
        {
            if (_feedbackVoicePitchLabel == value)
            {
                return;
            }

            _feedbackVoicePitchLabel = value;
            RaisePropertyChanged(() => FeedbackVoicePitchLabel);
        }
    }

    public float FeedbackVoicePitch
    {
        // A voice with no stored pitch reads as 0.
        get => FallbackAudioFeedbackVoice.Pitch ?? 0;
        set
        {
            if (FeedbackVoicePitch == value)
            {
                return;
            }

            // Pitch follows the same path as FeedbackVoiceRate: cancel the preview, snap values in
            // -0.15..0.15 to 0, update the label, then save the voice.
            _previewToken?.Cancel();
            var displayValue = value;
            if (displayValue is >= -0.15f and <= 0.15f)
            {
                displayValue = 0;
            }

            FeedbackVoicePitchLabel = GetFeedbackRatePitchLabel(displayValue);
            FallbackAudioFeedbackVoice.Pitch = displayValue;
            FallbackAudioFeedbackVoice.Save();
            RaisePropertyChanged(() => FeedbackVoicePitch);
        }
    }

    /// <summary>
    /// Held in the user's settings as a fraction and saved on every change. Views bind to
    /// FeedbackVolumeValue, which scales it to a whole percentage.
    /// </summary>
    private float FeedbackVolume
    {
        get => CurrentUser.Settings.GetAudioFeedbackVolume();
        set
        {
            if (FeedbackVolume == value)
            {
                return;
            }

            _previewToken?.Cancel();
            CurrentUser.Settings.SetAudioFeedbackVolume(value);
            CurrentUser.Settings.Save();
            this.SafeRaisePropertyChanged(nameof(FeedbackVolume));
            RaisePropertyChanged(() => FeedbackVolumeValue);
            RaisePropertyChanged(() => FeedbackVolume);
        }
    }

    public int FeedbackVolumeValue
    {
        // Rounds to the nearest percent for non-negative volumes. For example, 0.456 gives 45.6 +
        // 0.5 = 46.1, which truncates to 46.
        get => (int)(FeedbackVolume * 100 + 0.5f);
        set
        {
            if (FeedbackVolumeValue == value)
            {
                return;
            }

            // Out-of-range input is clamped before scaling, so 150 is stored as 1.0 and -5 as 0.
            FeedbackVolume = value.Clamp(0, 100) * 0.01f;
            RaisePropertyChanged(() => FeedbackVolumeValue);
        }
    }

    /// <summary>
    /// Set from _titleKey in Localize, and only when that key is non-empty.
    /// </summary>
    public string Title
    {
        get => _title;
        set
        {
            if (string.Equals(_title, value, StringComparison.Ordinal))
            {
                return;
            }

            _title = value;
            RaisePropertyChanged(() => Title);
        }
    }

    /// <summary>
    /// This and the other label setters raise a notification only when the text changes under an
    /// ordinal comparison. Localize fills them all.
    /// </summary>
    public string UseFeedbackVoiceLabel
    {
        get => _useFeedbackVoiceLabel;
        private set
        {
            if (string.Equals(_useFeedbackVoiceLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _useFeedbackVoiceLabel = value;
            RaisePropertyChanged(() => UseFeedbackVoiceLabel);
        }
    }

    public string FeedbackVoiceLabel
    {
        get => _feedbackVoiceLabel;
        private set
        {
            if (string.Equals(_feedbackVoiceLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _feedbackVoiceLabel = value;
            RaisePropertyChanged(() => FeedbackVoiceLabel);
        }
    }

    /// <summary>
    /// Has no backing field. The FeedbackVoice and Editor setters raise its notification because it
    /// depends on them.
    /// </summary>
    public string FeedbackVoiceValueLabel
    {
        get => FeedbackVoice.DisplayName;
    }

    public string VoiceRateLabel
    {
        get => _voiceRateLabel;
        private set
        {
            if (string.Equals(_voiceRateLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _voiceRateLabel = value;
            RaisePropertyChanged(() => VoiceRateLabel);
        }
    }

    public string VoicePitchLabel
    {
        get => _voicePitchLabel;
        private set
        {
            if (string.Equals(_voicePitchLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _voicePitchLabel = value;
            RaisePropertyChanged(() => VoicePitchLabel);
        }
    }

    public string VoiceVolumeLabel
    {
        get => _voiceVolumeLabel;
        private set
        {
            if (string.Equals(_voiceVolumeLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _voiceVolumeLabel = value;
            RaisePropertyChanged(() => VoiceVolumeLabel);
        }
    }

    public string AccessMethodLabel
    {
        get => _accessMethodLabel;
        private set
        {
            if (string.Equals(_accessMethodLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _accessMethodLabel = value;
            RaisePropertyChanged(() => AccessMethodLabel);
        }
    }

    public string MixFeedbackTitleLabel
    {
        get => _mixFeedbackTitleLabel;
        private set
        {
            if (string.Equals(_mixFeedbackTitleLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _mixFeedbackTitleLabel = value;
            RaisePropertyChanged(() => MixFeedbackTitleLabel);
        }
    }

    public string PronunciationExceptionsTitleLabel
    {
        get => _pronunciationExceptionsTitleLabel;
        private set
        {
            if (string.Equals(_pronunciationExceptionsTitleLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _pronunciationExceptionsTitleLabel = value;
            RaisePropertyChanged(() => PronunciationExceptionsTitleLabel);
        }
    }

    public string AudioFeedbackOutputDeviceLabel
    {
        get => _audioFeedbackOutputDeviceLabel;
        private set
        {
            if (string.Equals(_audioFeedbackOutputDeviceLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _audioFeedbackOutputDeviceLabel = value;
            RaisePropertyChanged(() => AudioFeedbackOutputDeviceLabel);
        }
    }

    public string AudioFeedbackOutputDeviceName
    {
        get => _audioFeedbackOutputDeviceName;
        private set
        {
            if (string.Equals(_audioFeedbackOutputDeviceName, value, StringComparison.Ordinal))
            {
                return;
            }

            _audioFeedbackOutputDeviceName = value;
            RaisePropertyChanged(() => AudioFeedbackOutputDeviceName);
        }
    }

    public string AudioFeedbackLanguageVoicesLabel
    {
        get => _audioFeedbackLanguageVoicesLabel;
        private set
        {
            if (string.Equals(_audioFeedbackLanguageVoicesLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _audioFeedbackLanguageVoicesLabel = value;
            RaisePropertyChanged(() => AudioFeedbackLanguageVoicesLabel);
        }
    }

    public string FeedbackVolumeLabel
    {
        get => _feedbackVolumeLabel;
        private set
        {
            if (string.Equals(_feedbackVolumeLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _feedbackVolumeLabel = value;
            RaisePropertyChanged(() => FeedbackVolumeLabel);
        }
    }

    /// <summary>
    /// This and the other two enable flags are set only from the FeedbackVoice setter, so they keep
    /// their defaults until a voice is assigned.
    /// </summary>
    public bool IsRateEnabled
    {
        get => _isRateEnabled;
        private set
        {
            if (_isRateEnabled == value)
            {
                return;
            }

            _isRateEnabled = value;
            RaisePropertyChanged(() => IsRateEnabled);
        }
    }

    public bool IsPitchEnabled
    {
        get => _isPitchEnabled;
        private set
        {
            if (_isPitchEnabled == value)
            {
                return;
            }

            _isPitchEnabled = value;
            RaisePropertyChanged(() => IsPitchEnabled);
        }
    }

    public bool IsPronunciationExceptionsEnabled
    {
        get => _isPronunciationExceptionsEnabled;
        private set
        {
            if (_isPronunciationExceptionsEnabled == value)
            {
                return;
            }

            _isPronunciationExceptionsEnabled = value;
            RaisePropertyChanged(() => IsPronunciationExceptionsEnabled);
        }
    }

    public VoicePreviewState RatePreviewState
    {
        get => _ratePreviewState;
        private set
        {
            if (_ratePreviewState == value)
            {
                return;
            }

            _ratePreviewState = value;
            RaisePropertyChanged(() => RatePreviewState);
            // The icon follows the state: pause while Playing, listen otherwise. The same rule
            // applies to the pitch and volume states below.
            RatePreviewStateImage =
                _resourceService.GetImage(value == VoicePreviewState.Playing ? "pause_thin.emf" : "listen_teal.emf");
        }
    }

    public VoicePreviewState PitchPreviewState
    {
        get => _pitchPreviewState;
        private set
        {
            if (_pitchPreviewState == value)
            {
                return;
            }

            _pitchPreviewState = value;
            RaisePropertyChanged(() => PitchPreviewState);
            PitchPreviewStateImage =
                _resourceService.GetImage(value == VoicePreviewState.Playing ? "pause_thin.emf" : "listen_teal.emf");
        }
    }

    public VoicePreviewState VolumePreviewState
    {
        get => _volumePreviewState;
        private set
        {
            if (_volumePreviewState == value)
            {
                return;
            }

            _volumePreviewState = value;
            RaisePropertyChanged(() => VolumePreviewState);
            VolumePreviewStateImage = _resourceService.GetImage(value == VoicePreviewState.Playing
                ? "pause_thin.emf"
                : "listen_teal.emf");
        }
    }

    public IBritezaImage RatePreviewStateImage
    {
        get => _ratePreviewStateImage;
        private set
        {
            if (Equals(_ratePreviewStateImage, value))
            {
                return;
            }

            _ratePreviewStateImage = value;
            RaisePropertyChanged(() => RatePreviewStateImage);
        }
    }

    public IBritezaImage PitchPreviewStateImage
    {
        get => _pitchPreviewStateImage;
        private set
        {
            if (Equals(_pitchPreviewStateImage, value))
            {
                return;
            }

            _pitchPreviewStateImage = value;
            RaisePropertyChanged(() => PitchPreviewStateImage);
        }
    }

    public IBritezaImage VolumePreviewStateImage
    {
        get => _volumePreviewStateImage;
        private set
        {
            if (Equals(_volumePreviewStateImage, value))
            {
                return;
            }

            _volumePreviewStateImage = value;
            RaisePropertyChanged(() => VolumePreviewStateImage);
        }
    }

    /// <summary>
    /// Stored in the user's settings and saved immediately on change.
    /// </summary>
    public bool MixFeedback
    {
        get => CurrentUser.Settings.GetMixAudioFeedback();

        set
        {
            if (MixFeedback == value)
            {
                return;
            }

            CurrentUser.Settings.SetMixAudioFeedback(value);
            CurrentUser.Settings.Save();
            this.SafeRaisePropertyChanged(nameof(MixFeedback));
            RaisePropertyChanged(() => MixFeedback);
        }
    }

    /// <summary>
    /// Keeps a local copy and writes the id into the user's settings through AccessMethodHelper. It
    /// then starts an asynchronous lookup that updates AudioFeedbackOutputDeviceName.
    /// </summary>
    public string AudioFeedbackOutputDeviceId
    {
        get => _audioFeedbackDeviceId;
        set
        {
            if (string.Equals(_audioFeedbackDeviceId, value, StringComparison.Ordinal))
            {
                return;
            }

            _audioFeedbackDeviceId = value;
            RaisePropertyChanged(() => AudioFeedbackOutputDeviceId);
            AccessMethodHelper.SetActiveFeedbackOutputDeviceId(CurrentUser.Settings, value);
            OnAudioFeedbackOutputDeviceIdChanged();
        }
    }

    public IMvxCommand ToggleRatePreview { get; }
    public IMvxCommand TogglePitchPreview { get; }
    public IMvxCommand ToggleVolumePreview { get; }

    private IAudioOutputDeviceCollection AudioOutputDevices =>
        _audioDeviceCollection ??= CoreIoc.Provider.Resolve<IAudioOutputDeviceCollection>();

    /// <summary>
    /// Cancels any preview, detaches from the editing context service and releases the voice
    /// binding. After this, later model changes no longer reach this view model.
    /// </summary>
    public void Dispose()
    {
        _previewToken?.Cancel();
        _editingContextService.EditingContextAboutToChange -= OnEditingContextAboutToChange;
        _voiceBindingContext?.Dispose();
        _voiceBindingContext = null;
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Holds the open sub-editor created by ShowSubEditor. The Editor setter forwards each new
    /// editor to it.
    /// </summary>
    public IMvxViewModel SubEditorViewModel
    {
        get => _subEditorViewModel;
        set
        {
            if (Equals(_subEditorViewModel, value))
            {
                return;
            }

            _subEditorViewModel = value;
            RaisePropertyChanged(() => SubEditorViewModel);
        }
    }

    /// <summary>
    /// Changing the editor swaps the user behind every value here, so all properties read through
    /// CurrentUser are re-announced before any user-specific work begins.
    /// </summary>
    public IPageSetEditor Editor
    {
        get => _editor;
        set
        {
            if (Equals(_editor, value))
            {
                return;
            }

            _editor = value;
            RaisePropertyChanged(() => CurrentUser);
            RaisePropertyChanged(() => FallbackAudioFeedbackVoice);
            RaisePropertyChanged(() => FeedbackVoice);
            RaisePropertyChanged(() => FeedbackVoiceValueLabel);
            RaisePropertyChanged(() => FeedbackVoiceRate);
            RaisePropertyChanged(() => FeedbackVoicePitch);
            RaisePropertyChanged(() => UseFeedbackVoiceVisible);
            RaisePropertyChanged(() => UseFeedbackVoice);
            RaisePropertyChanged(() => FeedbackVolume);
            RaisePropertyChanged(() => FeedbackVolumeValue);
            RaisePropertyChanged(() => MixFeedback);
            RaisePropertyChanged(() => Editor);
            // The open sub-editor is moved to the new editor before the null-user check, so it is
            // updated even when no user is present.
            SubEditorViewModel?.TrySetPageSetEditor(value);

            // With no user there is nothing to read. Labels, device and binding keep their
            // previous values.
            if (CurrentUser == null)
            {
                return;
            }

            var settings = CurrentUser.Settings;
            FeedbackVoiceRateLabel = GetFeedbackRatePitchLabel(FeedbackVoiceRate);
            FeedbackVoicePitchLabel = GetFeedbackRatePitchLabel(FeedbackVoicePitch);
            UseFeedbackVoice = AccessMethodHelper.GetActiveUseFeedbackVoice(settings);
            // Goes through the setter, so a changed id is written back to settings and its display
            // name is looked up again. An unchanged id does nothing.
            AudioFeedbackOutputDeviceId = AccessMethodHelper.GetActiveFeedbackOutputDeviceId(settings);

            // The old context is disposed first so that it stops updating this view model from the
            // previous user's voice.
            _voiceBindingContext?.Dispose();
            _voiceBindingContext =
                new SimpleOneWayBindingContext<AccessMethodSettingFeedbackVoiceViewModel, Voice>(this,
                    FallbackAudioFeedbackVoice, VoiceBindingDescription, true);
        }
    }

    /// <summary>
    /// Re-reads every label from Strings for the current culture. It runs from the constructor and
    /// can run again after a language change.
    /// </summary>
    public void Localize()
    {
        UseFeedbackVoiceLabel = Strings.UseFeedback;
        FeedbackVoiceLabel = Strings.FeedbackVoice;
        VoiceRateLabel = Strings.VoiceRate;
        VoicePitchLabel = Strings.VoicePitch;
        VoiceVolumeLabel = Strings.VoiceVolume;
        AccessMethodLabel = Strings.AccessMethod;
        MixFeedbackTitleLabel = Strings.MixAudioFeedbackTitle;
        PronunciationExceptionsTitleLabel = Strings.PronunciationExceptions;
        AudioFeedbackOutputDeviceLabel = Strings.AudioFeedbackOutputDevice;
        AudioFeedbackLanguageVoicesLabel = Strings.LanguageVoicesFeedbackLabel;
        // Rate and pitch labels are numbers, not strings, but they are recomputed here so they
        // match the current voice.
        FeedbackVoiceRateLabel = GetFeedbackRatePitchLabel(FeedbackVoiceRate);
        FeedbackVoicePitchLabel = GetFeedbackRatePitchLabel(FeedbackVoicePitch);
        FeedbackVolumeLabel = Strings.FeedbackVolumeTitle;

        // The device name falls back to the default-device text only when no id is set. Otherwise
        // OnAudioFeedbackOutputDeviceIdChanged supplies the name.
        if (string.IsNullOrEmpty(AudioFeedbackOutputDeviceId))
        {
            AudioFeedbackOutputDeviceName = Strings.DefaultAudioDevice;
        }

        if (!string.IsNullOrEmpty(_titleKey))
        {
            Title = Localizer.Instance.Localize(_titleKey, Strings.Culture);
        }
    }

    /// <summary>
    /// Cancels any preview first, so audio does not continue behind the sub-editor. An unrecognised
    /// type returns without changing SubEditorViewModel.
    /// </summary>
    public void ShowSubEditor(FeedbackVoiceSubEditorType subEditor)
    {
        _previewToken?.Cancel();

        switch (subEditor)
        {
            default:
                return;
            case FeedbackVoiceSubEditorType.Voice:
                // The first string matches this view model's FeedbackVoice property name, and the
                // title key is passed along.
                SubEditorViewModel = new VoicePickerViewModel(this, "FeedbackVoice", Editor, "FeedbackVoiceTitle",
                    _titleKey);
                break;
            case FeedbackVoiceSubEditorType.PronunciationExceptions:
                SubEditorViewModel = new PronunciationExceptionsViewModel(Editor, FallbackAudioFeedbackVoice,
                    _titleKey);
                break;
            case FeedbackVoiceSubEditorType.AudioFeedbackOutputDevice:
                // The first string matches this view model's AudioFeedbackOutputDeviceId property
                // name.
                SubEditorViewModel = new AudioOutputDevicePickerViewModel(this, "AudioFeedbackOutputDeviceId",
                    "AudioFeedbackOutputDeviceTitle", _titleKey);
                break;
            case FeedbackVoiceSubEditorType.AudioFeedbackLanguageVoices:
                SubEditorViewModel = new LanguageVoicesViewModel(_editor, CurrentUser.AudioFeedbackVoices,
                    CurrentUser.Settings.AccessMethodType, "LanguageVoicesFeedbackLabel", _titleKey);
                break;
        }
    }

    /// <summary>
    /// Decides whether a pending context change leaves the access method settings. A category
    /// change stops the preview unless the new category is AccessMethod. A panel change stops it
    /// unless the new panel is UserSettings, and a mode change stops it unless the new mode is
    /// Edit. An editor view type change never stops it. Any other change type stops it.
    /// </summary>
    private void OnEditingContextAboutToChange(object sender, EditingContextChangeArgs args)
    {
        var stop = true;
        if (args.Type == EditingContextChangeType.UserSettingsCategory)
        {
            stop = ((EditingContextUserSettingsCategoryChangedArgs)args).NewCategory !=
                   UserSettingsCategory.AccessMethod;
        }
        else if (args.Type == EditingContextChangeType.SettingsPanel)
        {
            stop = ((EditingContextSettingsPanelChangedArgs)args).NewPanelMode != EditorPanelMode.UserSettings;
        }
        else if (args.Type == EditingContextChangeType.Mode)
        {
            stop = ((EditingContextModeChangedArgs)args).NewMode != PageSetMode.Edit;
        }
        else if (args.Type == EditingContextChangeType.EditorViewType)
        {
            stop = false;
        }

        if (!stop)
        {
            return;
        }

        _previewToken?.Cancel();
    }

    /// <summary>
    /// Runs as fire-and-forget from the AudioFeedbackOutputDeviceId setter. A device that is found
    /// and connected shows its own name. A missing or disconnected device shows the default-device
    /// text.
    /// </summary>
    private async void OnAudioFeedbackOutputDeviceIdChanged()
    {
        var device = await AudioOutputDevices.TryGetDevice(AudioFeedbackOutputDeviceId);
        if (device is { IsConnected: true })
        {
            AudioFeedbackOutputDeviceName = device.DisplayName;
        }
        else
        {
            AudioFeedbackOutputDeviceName = Strings.DefaultAudioDevice;
        }
    }

    /// <summary>
    /// All three commands share one token. Pressing any toggle while a preview plays cancels it and
    /// returns. The preview state resets later, when the delegate reports the abort, not here.
    /// </summary>
    private void OnTogglePreview(Action<VoicePreviewState> updater)
    {
        if (_previewToken != null)
        {
            _previewToken.Cancel();
            return;
        }

        // The playback context is built inside a callback, so voice, rate, pitch, volume and
        // device are read when that callback runs. Playback goes through the feedback sequencer.
        _previewToken = Sas.Play(SnapSas.FeedbackSequencer, (state, user) => new PlaybackContext
        {
            Token = new SpeechToken
            {
                Speakable = new SpeakableText(Sas.GetVoicePreviewText(FeedbackVoice), FeedbackVoice.Language, null).ToSasSpeakable(),
                Voice = FeedbackVoice.ToSasVoiceInfo(),
                Rate = FeedbackVoiceRate,
                Pitch = FeedbackVoicePitch,
                Volume = FeedbackVolume,
                PlaybackDeviceId = AudioFeedbackOutputDeviceId
            },
            PlaybackDelegate = (trigger, tag) =>
            {
                // Only the command that started this preview switches to Playing, because each
                // command supplied its own updater.
                if (trigger == PlaybackTrigger.PlaybackBegan)
                {
                    updater?.Invoke(VoicePreviewState.Playing);
                    return;
                }

                // Ending and aborting are handled alike. The state returns to ReadyToPlay and the
                // token is cleared, so the next toggle starts a new preview.
                if (trigger is PlaybackTrigger.PlaybackEnded or PlaybackTrigger.PlaybackAborted)
                {
                    updater?.Invoke(VoicePreviewState.ReadyToPlay);
                    _previewToken = null;
                }
            }
        });
    }

    /// <summary>
    /// Maps a rate or pitch to an integer label centred on 10. For example, 0 gives 10, 0.5 gives
    /// 15, 1 gives 20 and -1 gives 0. The cast truncates toward zero, so -0.55 gives -5 + 10 = 5.
    /// </summary>
    public int GetFeedbackRatePitchLabel(float speechValue)
    {
        return (int)(speechValue * 10) + 10;
    }

    /// <summary>
    /// Builds the shared mapping once per type. Each binding context created in the Editor setter
    /// uses it to push changes to the voice's Info, Rate and Pitch back into FeedbackVoice,
    /// FeedbackVoiceRate and FeedbackVoicePitch.
    /// </summary>
    static AccessMethodSettingFeedbackVoiceViewModel()
    {
        VoiceBindingDescription = new SimpleOneWayBindingDescription<AccessMethodSettingFeedbackVoiceViewModel, Voice>();
        VoiceBindingDescription.Add(vm => vm.FeedbackVoice, m => m.Info);
        VoiceBindingDescription.Add(vm => vm.FeedbackVoiceRate, m => m.Rate);
        VoiceBindingDescription.Add(vm => vm.FeedbackVoicePitch, m => m.Pitch);
    }
}
