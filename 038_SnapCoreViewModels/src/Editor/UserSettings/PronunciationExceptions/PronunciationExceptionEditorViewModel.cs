/*
 * Backs a modal dialog for adding or editing one pronunciation exception, which pairs a target
 * word with the text it should be spoken as. The two public constructors pick the mode: edit
 * pre-fills both words, and add starts both as null and sets IsNewException. Both run through the
 * private constructor. Changes to TargetWord and ReplacementWord re-evaluate whether SaveCommand
 * and TogglePreviewCommand can run. TogglePreviewCommand speaks the replacement through the speech
 * helper, using a temporary collection that includes the unsaved pair, and playback callbacks
 * drive PlayState and its button image. SaveCommand and CancelCommand both stop any preview before
 * closing, and Save first validates and stays open with a localized error if validation fails.
 */
namespace Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions
{
    using global::Briteza.LanguageModel.Core.Impl;
    using MvvmCross.Commands;
    using MvvmCross.ViewModels;
    using Snap.Core.Common;
    using Snap.Core.DataModel;
    using Snap.Core.EntityModel;
    using Snap.Core.EntityModel.PronunciationExceptions;
    using Snap.Core.EntityModel.PronunciationExceptions.Replacement;
    using Snap.Core.Ioc;
    using Snap.Core.Storage;
    using Snap.Core.LanguageModel;
    using Snap.Core.Locale;
    using Snap.Core.Services;
    using Snap.Core.Services.Impl;
    using Snap.Core.Tts;
    using Snap.Core.ViewModels.Common;
    using System;
    using System.Linq;
    using Briteza.Sas;
    using Briteza.Tts;

    public class PronunciationExceptionEditorViewModel : ModalViewModel, IEditorViewModel, IMvxViewModel, ILocalizable
    {
        /// <summary>
        /// Edit mode: both words are pre-filled and IsNewException is false, so ValidateException
        /// skips every target-word check and only checks the replacement.
        /// </summary>
        public PronunciationExceptionEditorViewModel(Action<ModalResult> resultAction, IPageSetEditor editor, PronunciationExceptionCollection pronunciationExceptionCollection, string targetWord, string replacementWord, string titleKey, Voice voice) : this(resultAction, editor, pronunciationExceptionCollection, targetWord, replacementWord, titleKey, false, voice)
        {
        }

        /// <summary>
        /// Add mode: both words start as null, so Save and preview stay disabled until the user
        /// types non-blank text.
        /// </summary>
        public PronunciationExceptionEditorViewModel(Action<ModalResult> resultAction, IPageSetEditor editor, PronunciationExceptionCollection pronunciationExceptionCollection, string titleKey, Voice voice) : this(resultAction, editor, pronunciationExceptionCollection, null, null, titleKey, true, voice)
        {
        }

        private PronunciationExceptionEditorViewModel(Action<ModalResult> resultAction, IPageSetEditor editor, PronunciationExceptionCollection pronunciationExceptionCollection, string targetWord, string replacementWord, string titleKey, bool isNewException, Voice voice) : base(resultAction)
        {
            this._titleKey = titleKey;
            this.Editor = editor;
            this._pronunciationExceptionCollection = pronunciationExceptionCollection;
            this.TargetWord = targetWord;
            this.ReplacementWord = replacementWord;
            this.IsNewException = isNewException;
            this._voice = voice;
            // The two images are resolved once and then swapped by PlayState; the preview button
            // starts on the listen image because nothing is playing yet.
            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            this._stopImage = resourceService.GetImage("pause_thin.emf");
            this._listenImage = resourceService.GetImage("listen_teal.emf");
            this.PreviewStateImage = this._listenImage;
            // Runs last, after _titleKey is assigned, because Localize reads it to set Title.
            this.Localize();
        }

        #region Local Classes

        /// <summary>
        /// Wraps an existing collection and adds one extra target/replacement pair without touching
        /// the source, so a preview can be spoken with the unsaved edit in effect. Entries in the
        /// source take precedence over the extra pair.
        /// </summary>
        private class ExtendedPronunciationExceptionCollection : IPronunciationExceptionCollection
        {
            private readonly (string Target, string Replacement) _extension;
            private readonly IPronunciationExceptionCollection _sourceCollection;

            public ExtendedPronunciationExceptionCollection(IPronunciationExceptionCollection collection, string target, string replacement)
            {
                this._sourceCollection = collection;
                // Null words become empty strings so the Equals call in GetReplacementWord never
                // runs on a null Target.
                this._extension = (target ?? "", replacement ?? "");
            }

            /// <summary>
            /// Always one more than the source, even when the extra pair repeats a source entry.
            /// </summary>
            public int Count => this._sourceCollection.Count + 1;

            /// <summary>
            /// Asks the source first and returns its answer if it reports a replacement; only then
            /// compares the extra target, case-insensitively under the invariant culture. For
            /// example, with no source entry and an extra pair ("snap", "snapp"), asking for "SNAP"
            /// returns "snapp" with replacement true. With no match, it returns the input word
            /// unchanged and false.
            /// </summary>
            public string GetReplacementWord(string targetWord, out bool replacement)
            {
                string returnWord = this._sourceCollection.GetReplacementWord(targetWord, out replacement);
                if (replacement)
                {
                    return returnWord;
                }
                if (this._extension.Target.Equals(targetWord, StringComparison.InvariantCultureIgnoreCase))
                {
                    replacement = true;
                    return this._extension.Replacement;
                }
                replacement = false;
                return targetWord;
            }
        }

        #endregion Local Classes

        #region Constants and Fields

        /// <summary>
        /// Upper limit in characters for both the target and the replacement, enforced in
        /// ValidateException.
        /// </summary>
        private const int MaxWordLength = 50;
        private readonly PronunciationExceptionCollection _pronunciationExceptionCollection;
        private readonly string _titleKey;
        private readonly Voice _voice;
        /// <summary>
        /// Holds the key of the last validation error, so Localize can translate the error label
        /// again later.
        /// </summary>
        private string _errorMessageKey;
        private IBritezaImage _listenImage;
        private PronunciationExceptionPreviewState _playState;
        /// <summary>
        /// Token of the preview that is playing, or null when none; StopPreview cancels it and
        /// clears it.
        /// </summary>
        private ISasCancellationToken _previewToken;
        private string _replacementWord;
        private ISnapSas _sasHelper;
        private IBritezaImage _stopImage;
        private string _targetWord;
        private IBritezaImage _previewStateImage;
        private string _title;
        private string _doneButtonLabel;
        private string _cancelButtonLabel;
        private string _wordLabel;
        private string _pronunciationLabel;
        private string _errorLabel;
        private IPageSetEditor _editor;

        #endregion Constants and Fields

        #region Properties

        /// <summary>
        /// Resolved on first use, which is the first preview, and then cached in _sasHelper.
        /// </summary>
        private ISnapSas SasHelper => this._sasHelper ??= CoreIoc.Provider.Resolve<ISnapSas>();

        /// <summary>
        /// Setting the same state does nothing. Otherwise it notifies listeners and swaps the
        /// image: Playing shows the stop image, and any other state shows the listen image.
        /// </summary>
        public PronunciationExceptionPreviewState PlayState
        {
            get => this._playState;
            set
            {
                if (this._playState == value)
                {
                    return;
                }
                this._playState = value;
                this.RaisePropertyChanged(nameof(TogglePreviewCommand));
                this.RaisePropertyChanged(nameof(PlayState));
                this.PreviewStateImage = value == PronunciationExceptionPreviewState.Playing ? this._stopImage : this._listenImage;
            }
        }

        public IBritezaImage PreviewStateImage
        {
            get => this._previewStateImage;
            private set
            {
                if (Equals(this._previewStateImage, value))
                {
                    return;
                }
                this._previewStateImage = value;
                this.RaisePropertyChanged(nameof(PreviewStateImage));
            }
        }

        public bool IsNewException { get; }

        /// <summary>
        /// An ordinal comparison means a change in letter case alone still counts as a change and
        /// re-evaluates Save.
        /// </summary>
        public string TargetWord
        {
            get => this._targetWord;
            set
            {
                if (string.Equals(this._targetWord, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._targetWord = value;
                this.RaisePropertyChanged(nameof(SaveCommand));
                this.RaisePropertyChanged(nameof(TargetWord));
                this.SaveCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Both commands are refreshed because both can-execute checks test the replacement.
        /// </summary>
        public string ReplacementWord
        {
            get => this._replacementWord;
            set
            {
                if (string.Equals(this._replacementWord, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._replacementWord = value;
                this.RaisePropertyChanged(nameof(TogglePreviewCommand));
                this.RaisePropertyChanged(nameof(SaveCommand));
                this.RaisePropertyChanged(nameof(ReplacementWord));
                this.TogglePreviewCommand.RaiseCanExecuteChanged();
                this.SaveCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion Properties

        #region Commands

        /// <summary>
        /// Stops the preview if it is playing, otherwise starts a new one with PlaybackDelegate as
        /// the callback. It is enabled only when the replacement has non-whitespace text. PlayState
        /// is not changed here; it changes only when playback reports back through
        /// PlaybackDelegate.
        /// </summary>
        public IMvxCommand TogglePreviewCommand => this.Commands.Get(
            () =>
            {
                if (this.PlayState == PronunciationExceptionPreviewState.Playing)
                {
                    this.StopPreview();
                    return;
                }
                this.StartPreview(this.PlaybackDelegate);
            },
            () => !IsEmptyAfterTrim(this.ReplacementWord),
            nameof(TogglePreviewCommand));

        /// <summary>
        /// Stops any preview first so speech does not go on behind an error or after the dialog
        /// closes. If validation fails, the error key is kept in _errorMessageKey for later
        /// re-localization, the translated text goes to ErrorLabel, and the dialog stays open. It
        /// is enabled only when both words are non-blank.
        /// </summary>
        public IMvxCommand SaveCommand => this.Commands.Get(
            () =>
            {
                this.StopPreview();
                if (!this.ValidateException(out this._errorMessageKey))
                {
                    this.ErrorLabel = string.IsNullOrEmpty(this._errorMessageKey) ? null : Localizer.Instance.Localize(this._errorMessageKey, Strings.Culture);
                    return;
                }
                this.Close(ModalResult.Ok);
            },
            () => !IsEmptyAfterTrim(this.TargetWord) && !IsEmptyAfterTrim(this.ReplacementWord),
            nameof(SaveCommand));

        /// <summary>
        /// Stops the preview before closing so no speech continues after the dialog is dismissed.
        /// </summary>
        public IMvxCommand CancelCommand => this.Commands.Get(
            () =>
            {
                this.StopPreview();
                this.Close(ModalResult.Cancel);
            },
            nameof(CancelCommand));

        #endregion Commands

        public string Title
        {
            get => this._title;
            private set
            {
                if (string.Equals(this._title, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._title = value;
                this.RaisePropertyChanged(nameof(Title));
            }
        }

        public string DoneButtonLabel
        {
            get => this._doneButtonLabel;
            private set
            {
                if (string.Equals(this._doneButtonLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._doneButtonLabel = value;
                this.RaisePropertyChanged(nameof(DoneButtonLabel));
            }
        }

        public string CancelButtonLabel
        {
            get => this._cancelButtonLabel;
            private set
            {
                if (string.Equals(this._cancelButtonLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._cancelButtonLabel = value;
                this.RaisePropertyChanged(nameof(CancelButtonLabel));
            }
        }

        public string WordLabel
        {
            get => this._wordLabel;
            private set
            {
                if (string.Equals(this._wordLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._wordLabel = value;
                this.RaisePropertyChanged(nameof(WordLabel));
            }
        }

        public string PronunciationLabel
        {
            get => this._pronunciationLabel;
            private set
            {
                if (string.Equals(this._pronunciationLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._pronunciationLabel = value;
                this.RaisePropertyChanged(nameof(PronunciationLabel));
            }
        }

        public string ErrorLabel
        {
            get => this._errorLabel;
            private set
            {
                if (string.Equals(this._errorLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._errorLabel = value;
                this.RaisePropertyChanged(nameof(ErrorLabel));
            }
        }
        public IPageSetEditor Editor
        {
            get => this._editor;
            set
            {
                if (Equals(this._editor, value))
                {
                    return;
                }
                this._editor = value;
                this.RaisePropertyChanged(nameof(Editor));
            }
        }
        /// <summary>
        /// Title and ErrorLabel are updated only when their keys are set, so before any failed save
        /// the error label keeps its current value. The fixed labels are read from Strings each
        /// time this runs, so calling it again refreshes them for the current culture.
        /// </summary>
        public void Localize()
        {
            if (!string.IsNullOrEmpty(this._titleKey))
            {
                this.Title = Localizer.Instance.Localize(this._titleKey, Strings.Culture);
            }

            if (!string.IsNullOrEmpty(this._errorMessageKey))
            {
                this.ErrorLabel = Localizer.Instance.Localize(this._errorMessageKey, Strings.Culture);
            }

            this.DoneButtonLabel = Strings.GenericDone;
            this.CancelButtonLabel = Strings.GenericCancel;
            this.WordLabel = Strings.WordTitle;
            this.PronunciationLabel = Strings.PronunciationTitle;
        }

        /// <summary>
        /// For new exceptions, the target checks run in order and the first failure wins: blank
        /// after trim, contains a space, over MaxWordLength, more than one code point for a voice
        /// language starting with "zh", or already present in the collection. The replacement
        /// checks run in every case and overwrite any target error. For example, target "a b" with
        /// a blank replacement yields "PePronunciationEmptyErr". It returns true only when no key
        /// was set.
        /// </summary>
        private bool ValidateException(out string errorMessageKey)
        {
            errorMessageKey = null;

            if (this.IsNewException)
            {
                // All target checks use the trimmed word, so leading or trailing spaces do not
                // trip the space rule or the length limit.
                string targetWord = this.TargetWord.Trim();
                if (string.IsNullOrEmpty(targetWord))
                {
                    errorMessageKey = "PeWordEmptyErr";
                }
                else if (targetWord.Contains(" "))
                {
                    errorMessageKey = "PeWordSpacesErr";
                }
                else if (targetWord.Length > MaxWordLength)
                {
                    errorMessageKey = "PeWordLengthErr";
                }
                else if (this._voice.Info.Language.StartsWith("zh") && BasicTokenizer.GetCodePoints(targetWord).Count() > 1)
                {
                    // For these languages the target must be a single code point, so a
                    // two-character word fails here even though it is far under 50 characters.
                    errorMessageKey = "PeWordLengthErr";
                }
                else if (this._pronunciationExceptionCollection.GetException(targetWord) != null)
                {
                    errorMessageKey = "PeWordDuplicateErr";
                }
            }

            if (IsEmptyAfterTrim(this.ReplacementWord))
            {
                errorMessageKey = "PePronunciationEmptyErr";
            }
            else
            {
                // The length is measured on the untrimmed replacement, unlike the target, so
                // surrounding spaces count toward the limit.
                if (this.ReplacementWord.Length > MaxWordLength)
                {
                    errorMessageKey = "PePronunciationLengthErr";
                }
            }

            return errorMessageKey == null;
        }

        /// <summary>
        /// The words are read inside the callback passed to Play, so the preview uses the values
        /// current when the callback runs. The returned token is kept so StopPreview can cancel it.
        /// </summary>
        private void StartPreview(PlaybackDelegate playbackDelegate)
        {
            this._previewToken = this.SasHelper.Play(SnapSas.DefaultSequencer, (state, user) =>
            {
                // Builds a lookup that includes the pair being edited, even though it has not been
                // saved yet.
                var exceptionCollection = new ExtendedPronunciationExceptionCollection(this._pronunciationExceptionCollection, this.TargetWord, this.ReplacementWord);
                var resolutionContext = PronunciationReplacementContext.Factory(exceptionCollection, this._voice.Info, PronunciationReplacementOrigination.Caption);
                // The replacement text is passed through the page set's language model, and each
                // word is mapped through the resolution context. This lets words inside the
                // replacement pick up their own exceptions as well as the pending pair.
                string pronunciation = ((IPageSetManagement)user).PageSet.LanguageModel.ReplaceWords(this.ReplacementWord, x => resolutionContext.GetPronunciationForWord(x));
                // Speaks in the dialog's voice with that voice's rate and pitch, and with the
                // volume the user object gives for it.
                return new PlaybackContext
                {
                    PlaybackMode = PlaybackMode.Auto,
                    PlaybackDelegate = playbackDelegate,
                    Token = new SpeechToken
                    {
                        Speakable = (new SpeakableText(pronunciation, this._voice.Info.Language)).ToSasSpeakable(),
                        Voice = this._voice.Info.ToSasVoiceInfo(),
                        Rate = this._voice.Rate,
                        Pitch = this._voice.Pitch,
                        Volume = user.GetVolume(this._voice)
                    }
                };
            });
        }

        /// <summary>
        /// Does nothing when no preview is active. Clearing the token makes a second call a no-op.
        /// </summary>
        private void StopPreview()
        {
            if (this._previewToken != null)
            {
                this._previewToken.Cancel();
                this._previewToken = null;
            }
        }

        /// <summary>
        /// An ended or aborted trigger sets Stopped, and every other trigger sets Playing, which
        /// swaps the preview button image through the PlayState setter.
        /// </summary>
        private void PlaybackDelegate(PlaybackTrigger trigger, object tag)
        {
            switch (trigger)
            {
                case PlaybackTrigger.PlaybackEnded:
                case PlaybackTrigger.PlaybackAborted:
                    {
                        this.PlayState = PronunciationExceptionPreviewState.Stopped;
                        return;
                    }
                default:
                    {
                        this.PlayState = PronunciationExceptionPreviewState.Playing;
                        return;
                    }
            }
        }

        /// <summary>
        /// True for null, for the empty string and for strings made only of whitespace.
        /// </summary>
        private static bool IsEmptyAfterTrim(string word)
        {
            return string.IsNullOrEmpty(word) || string.IsNullOrEmpty(word.Trim());
        }
    }
}
