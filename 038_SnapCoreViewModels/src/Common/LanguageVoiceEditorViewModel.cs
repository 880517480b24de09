/*
 * Edits one TTS voice entry (language, voice, rate and pitch) belonging to a voice collection, and
 * lets the user preview rate and pitch through the speech sequencer. When no voice is passed in,
 * an empty one from the collection's factory is edited instead. That voice is added to the
 * collection on Dispose only if both a language and voice info were chosen. Each public setter
 * writes straight to the Voice, calls Save, and raises notifications for the dependent labels and
 * Can* flags. ShowSubEditor builds sub-editors on demand and hands them the name of the property
 * they edit. One preview token is shared by both previews, and changing rate or pitch, opening a
 * sub-editor or disposing cancels it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using MvvmCross.Commands;
using MvvmCross.ViewModels;

using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Storage;
using Snap.Core.Tts;
using Snap.Core.ViewModels.Editor;
using Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions;
using Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;
using Briteza.Access;
using Briteza.LanguageModel.Core;
using Briteza.Sas;
using Briteza.Tts;

namespace Snap.Core.ViewModels.Common;

public class LanguageVoiceEditorViewModel : SnapViewModelBase, IParentEditorViewModel
{
  #region Fields

  private readonly ILanguageService _languageService;
  private readonly string _parentTitleKey;
  private readonly IBritezaImage _pauseImage;
  private readonly IBritezaImage _playImage;
  /// <summary>
  /// Resolved in the field initializer, so it is available before the constructor body runs and
  /// before Localize reads VoiceLanguageNameLabel.
  /// </summary>
  private readonly ILanguageDisplayNameProvider _displayNameProvider = CoreIoc.Provider.Resolve<ILanguageDisplayNameProvider>();
  private readonly IResourceService _resourceService;
  private readonly ISnapSas _sas;
  private readonly string _titleKey;
  private readonly Voice _voice;
  private readonly IVoiceCollection _voices;

  private VoicePreviewState _pitchPreviewState;
  /// <summary>
  /// Set when Play returns and cleared by the playback callback on end or abort. OnTogglePreview
  /// uses it to decide between stopping the current preview and starting a new one.
  /// </summary>
  private ISasCancellationToken _previewToken;
  private VoicePreviewState _ratePreviewState;

  #endregion

  #region Constructors

  /// <summary>
  /// voice may be null to create a new entry. A null accessMethodType makes previews use the
  /// default sequencer instead of the feedback one.
  /// </summary>
  public LanguageVoiceEditorViewModel(IPageSetEditor editor, IVoiceCollection voices, Voice voice, AccessMethodType? accessMethodType, string titleKey,
                                      string parentTitleKey)
  {
    _voices = voices;
    _voice = voice;
    _titleKey = titleKey;
    _parentTitleKey = parentTitleKey;
    Editor = editor;

    _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
    _languageService = CoreIoc.Provider.Resolve<ILanguageService>();
    _playImage = _resourceService.GetImage(@"listen_teal.emf");
    _pauseImage = _resourceService.GetImage(@"pause_thin.emf");
    _sas = CoreIoc.Provider.Resolve<ISnapSas>();

    // Both previews start in the play state. The images must be loaded first because these setters
    // compare against them.
    RatePreviewStateImage = _playImage;
    ToggleRatePreview = new MvxCommand(() => OnTogglePreview(false));
    PitchPreviewStateImage = _playImage;
    TogglePitchPreview = new MvxCommand(() => OnTogglePreview(true));

    // A null voice is replaced by a fresh factory voice. The flag records this so that Dispose
    // knows to add it to the collection.
    if(_voice is null)
    {
      IsNewLanguageVoice = true;
      _voice = _voices.FactoryEmptyVoice();
    }
    _voice.AccessMethod = accessMethodType;

    // Runs last because it reads _voice rate and pitch, which only exist after a null voice has
    // been replaced.
    Localize();
  }

  #endregion

  #region Public Properties

  public string VoiceLanguage
  {
    get => _voice.Language;
    set
    {
      // An ordinal no-op check means re-selecting the same language neither saves nor notifies.
      if(string.Equals(VoiceLanguage, value, StringComparison.Ordinal))
      {
        return;
      }

      _voice.Language = value;
      _voice.Save();

      // The language label and all three Can* flags depend on the language, so each is notified
      // together with the property itself.
      RaisePropertyChanged(() => VoiceLanguageNameLabel);
      RaisePropertyChanged(() => CanEditRate);
      RaisePropertyChanged(() => CanEditPitch);
      RaisePropertyChanged(() => CanEditPronunciationExceptions);
      RaisePropertyChanged(() => VoiceLanguage);
    }
  }

  public TtsVoiceInfo VoiceInfo
  {
    get => _voice.Info;
    set
    {
      if(Equals(VoiceInfo, value))
      {
        return;
      }

      _voice.Info = value;
      _voice.Save();

      RaisePropertyChanged(() => VoiceNameLabel);
      RaisePropertyChanged(() => CanEditRate);
      RaisePropertyChanged(() => CanEditPitch);
      RaisePropertyChanged(() => CanEditPronunciationExceptions);
      RaisePropertyChanged(() => VoiceInfo);
    }
  }

  /// <summary>
  /// Rate needs both a language and a voice. Pitch and pronunciation exceptions additionally
  /// exclude voices for which IsElevenLabsVoice is true.
  /// </summary>
  public bool CanEditRate => !string.IsNullOrEmpty(VoiceLanguage) && VoiceInfo != null;

  public bool CanEditPitch => !string.IsNullOrEmpty(VoiceLanguage) && VoiceInfo != null  && !VoiceInfo.IsElevenLabsVoice();

  public bool CanEditPronunciationExceptions => !string.IsNullOrEmpty(VoiceLanguage) && VoiceInfo != null && !VoiceInfo.IsElevenLabsVoice();
  
  /// <summary>
  /// Integer slider position derived from VoiceRate by GetRatePitchLabel. It is only set inside
  /// this class.
  /// </summary>
  public int VoiceRateLabel
  {
    get;
    private set
    {
      if(field == value)
      {
        return;
      }
      
      field = value;
      RaisePropertyChanged(() => VoiceRateLabel);
    }
  }

  public float VoiceRate
  {
    // A voice with no stored rate reads as 0, which GetRatePitchLabel maps to the middle position
    // 10.
    get => _voice.Rate.GetValueOrDefault();
    set
    {
      if(VoiceRate == value)
      {
        return;
      }

      // The running preview is stopped. Its callback then resets the preview icon and clears the
      // token.
      _previewToken?.Cancel();
      var newValue = value;
      // Values from -0.15 to 0.15 snap to 0, so the slider centre is easy to hit. For example, 0.1
      // is stored as 0 with label 10, while 0.5 is stored as is with label 15.
      if(newValue >= -0.15f && newValue <= 0.15f)
      {
        newValue = 0.0f;
      }

      VoiceRateLabel = GetRatePitchLabel(newValue);
      _voice.Rate = newValue;
      _voice.Save();

      RaisePropertyChanged(() => VoiceRate);
    }
  }
  
  public int VoicePitchLabel
  {
    get;
    private set
    {
      if(field == value)
      {
        return;
      }
      
      field = value;
      RaisePropertyChanged(() => VoicePitchLabel);
    }
  }

  /// <summary>
  /// Same flow as VoiceRate: cancel any preview, snap the ±0.15 dead zone to 0, then update the
  /// label, save and notify.
  /// </summary>
  public float VoicePitch
  {
    get => _voice.Pitch.GetValueOrDefault();
    set
    {
      if(VoicePitch == value)
      {
        return;
      }

      _previewToken?.Cancel();
      var newValue = value;
      if(newValue >= -0.15f && newValue <= 0.15f)
      {
        newValue = 0.0f;
      }

      VoicePitchLabel = GetRatePitchLabel(newValue);
      _voice.Pitch = newValue;
      _voice.Save();

      RaisePropertyChanged(() => VoicePitch);
    }
  }

  public IMvxCommand ToggleRatePreview { get; }

  public IMvxCommand TogglePitchPreview { get; }

  #endregion

  #region Additional Public Properties

  /// <summary>
  /// The title properties below are filled only by Localize. Their setters skip notification when
  /// the ordinal text has not changed.
  /// </summary>
  public string Title
  {
    get;
    private set
    {
      if(string.Equals(Title, value, StringComparison.Ordinal))
      {
        return;
      }

      field = value;
      RaisePropertyChanged(() => Title);
    }
  }

  public string ParentTitle
  {
    get;
    private set
    {
      if(string.Equals(ParentTitle, value, StringComparison.Ordinal))
        return;

      field = value;
      RaisePropertyChanged(() => ParentTitle);
    }
  }

  public string VoiceLanguageTitleLabel
  {
    get;
    private set
    {
      if(string.Equals(VoiceLanguageTitleLabel, value, StringComparison.Ordinal))
        return;

      field = value;
      RaisePropertyChanged(() => VoiceLanguageTitleLabel);
    }
  }

  public string VoiceNameTitleLabel
  {
    get;
    private set
    {
      if(string.Equals(VoiceNameTitleLabel, value, StringComparison.Ordinal))
        return;

      field = value;
      RaisePropertyChanged(() => VoiceNameTitleLabel);
    }
  }

  public string VoiceRateTitleLabel
  {
    get;
    private set
    {
      if(string.Equals(VoiceRateTitleLabel, value, StringComparison.Ordinal))
        return;

      field = value;
      RaisePropertyChanged(() => VoiceRateTitleLabel);
    }
  }

  public string VoicePitchTitleLabel
  {
    get;
    private set
    {
      if(string.Equals(VoicePitchTitleLabel, value, StringComparison.Ordinal))
        return;

      field = value;
      RaisePropertyChanged(() => VoicePitchTitleLabel);
    }
  }

  public string PronunciationExceptionsTitleLabel
  {
    get;
    private set
    {
      if(string.Equals(PronunciationExceptionsTitleLabel, value, StringComparison.Ordinal))
        return;
      
      field = value;
      RaisePropertyChanged(() => PronunciationExceptionsTitleLabel);
    }
  }

  #endregion

  #region Properties

  /// <summary>
  /// True only when the constructor received no voice. Dispose uses it to decide whether to add the
  /// voice to the collection.
  /// </summary>
  private bool IsNewLanguageVoice { get; }

  /// <summary>
  /// Shows a localized prompt until a voice is chosen. It is recomputed on every read, so setters
  /// must raise its change notification themselves.
  /// </summary>
  public string VoiceNameLabel
  {
    get
    {
      if(_voice.Info is null)
      {
        return Strings.LanguageVoiceEditorChooseVoice;
      }

      return _voice.Info.DisplayName;
    }
  }

  /// <summary>
  /// The stored language is converted to a .NET culture name and then displayed in the current UI
  /// culture. new CultureInfo throws CultureNotFoundException for names .NET does not know.
  /// </summary>
  public string VoiceLanguageNameLabel
  {
    get
    {
      string voiceLanguage = _voice.Language;
      if(string.IsNullOrEmpty(voiceLanguage))
      {
        return Strings.LanguageVoiceEditorChooseLanguage;
      }

      var cultureInfo = new CultureInfo(LanguageUtilities.ConformToDotNet(voiceLanguage));
      return _displayNameProvider.GetDisplayNameForTargetLanguage(cultureInfo.Name, Strings.Culture.Name);
    }
  }

  public IBritezaImage RatePreviewStateImage
  {
    get;
    private set
    {
      if(Equals(field, value))
        return;
      field = value;
      RaisePropertyChanged(() => RatePreviewStateImage);
    }
  }

  /// <summary>
  /// Changing the state also swaps the button image: pause while Playing, play for any other state.
  /// </summary>
  public VoicePreviewState RatePreviewState
  {
    get => _ratePreviewState;
    private set
    {
      if(_ratePreviewState == value)
      {
        return;
      }

      _ratePreviewState = value;
      RaisePropertyChanged(() => RatePreviewState);
      RatePreviewStateImage = value == VoicePreviewState.Playing
                                ? _pauseImage
                                : _playImage;
    }
  }

  public IBritezaImage PitchPreviewStateImage
  {
    get;
    private set
    {
      if(Equals(field, value))
        return;
      field = value;
      RaisePropertyChanged(() => PitchPreviewStateImage);
    }
  }

  /// <summary>
  /// Mirrors RatePreviewState for the pitch preview button.
  /// </summary>
  public VoicePreviewState PitchPreviewState
  {
    get => _pitchPreviewState;
    private set
    {
      if(_pitchPreviewState == value)
      {
        return;
      }

      _pitchPreviewState = value;
      RaisePropertyChanged(() => PitchPreviewState);
      PitchPreviewStateImage = value == VoicePreviewState.Playing
                                 ? _pauseImage
                                 : _playImage;
    }
  }

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  public IPageSetEditor Editor
  {
    get;
    set
    {
      if(Equals(field, value))
        return;
      field = value;
      RaisePropertyChanged(() => Editor);
    }
  }
  /// <summary>
  /// Holds whichever sub-editor ShowSubEditor created last. It can become null when a
  /// pronunciation-exceptions editor cannot be built.
  /// </summary>
  public IMvxViewModel SubEditorViewModel
  {
    get;
    set
    {
      if(Equals(field, value))
        return;
      field = value;
      RaisePropertyChanged(() => SubEditorViewModel);
    }
  }

  #endregion

  #region Methods Implementations

  /// <summary>
  /// Can be called again after a culture change. Labels built from keys are localized again, and
  /// the computed labels are only re-notified.
  /// </summary>
  public void Localize()
  {
    Title = Localizer.Instance.Localize(_titleKey, Strings.Culture);
    ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
    VoiceLanguageTitleLabel = Strings.LanguageVoiceEditorLanguageTitle;
    VoiceNameTitleLabel = Strings.LanguageVoiceEditorVoiceNameTitle;
    VoiceRateTitleLabel = Strings.VoiceRate;
    VoicePitchTitleLabel = Strings.VoicePitch;
    PronunciationExceptionsTitleLabel = Strings.PronunciationExceptions;

    RaisePropertyChanged(() => VoiceNameLabel);
    RaisePropertyChanged(() => VoiceLanguageNameLabel);

    // The slider labels are rebuilt from the stored values, so they match rate and pitch even when
    // no setter has run yet.
    VoiceRateLabel = GetRatePitchLabel(VoiceRate);
    VoicePitchLabel = GetRatePitchLabel(VoicePitch);
  }

  /// <summary>
  /// Cancels any preview and commits a new voice only if it has both a language and voice info. A
  /// voice passed into the constructor is never added here.
  /// </summary>
  protected virtual void Dispose(bool disposing)
  {
    if(disposing)
    {
      _previewToken?.Cancel();
      if(IsNewLanguageVoice
         && !string.IsNullOrEmpty(_voice.Language)
         && _voice.Info is not null)
      {
        _voices.Add(_voice.Language, _voice);
      }
    }
  }

  #endregion

  #region Methods

  /// <summary>
  /// Any preview is cancelled before switching views. An enum value with no case leaves
  /// SubEditorViewModel unchanged.
  /// </summary>
  public void ShowSubEditor(LanguageVoiceEditorSubEditorType subEditor)
  {
    _previewToken?.Cancel();

    switch(subEditor)
    {
      case LanguageVoiceEditorSubEditorType.Language:

        // The picker gets the filtered language list. Its parent title is this editor's title, so
        // the header reads as one level deeper.
        SubEditorViewModel = new LanguagePickerViewModel(this,
                                                         nameof(VoiceLanguage),
                                                         GetAvailableLanguages(),
                                                         titleKey: "LanguageVoiceEditorVoiceLanguageHeader",
                                                         parentTitleKey: _titleKey);
        break;
      case LanguageVoiceEditorSubEditorType.VoiceInfo:
        SubEditorViewModel = TryCreateVoicePickerViewModel();
        break;
      case LanguageVoiceEditorSubEditorType.PronunciationExceptions:
        SubEditorViewModel = TryCreatePronunciationExceptionsViewModel();
        break;
    }
  }

  /// <summary>
  /// Does nothing without voice info. If a preview is running, the call only cancels it, and the
  /// callback then clears the token, so the next call starts a new preview.
  /// </summary>
  private void OnTogglePreview(bool isPitch)
  {
    if(_voice.Info is null)
    {
      return;
    }

    if(_previewToken is not null)
    {
      _previewToken.Cancel();
      return;
    }

    // PlaybackBegan shows the pause icon. PlaybackEnded or PlaybackAborted shows the play icon and clears the token, so
    // the next toggle starts a new preview. Other triggers are ignored.
    PlaybackDelegate callback = (PlaybackTrigger trigger, object tag) =>
                                {
                                  if(trigger == PlaybackTrigger.PlaybackBegan)
                                  {
                                    if(isPitch)
                                    {
                                      PitchPreviewState = VoicePreviewState.Playing;
                                    }
                                    else
                                    {
                                      RatePreviewState = VoicePreviewState.Playing;
                                    }
                                  }
                                  else if(trigger == PlaybackTrigger.PlaybackEnded
                                          || trigger == PlaybackTrigger.PlaybackAborted)
                                  {
                                    if(isPitch)
                                    {
                                      PitchPreviewState = VoicePreviewState.ReadyToPlay;
                                    }
                                    else
                                    {
                                      RatePreviewState = VoicePreviewState.ReadyToPlay;
                                    }

                                    _previewToken = null;
                                  }
                                };

    // An editor with an access method previews through the feedback sequencer and the
    // audio-feedback device. Otherwise it uses the default sequencer and the speech output device.
    var audioFeedback = _voice.AccessMethod is not null;
    string sas = audioFeedback
                   ? SnapSas.FeedbackSequencer
                   : SnapSas.DefaultSequencer;

    // The context is built in a lambda that receives the user, so volume and device come from that
    // user's settings. Rate and pitch are read from _voice when the lambda runs.
    _previewToken = _sas.Play(sas, (_, user) => new PlaybackContext
                                                {
                                                  Token = new SpeechToken
                                                          {
                                                            Speakable = new SpeakableText(_sas.GetVoicePreviewText(_voice.Info), _voice.Language, null).ToSasSpeakable(),
                                                            Voice = _voice.Info.ToSasVoiceInfo(),
                                                            Rate = _voice.Rate,
                                                            Pitch = _voice.Pitch,
                                                            Volume = user.GetVolume(_voice),
                                                            PlaybackDeviceId = audioFeedback
                                                                                 ? user.Settings.GetAudioFeedbackDeviceId()
                                                                                 : user.Settings.SpeechOutputDeviceId
                                                          },
                                                  PlaybackDelegate = callback
                                                });
  }

  /// <summary>
  /// Returns all languages except those already used by some voice in the collection, but the
  /// language this voice currently has is kept. For example, with voices for en and fr and this
  /// voice set to fr, fr stays and en is removed.
  /// </summary>
  private IEnumerable<LanguageInfo> GetAvailableLanguages()
  {
    var availableLanguages = _languageService.GetAllLanguages().ToList();
    var languagesWithVoices = new List<LanguageInfo>();
    foreach(LanguageInfo language in availableLanguages)
    {
      foreach(Voice voice in _voices)
      {
        if(string.IsNullOrEmpty(voice.Language))
        {
          continue;
        }

        // A language matched by several voices is added more than once. The extra Remove calls
        // then find nothing and leave the list unchanged.
        if(string.Equals(voice.Language.ConformToIso(), language.IsoLanguageKey, StringComparison.Ordinal))
        {
          languagesWithVoices.Add(language);
        }
      }
    }

    string myIsoLanguage = !string.IsNullOrEmpty(_voice.Language)
                             ? _voice.Language.ConformToIso()
                             : null;

    foreach(LanguageInfo language in languagesWithVoices)
    {
      if(myIsoLanguage is not null && string.Equals(myIsoLanguage, language.IsoLanguageKey, StringComparison.Ordinal))
      {
        continue;
      }

      availableLanguages.Remove(language);
    }

    return availableLanguages;
  }

  /// <summary>
  /// The picker is given the culture of the chosen language, or null when no language is set yet.
  /// </summary>
  private IMvxViewModel TryCreateVoicePickerViewModel()
  {
    CultureInfo culture = null;
    if(!string.IsNullOrEmpty(VoiceLanguage))
    {
      culture = VoiceLanguage.TryGetCultureInfo();
    }

    return new VoicePickerViewModel(this,
                                    voiceProperty: nameof(VoiceInfo),
                                    editor: Editor,
                                    titleTextKey: "LanguageVoiceEditorVoiceNameTitle",
                                    parentTitleTextKey: _titleKey,
                                    primaryCulture: culture);
  }

  /// <summary>
  /// Returns null without voice info, which clears SubEditorViewModel instead of opening the
  /// editor.
  /// </summary>
  private IMvxViewModel TryCreatePronunciationExceptionsViewModel()
  {
    if(_voice.Info is null)
    {
      return null;
    }

    return new PronunciationExceptionsViewModel(Editor, _voice, _titleKey);
  }

  #endregion

  #region Methods Implementations

  /// <summary>
  /// Maps a speech value to a slider position by multiplying by 10, truncating toward zero and
  /// adding 10. For example, 0 gives 10, 1.0 gives 20, -1.0 gives 0, 0.37 gives 13 and -0.37 gives
  /// 7.
  /// </summary>
  public int GetRatePitchLabel(float speechValue)
  {
    // value to slider value (10 is default position)
    return ((int)(speechValue * 10)) + 10;
  }

  #endregion
}
