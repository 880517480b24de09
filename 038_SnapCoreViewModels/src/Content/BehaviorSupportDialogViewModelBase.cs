/*
 * Base view model for a dialog whose buttons speak or play a message through the SAS playback
 * helper when selected. A selection runs inside the product manager's usage check for the Attune
 * product. It marks the button as currently speaking, optionally speaks a title first and then the
 * message, and clears the highlight when playback ends, unless a newer selection has replaced it.
 * Start and end of speech are reported to the user's access method and to the secondary display.
 * Dialog size, title and page set are change-notifying properties, and disposing cancels the most
 * recently stored playback token.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.EntityModel.PronunciationExceptions.Replacement;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.LanguageModel;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Storage;
using Snap.Core.Tts;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Briteza.Access;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Briteza.Sas;
using Briteza.Tts;
using SnapSas = Snap.Core.Tts.SnapSas;

namespace Snap.Core.ViewModels.Content;

public abstract class BehaviorSupportDialogViewModelBase : AccessibleDialogViewModelBase,
    Locale.ILocalizable, IDisposable
{
    /// <summary>
    /// Resolved per instance and passed to every FireAndForget call for the secondary display
    /// updates.
    /// </summary>
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<BehaviorSupportDialogViewModelBase>>();
    /// <summary>
    /// Static, so one resolved instance is shared by every dialog; the properties further down fill
    /// it on first use.
    /// </summary>
    private static ISnapProductManager _snapProductManager;
    private static ISecondaryDisplayController _secondaryDisplayController;

    /// <summary>
    /// Replaced with a new object on each selection. Playback callbacks compare it by reference to
    /// tell whether their selection is still the latest.
    /// </summary>
    private object _buttonSelectionUniqueObject;
    private ISnapSas _sasHelper;
    /// <summary>
    /// Holds only the latest playback's token. When a title is spoken first, the message playback
    /// overwrites it once the title ends.
    /// </summary>
    private ISasCancellationToken _speakingToken;
    private PageSetViewModel _pageSetViewModel;
    private BritezaSize _dialogSize;
    private string _titleText;
    private AccessibilitySelectableViewModel _currentlySpeakingButton;

    protected BehaviorSupportDialogViewModelBase(PageSet pageSet, ILanguageModel languageModel,
        Action<ModalResult> resultAction) : base(pageSet, resultAction, languageModel.CultureInfo)
    {
        LanguageModel = languageModel;
        
        // Because this virtual call runs in the base constructor, overrides execute before the
        // derived constructor body, so fields set there are not yet assigned.
        Localize();
    }
    
    private static ISnapProductManager SnapProductManager => _snapProductManager ??= CoreIoc.Provider.Resolve<ISnapProductManager>();
    private static ISecondaryDisplayController SecondaryDisplayController => _secondaryDisplayController ??= CoreIoc.Provider.Resolve<ISecondaryDisplayController>();

    public abstract void RefreshPremiumSymbolStatus(SnapProduct associatedProduct, bool enabled);
    
    public ILanguageModel LanguageModel { get; }
    
    public PageSetViewModel PageSetViewModel
    {
        get => _pageSetViewModel;
        set
        {
            if (Equals(_pageSetViewModel, value))
                return;
            _pageSetViewModel = value;
            RaisePropertyChanged(nameof(PageSetViewModel));
        }
    }

    public BritezaSize DialogSize
    {
        get => _dialogSize;
        set
        {
            // Width and height notifications are raised too, because both are read from this size
            // and have no backing fields of their own.
            if (EqualityComparer<BritezaSize>.Default.Equals(_dialogSize, value))
                return;
            _dialogSize = value;
            RaisePropertyChanged(nameof(DialogWidth));
            RaisePropertyChanged(nameof(DialogHeight));
            RaisePropertyChanged(nameof(DialogSize));
        }
    }

    public float DialogWidth => DialogSize.Width;

    public float DialogHeight => DialogSize.Height;

    public string TitleText
    {
        get => _titleText;
        protected set
        {
            // Ordinal comparison; two nulls count as equal, so no notification is raised.
            if (string.Equals(_titleText, value, StringComparison.Ordinal))
                return;
            _titleText = value;
            RaisePropertyChanged(nameof(TitleText));
        }
    }

    public BritezaColor BackgroundColor => BritezaColors.Silver;
    
    protected ISnapSas SasHelper => _sasHelper ??= CoreIoc.Provider.Resolve<ISnapSas>();
    
    /// <summary>
    /// Null when there is no page set. Only PageSet is null-checked, so User must be non-null
    /// whenever a page set exists.
    /// </summary>
    public IAccessMethod AccessMethod => PageSet?.User.AccessMethod;
    
    public AccessibilitySelectableViewModel CurrentlySpeakingButton
    {
        get => _currentlySpeakingButton;
        protected set
        {
            if (Equals(_currentlySpeakingButton, value))
                return;
            _currentlySpeakingButton = value;
            RaisePropertyChanged(nameof(CurrentlySpeakingButton));
        }
    }
    
    public BritezaColor SpeakingHighlightColor => BritezaColors.Yellow;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public virtual void Localize()
    {
    }

    /// <summary>
    /// Only the managed path does work: it cancels any pending playback so speech does not continue
    /// after the dialog is gone.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            _speakingToken?.Cancel();
            _speakingToken = null;
        }
    }
    
    protected virtual void OnPageSetChanged(PageSet newPageSet)
    {
    }
    
    /// <summary>
    /// Builds the selectable view model from the button data with the selection feedback sound
    /// turned off. A single tap forwards the captured data and the title options to
    /// OnButtonSelected.
    /// </summary>
    protected AccessibilitySelectableViewModel InitializeButton(BehaviorSupportButtonData buttonData,
        bool speakTitle = false, string titleText = null)
    {
        var buttonContext = new AccessibilitySelectableViewModel
        {
            PageSet = PageSet,
            Label = buttonData.Label,
            Image = buttonData.Image,
            Message = buttonData.Message,
            AudioCueLanguage = LanguageModel.Name,
            PlaySelectionFeedbackSound = false
        };
        buttonContext.SingleTappedCommand = new BritezaCommand(() => OnButtonSelected(buttonContext, buttonData, speakTitle, titleText));
        return buttonContext;
    }

    protected void OnButtonSelected(AccessibilitySelectableViewModel buttonDataContext, BehaviorSupportButtonData buttonData, bool speakTitle, string titleText)
    {
        // All selection work happens inside the callback handed to TryUseProduct, so nothing is
        // highlighted or spoken unless the product manager invokes it.
        SnapProductManager.TryUseProduct(SnapProduct.Attune, () =>
        {
            CurrentlySpeakingButton = buttonDataContext;
            // The local copy is captured by the playback delegate so it can later be checked
            // against whatever selection is current by then.
            _buttonSelectionUniqueObject = new object();
            var buttonSelectionUniqueObject = _buttonSelectionUniqueObject;

            // The sequencer calls this factory with the user, so volume, output device and voice
            // are read at playback time and not when the button is tapped.
            void SpeakOrPlayMessage() => _speakingToken = SasHelper.Play(SnapSas.DefaultSequencer, (state, user) =>
            {
                AccessMethod?.OnScreenModelNotification(ScreenModelNotification.SpeechStarted, null);
                var result = new PlaybackContext();
                // Recorded audio is used when the message mode has sound. Otherwise text is
                // spoken, and the label is used when the message is null or empty.
                if (buttonData.MessageMode.HasSound())
                {
                    result.Token = new AudioDataToken { AudioData = buttonData.MessageSound.Data };
                }
                else
                {
                    result.Token = Button.GetSpeakingToken(user, LanguageModel, SecondaryDisplayController,
                        !string.IsNullOrEmpty(buttonData.Message) ? buttonData.Message : buttonData.Label);
                    // The tag is set to the token so the playback delegate can reach the token's
                    // parser. Audio playback leaves the tag unset.
                    result.Tag = result.Token;
                }
                result.Token.Volume = user.GetVolume(false, LanguageModel.CultureInfo.Name);
                result.Token.PlaybackDeviceId = user.Settings.SpeechOutputDeviceId;
                result.PlaybackMode = PlaybackMode.Auto;
                result.HaltMode = HaltMode.All;
                result.PlaybackDelegate = (trigger, tag) =>
                {
                    // Speech only: the parser is read from the speech token's tag and sent to the
                    // secondary display. If it is absent, nothing is sent.
                    if (trigger == PlaybackTrigger.PlaybackBegan && !buttonData.MessageMode.HasSound())
                    {
                        var parser = (tag as SpeechToken)?.Tag as SentenceTokenSequenceParser;
                        if (parser == null)
                            return;
                        SecondaryDisplayController.UpdateSpeakingText(parser).FireAndForget(_logger);
                        return;
                    }

                    // For example, if button A is tapped and then button B before A finishes, A's
                    // aborted callback holds A's object, which no longer matches. B stays
                    // highlighted, while the display and the access method are still told that
                    // speech ended.
                    if (trigger == PlaybackTrigger.PlaybackEnded || trigger == PlaybackTrigger.PlaybackAborted)
                    {
                        if (_buttonSelectionUniqueObject == buttonSelectionUniqueObject)
                        {
                            CurrentlySpeakingButton = null;
                        }

                        SecondaryDisplayController.SpeakingFinished().FireAndForget(_logger);
                        AccessMethod?.OnScreenModelNotification(ScreenModelNotification.SpeechEnded, null);
                    }
                };
                    

                return result;
            });
            if (speakTitle)
            {
                // The title is run through the voice's pronunciation replacements before it is
                // spoken with that voice's rate, pitch and volume.
                _speakingToken = SasHelper.Play(SnapSas.DefaultSequencer, (state, user) =>
                {
                    var voice = user.SpeechVoices[LanguageModel.Name];
                    var context = voice.CreatePronunciationReplacementContext(
                        PronunciationReplacementOrigination.Action);
                    var processedText = LanguageModel.ReplaceWords(titleText, context.GetPronunciationForWord);
                    var result = new PlaybackContext
                    {
                        Token = new SpeechToken
                        {
                            Speakable = new SpeakableText(processedText, voice.Info.Language).ToSasSpeakable(),
                            Voice = voice.Info.ToSasVoiceInfo(),
                            Rate = voice.Rate,
                            Pitch = voice.Pitch,
                            Volume = user.GetVolume(voice),
                            PlaybackDeviceId = user.Settings.SpeechOutputDeviceId,
                        },
                        PlaybackMode = PlaybackMode.Auto,
                        HaltMode = HaltMode.All,
                        PlaybackDelegate = (trigger, tag) =>
                        {
                            // The message is chained only on a normal end. If the title is
                            // aborted, the message is never played.
                            if (trigger == PlaybackTrigger.PlaybackEnded)
                            {
                                SpeakOrPlayMessage();
                            }
                        }
                    };
                    return result;
                });
            }
            else
            {
                // Without a title, the message plays at once.
                SpeakOrPlayMessage();
            }

        });
    }
}
