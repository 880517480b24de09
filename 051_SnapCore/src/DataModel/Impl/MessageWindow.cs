/*
 * Keeps an editable message as a sequence of sentence tokens, with a caret, symbol tokens,
 * highlights, speaking flags and inflection state kept in step with it, and raises PropertyChanged
 * for each bound property. Input comes from the keyboard events wired in the constructor and from
 * the public insert, delete and inflect methods. Those methods run their change as a closure
 * passed to PerformOperationAtTextCaret, and most of them then call TryAutoAdvance. Whitespace
 * between words is held as separate objects that point back to a provider word token, and the
 * insert paths rewire those pointers after each CommitInsert. Inflectors are cached per language
 * model and rebuilt by ResetInflectionState, which also rechecks sticky inflectors against the
 * sentence at the caret.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.LanguageModel;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Tts;
using Snap.Core.WeakSubscription;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;
using Briteza.SenseModel;
using Briteza.Tts;
#pragma warning disable 1591

namespace Snap.Core.DataModel.Impl
{
    public sealed partial class MessageWindow : IMessageWindow, IDisposable, INotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// Static, so one resolved product manager is shared by every MessageWindow. It is filled
        /// on first read of SnapProductManager.
        /// </summary>
        private static ISnapProductManager _snapProductManager;
        /// <summary>
        /// Static like the product manager, and filled on first read of SecondaryDisplayController.
        /// </summary>
        private static ISecondaryDisplayController _secondaryDisplayController;
        private readonly Microsoft.Extensions.Logging.ILogger _logger;
        private readonly IKeyboardService _keyboardService;

        /// <summary>
        /// Wraps _symbolTokens, so SymbolTokens exposes the same sequence to observers instead of a
        /// copy.
        /// </summary>
        private readonly ObservableSymbolTokenCollection _observableSymbolTokens;
        private readonly PageSet _ownerPageSet;
        private readonly SenseModel _senseModel;
        private readonly ISymbolService _symbolService;
        private bool _capsLock;
        private bool _caretOperationInProgress;
        private bool _clearAudioAttachmentsFromStash;
        /// <summary>
        /// Nullable; the ClearOnInsertAfterSpeaking property reads null as false, so an unset value
        /// and false behave alike.
        /// </summary>
        private bool? _clearOnInsertAfterSpeaking;
        /// <summary>
        /// Reset by ToggleChatMode, DeleteWord and InflectLastWordToken. While it is true and
        /// ClearOnInsertAfterSpeaking is also true, GetPredictiveInflector returns null and
        /// ResetInflectionState drops every sticky inflector.
        /// </summary>
        private bool _clearOnNextInsert;
        private EditingState _editingState;
        /// <summary>
        /// Undo and redo history, bounded by MaxUndoDepth and MaxRedoDepth when the constructor
        /// creates it.
        /// </summary>
        private StatefulCollection _history;
        private bool _isSpeaking;
        /// <summary>
        /// Pending keyboard transform. The insert paths apply its TransformAttribute to new text
        /// and then strip its modifiers, so a modifier applies to a single insertion.
        /// </summary>
        private KeyboardControlState _keyboardControlState;
        private TextCaret? _pendingCaret;
        private ISnapSas _sasHelper;
        private Stash _stash;
        private bool _statefulOperationInProgress;
        private SimpleOneWayBindingContext<MessageWindow, UserSettings> _userSettingsBinding;
        /// <summary>
        /// True while typed characters have not yet been retokenized into a word. SetCaretPosition
        /// ends that edit before moving, and InsertCharacters skips TryAutoAdvance while it stays
        /// true.
        /// </summary>
        private bool _wordIsCurrentlyBeingEdited;
        private SymbolTokenHighlight _currentSymbolTokenHighlight;
        private CultureInfo _grammarCultureInfo;
        private TextTokenHighlight _currentTextHighlight;
        /// <summary>
        /// Backing field for the public KeyboardState. It is separate from _keyboardControlState,
        /// which the insert paths consume.
        /// </summary>
        private KeyboardControlState _keyboardState;
        private bool _isSpeakingMessageWindowContents;
        private bool _isInChatMode;

        private readonly EvaluationContext _evaluationContext = new EvaluationContext();
        /// <summary>
        /// Manual inflectors grouped per language model. ResetInflectionState empties this and
        /// refills it from the sticky inflectors that still validate.
        /// </summary>
        private readonly Dictionary<ILanguageModel, CompositeInflector> _manualInflectorGroups = new Dictionary<ILanguageModel, CompositeInflector>();
        /// <summary>
        /// Per-model cache of predictive inflectors, null results included. A model whose inflector
        /// came out null is found by TryGetValue and not recomputed until ResetInflectionState
        /// clears the cache.
        /// </summary>
        private readonly Dictionary<ILanguageModel, IInflector> _predictiveInflectors = new Dictionary<ILanguageModel, IInflector>();
        /// <summary>
        /// The text model itself; Text, TextContents and every sentence/token index used below
        /// refer to it.
        /// </summary>
        private readonly SentenceTokenSequence _sentences = new SentenceTokenSequence();
        /// <summary>
        /// Inflectors that survive ResetInflectionState for as long as their Validate accepts the
        /// sentence at the caret.
        /// </summary>
        private readonly List<StickyInflector> _stickyInflectors = new List<StickyInflector>();
        private readonly SymbolTokenSequence _symbolTokens = new SymbolTokenSequence();
        /// <summary>
        /// The caret starts at code point index 0.
        /// </summary>
        private TextCaret _caret = TextCaret.Factory(0, false);
        private bool _autocapitalize = true;
        private WordPredictionInfo _wordPredictionInfo = WordPredictionInfo.Empty;
        private SymbolCaret _symbolTokenCaret = SymbolCaret.None;
        #endregion

        /// <summary>
        /// The attribute targets the event's generated backing field, so subscribed handlers are
        /// left out of serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Resolves the logger, symbol service, sense model and keyboard service from CoreIoc. It
        /// subscribes to the keyboard's character and key-down events, so the keyboard service
        /// holds references to this instance through those handlers.
        /// </summary>
        public MessageWindow(PageSet ownerPageSet)
        {
            _logger = CoreIoc.Provider
                             .Resolve<ILogger<MessageWindow>>();

            _observableSymbolTokens = new ObservableSymbolTokenCollection(_symbolTokens);

            _symbolService = CoreIoc.Provider.Resolve<ISymbolService>();
            _senseModel = CoreIoc.Provider.Resolve<SenseModel>();

            _ownerPageSet = ownerPageSet;
            // History depth limits are fixed when the window is built.
            _history = new StatefulCollection(MaxUndoDepth, MaxRedoDepth);

            _keyboardService          =  CoreIoc.Provider.Resolve<IKeyboardService>();
            _keyboardService.CharacterReceivedEvent += OnCharacterReceived;
            _keyboardService.KeyDownEvent           += OnKeyDown;

            // The user-settings binding is only created when the owner page set, its user and that
            // user's settings all exist; otherwise _userSettingsBinding stays null.
            if (_ownerPageSet?.User?.Settings != null)
            {
                _userSettingsBinding = new SimpleOneWayBindingContext<MessageWindow, UserSettings>(this,
                                                                                                  _ownerPageSet.User
                                                                                                               .Settings,
                                                                                                  UserSettingsBindingDescription,
                                                                                                  true);
            }
        }

        #region IMessageWindow Members

        public ConditionEvaluator ConditionEvaluator { get; } = new ConditionEvaluator();

        #endregion

        #region Private Properties

        /// <summary>
        /// Resolved on first use and cached per instance, unlike the two static services below it.
        /// </summary>
        ISnapSas SasHelper => _sasHelper ?? (_sasHelper = CoreIoc.Provider.Resolve<ISnapSas>());

        static ISnapProductManager SnapProductManager
            => _snapProductManager ?? (_snapProductManager = CoreIoc.Provider.Resolve<ISnapProductManager>());

        static ISecondaryDisplayController SecondaryDisplayController
            => _secondaryDisplayController ?? (_secondaryDisplayController =
                                                   CoreIoc.Provider.Resolve<ISecondaryDisplayController>());
        
        /// <summary>
        /// Reads false when never set. The setter acts only on a real change: it resets the word
        /// prediction info, so predictions are rebuilt for the new clear-on-insert state, and then
        /// notifies.
        /// </summary>
        private bool ClearOnInsertAfterSpeaking
        {
            get
            {
                return _clearOnInsertAfterSpeaking.GetValueOrDefault(false);
            }
            set
            {
                if (ClearOnInsertAfterSpeaking != value)
                {
                    _clearOnInsertAfterSpeaking = value;
                    ResetWordPredictionInfo();
                    OnPropertyChanged(nameof(ClearOnInsertAfterSpeaking));
                }
            }
        }

        private bool Autocapitalize
        {
            get
            {
                return _autocapitalize;
            }
            set
            {
                if (_autocapitalize != value)
                {
                    _autocapitalize = value;
                    OnPropertyChanged(nameof(Autocapitalize));
                }
            }
        }

        /// <summary>
        /// Read through the owner page set on every access; nothing is cached here.
        /// </summary>
        private bool AutomaticallySpeakSentences
            => _ownerPageSet.User.Settings.AutomaticallySpeakSentences;

        private bool SpeakOnInsertToMessageWindow
            => _ownerPageSet.User.Settings.SpeakOnInsertToMessageWindow;

        #endregion

        #region Public Properties

        #region SymbolTokens

        public IObservableSymbolTokenCollection SymbolTokens => _observableSymbolTokens;

        #region CurrentSymbolToken

        /// <summary>
        /// EqualityComparer&lt;T&gt;.Default compares by the type's own equality, so assigning an
        /// equal highlight raises no event.
        /// </summary>
        public SymbolTokenHighlight CurrentSymbolTokenHighlight
        {
            get
            {
                return _currentSymbolTokenHighlight;
            }
            private set
            {
                if (!EqualityComparer<SymbolTokenHighlight>.Default.Equals(_currentSymbolTokenHighlight, value))
                {
                    _currentSymbolTokenHighlight = value;
                    OnPropertyChanged(nameof(CurrentSymbolTokenHighlight));
                }
            }
        }

        #endregion

        #endregion

        #region Text

        public IAttributedText TextContents => _sentences;

        public string Text => _sentences.Text;

        #endregion

        #region IsTextSelected

        public bool IsTextSelected => Caret.Selection;

        #endregion

        #region Methods

        /// <summary>
        /// With no selection it returns the whole attributed text. With a selection, it normalizes
        /// the range so a backward selection works, then cuts those characters out. Each attribute
        /// range is intersected with the selection and shifted by minus its start, and ranges left
        /// empty are dropped. Example: selection at 4 of length 5 and an attribute range at 2 of
        /// length 4 intersect to 4 of length 2, which becomes 0 of length 2 in the result.
        /// </summary>
        public IAttributedText GetEffectiveTextContents()
        {
            if (!Caret.Selection)
            {
                return TextContents;
            }

            var range = Caret.Position.Normalize();
            // Skip and Take count in the units GetCharacters yields, which are the same units the
            // caret range uses.
            string text = _sentences.Text.GetCharacters()
                                    .Skip(range.Location)
                                    .Take(range.Length)
                                    .Combine();

            // Collects ranges for every attribute at once, each paired with its attribute in
            // Item1.
            var ranges = _sentences.GetTextRangesForAttributes((TextAttribute.All)).Select(item =>
            {
                return (item.Item1, item.Item2.Intersect(range).Offset(-range.Location));
            }).Where(item => !item.Item2.IsEmpty()).ToList();

            return new AttributedString(text, ranges);
        }

        /// <summary>
        /// Same selection cut as GetEffectiveTextContents, but returned as a plain string without
        /// attribute ranges.
        /// </summary>
        public string GetEffectiveText()
        {
            if (!Caret.Selection)
            {
                return Text;
            }

            var range = Caret.Position.Normalize();
            return _sentences.Text.GetCharacters()
                             .Skip(range.Location)
                             .Take(range.Length)
                             .Combine();
        }

        #endregion

        #region GrammarCultureInfo

        /// <summary>
        /// The static Equals handles null on either side, so clearing the culture to null still
        /// notifies once.
        /// </summary>
        public CultureInfo GrammarCultureInfo
        {
            get
            {
                return _grammarCultureInfo;
            }
            private set
            {
                if (!Equals(_grammarCultureInfo, value))
                {
                    _grammarCultureInfo = value;
                    OnPropertyChanged(nameof(GrammarCultureInfo));
                }
            }
        }

        #endregion

        #region WordPredictionInfo 

        /// <summary>
        /// The setter acts only on a changed value.
        /// </summary>
        public WordPredictionInfo WordPredictionInfo
        {
            get
            {
                return _wordPredictionInfo;
            }
            private set
            {
                if (!EqualityComparer<WordPredictionInfo>.Default.Equals(_wordPredictionInfo, value))
                {
                    _wordPredictionInfo = value;
                    // WordIsCurrentlyBeingEdited and CanUndo are announced too, so bindings on
                    // those refresh whenever prediction info changes.
                    OnPropertyChanged(nameof(WordIsCurrentlyBeingEdited));
                    OnPropertyChanged(nameof(CanUndo));
                    OnPropertyChanged(nameof(WordPredictionInfo));
                }
            }
        }

        #endregion

        #region CurrentTextHighlight

        public TextTokenHighlight CurrentTextHighlight
        {
            get
            {
                return _currentTextHighlight;
            }
            private set
            {
                if (!EqualityComparer<TextTokenHighlight>.Default.Equals(_currentTextHighlight, value))
                {
                    _currentTextHighlight = value;
                    OnPropertyChanged(nameof(CurrentTextHighlight));
                }
            }
        }

        #endregion

        #region KeyboardState

        public KeyboardControlState KeyboardState
        {
            get
            {
                return _keyboardState;
            }
            private set
            {
                if (_keyboardState != value)
                {
                    _keyboardState = value;
                    OnPropertyChanged(nameof(KeyboardState));
                }
            }
        }

        #endregion

        #region Caret

        /// <summary>
        /// Every assignment goes through SetCaret with all three flags true. Some insert paths
        /// below write _caret directly to bypass SetCaret.
        /// </summary>
        public TextCaret Caret
        {
            get
            {
                return _caret;
            }
            private set
            {
                SetCaret(value, true, true, true);
            }
        }

        #endregion

        #region SymbolTokeinCaret

        public SymbolCaret SymbolTokenCaret
        {
            get
            {
                return _symbolTokenCaret;
            }
            private set
            {
                if (!EqualityComparer<SymbolCaret>.Default.Equals(_symbolTokenCaret, value))
                {
                    _symbolTokenCaret = value;
                    OnPropertyChanged(nameof(SymbolTokenCaret));
                }
            }
        }

        #region Methods

        /// <summary>
        /// A zero-length range, so this places a plain caret with no selection.
        /// </summary>
        public void SetCaretPosition(int codePointIndex)
        {
            SetCaretPosition(new BritezaRange<int>(codePointIndex, 0));
        }

        /// <summary>
        /// The range is normalized so a backward range is checked by its low end and length.
        /// Requests outside the text are ignored without error. Example: with 10 code points, a
        /// range at 8 of length 3 ends at 11 and is rejected, while a caret at 10 (end of text) is
        /// accepted.
        /// </summary>
        public void SetCaretPosition(BritezaRange<int> codePointRange)
        {
            var position = codePointRange.Normalize();

            int normalizedIndex = position.Location;
            int normalizedEnd   = position.Location + position.Length;

            if (normalizedIndex < 0 || normalizedEnd > Text.GetCodePointLength())
            {
                return;
            }

            // Before the caret moves, a word still being typed is retokenized, its control state
            // cleared and its editing state committed, in that order.
            if (_wordIsCurrentlyBeingEdited)
            {
                _wordIsCurrentlyBeingEdited = false;
                RetokenizeLastWord();
                ClearControlState(false);
                CommitEditingState();
            }

            // Built from the original range rather than the normalized one, so the selection keeps
            // its direction. Overtype mode carries over.
            Caret = TextCaret.Factory(codePointRange.Location, codePointRange.Length, Caret.Overtype);
        }

        #endregion

        #endregion

        #region IsSpeaking

        /// <summary>
        /// The setter acts only on a change.
        /// </summary>
        public bool IsSpeaking
        {
            get
            {
                return _isSpeaking;
            }
            private set
            {
                if (_isSpeaking != value)
                {
                    _isSpeaking = value;
                    OnPropertyChanged(nameof(IsSpeaking));
                    // When speech stops, the highlight is cleared and
                    // IsSpeakingMessageWindowContents is reset. This stops that flag staying true
                    // after speaking ends.
                    if (!_isSpeaking)
                    {
                        ClearHighlight();
                        IsSpeakingMessageWindowContents = false;
                    }
                }
            }
        }

        #endregion

        #region IsSpeakingMessageWindowContents

        /// <summary>
        /// Set by Speak from ToggleSpeak's result, and forced false when IsSpeaking turns off.
        /// </summary>
        public bool IsSpeakingMessageWindowContents
        {
            get
            {
                return _isSpeakingMessageWindowContents;
            }
            private set
            {
                if (_isSpeakingMessageWindowContents != value)
                {
                    _isSpeakingMessageWindowContents = value;
                    OnPropertyChanged(nameof(IsSpeakingMessageWindowContents));
                }
            }
        }

        #endregion

        #region IsInChatMode

        public bool IsInChatMode
        {
            get
            {
                return _isInChatMode;
            }
            private set
            {
                if (_isInChatMode != value)
                {
                    _isInChatMode = value;
                    OnPropertyChanged(nameof(IsInChatMode));
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Entering chat mode stashes the current contents and leaving it restores them. A pending
        /// clear-on-next-insert is dropped in both directions, so the first insert after a toggle
        /// does not wipe the message.
        /// </summary>
        public void ToggleChatMode()
        {
            _clearOnNextInsert = false;
            if (IsInChatMode)
            {
                RestoreContents();
                IsInChatMode = false;
            }
            else
            {
                StashContents();
                IsInChatMode = true;
            }

            // Let the view know that the undo information has changed
            this.SafeRaisePropertyChanged(nameof(CanUndo));
            this.SafeRaisePropertyChanged(nameof(CanRedo));
        }

        #endregion

        #endregion

        #region WordIsCurrentlyBeingEdit

        /// <summary>
        /// Reads the raw field; it is announced when WordPredictionInfo changes.
        /// </summary>
        public bool            WordIsCurrentlyBeingEdited => _wordIsCurrentlyBeingEdited;
        #endregion

        #region IDisposable

        /// <summary>
        /// Forwards to Dispose(bool) with true.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Whatever ToggleSpeak returns decides whether the whole window is flagged as being
        /// spoken.
        /// </summary>
        public void Speak()
        {
            IsSpeakingMessageWindowContents = ToggleSpeak();
        }

        /// <summary>
        /// A negative index is treated as no current sentence, and nothing is spoken.
        /// </summary>
        public void SpeakCurrentSentence(UtteranceType utteranceType)
        {
            int sentenceIndex = GetCurrentSentenceIndex();
            if (sentenceIndex < 0)
            {
                return;
            }

            SpeakSentenceAtIndex(sentenceIndex, utteranceType);
        }

        public void Clear()
        {
            // DoClear with true.
            DoClear(true);
        }

        public void InsertText(string text, bool speak)
        {
            // Wraps the plain string with no attributes.
            InsertText(new AttributedString(text), speak);
        }

        /// <summary>
        /// Null or empty text returns before anything changes, including the clear-on-insert check.
        /// </summary>
        public void InsertText(IAttributedText attributedText, bool speak)
        {
            if (string.IsNullOrEmpty(attributedText.Text))
            {
                return;
            }

            var languageModel = GetActiveLanguageModel();

            // Determine whether we should clear, and do so
            ClearOnInsertIfNecessary();

            // Detect whitespace between last word in the sentence before caret and the supplied text
            Tuple<IWhitespace, IWordToken> whitespaceAtCaret = null;
            // The tuple holds the whitespace, its sentence index and its token index. The token is
            // looked up now, before the operation, while those indices still match the text.
            if (TryGetWhitespaceForCharacterIndex(Caret.EffectiveIndex, out var whitespaceTuple))
            {
                whitespaceAtCaret = new Tuple<IWhitespace, IWordToken>(whitespaceTuple.Item1,
                                                                       _sentences[whitespaceTuple.Item2][
                                                                           whitespaceTuple.Item3]);
            }

            IWhitespace orphanedWhitespace = null;

            // Whether an insertion is possible follows the selection flag, and reevaluation is
            // requested after the change.
            PerformOperationAtTextCaret(insertionPossible: Caret.Selection, reevaluate: true, operation: () =>
            {
                // AtOrDefault reads the character at the caret index, which is the one just after
                // the caret, or a default past the end.
                var lastCharacter = _sentences.Text.GetCharacters()
                                              .AtOrDefault(Caret.EffectiveIndex);

                // When that character is not whitespace and no tracked whitespace sits at the
                // caret, a space is inserted at the caret and the caret moves one past it. The
                // space object is kept in orphanedWhitespace for the call after the operation.
                if (!string.IsNullOrWhiteSpace(lastCharacter) && whitespaceAtCaret == null)
                {
                    var whitespace = new Whitespace(" ");
                    orphanedWhitespace = whitespace;
                    AddWhitespace(_sentences, whitespace, Caret.Position.Location);
                    Caret = TextCaret.Factory(Caret.Position.Location + 1, 0, Caret.Overtype);
                }

                var characterIndex = Caret.Position.Location;
                // The transform is applied only if its attribute already covers index 0 of the new
                // text. It is then spread over the whole text and the modifiers are removed, so it
                // lasts one insert.
                if (attributedText.GetAttributes(_keyboardControlState.TransformAttribute)
                                  .Any(r => r.Contains(0)))
                {
                    attributedText = attributedText.AddingAttributes(_keyboardControlState.TransformAttribute);
                    _keyboardControlState = _keyboardControlState.WithoutModifiers();
                }

                // EffectiveAutocapitalize marks the text with the Autocapitalize attribute rather
                // than changing its characters here.
                if (EffectiveAutocapitalize)
                {
                    attributedText = attributedText.AddingAttributes(TextAttribute.Autocapitalize);
                }

                // With tracked whitespace at the caret, the token length is measured before the
                // insert. That whitespace's provider becomes the second-to-last inserted word
                // token, or null for a single token. The caret lands at the insertion start plus
                // that length plus one. Example: token length 3 and insertion at 10 put the caret
                // at 14.
                if (whitespaceAtCaret != null)
                {
                    var tokenIndex = GetSentenceTokenCharacterIndex(characterIndex);
                    var newLocation = tokenIndex.TokenLength + 1;

                    var insertion = _sentences.CommitInsert(attributedText, characterIndex);
                    whitespaceAtCaret.Item1.WhitespaceProviderToken = insertion.WordTokens.SkipLast(1).LastOrDefault();
                    characterIndex  = insertion.CharacterRange.Location + newLocation;
                }
                else
                {
                    // The text is whitespace-normalized first. If it begins like a sentence for
                    // the model of the sentence holding the last inserted token, the caret goes
                    // just past the matched part. That sentence's provider index resets to 0, and
                    // every whitespace provider in the inserted sentences is cleared.
                    attributedText = attributedText.NormalizingWhitespace();
                    var insertion  = _sentences.CommitInsert(attributedText, characterIndex);
                    var tokenIndex = insertion.TokenPositions.Last();
                    var tokenStack = _sentences[tokenIndex.SentenceIndex];
                    var match      = SentenceBeginningMatcher.Match(attributedText.Text, tokenStack.LanguageModel);

                    if (match.Success)
                    {
                        tokenIndex      = insertion.TokenPositions.First();
                        characterIndex  = insertion.CharacterRange.Location;
                        characterIndex += match.Length;

                        var sentenceProvider                     = insertion.SentenceTokens.First();
                        if (sentenceProvider != null) sentenceProvider.SentenceProviderTokenIndex = 0;

                        foreach (var sentence in insertion.SentenceTokens)
                        {
                            sentence?.WordTokens.GetWhitespaces().ForEach(ws => ws.WhitespaceProviderToken = null);
                        }
                    }
                    else
                    {
                        // Each pass overwrites the same whitespace, the last one of the
                        // second-to-last sentence, so after the loop its provider is the last
                        // inserted token. The caret then goes to the end of the inserted range.
                        foreach (var token in insertion.WordTokens)
                        {
                            var previousSentence = _sentences.SkipLast(1).LastOrDefault();
                            previousSentence?.GetWhitespaces().LastOrDefault()?.WhitespaceProviderToken = token;
                        }

                        characterIndex = insertion.CharacterRange.NormalizedEnd;
                    }
                }

                // Written directly to _caret inside the operation, which bypasses the Caret
                // setter.
                _caret = TextCaret.Factory(characterIndex, 0, Caret.Overtype);
            });

            // The space added before the insert is passed on through AddWhitespace by its string
            // value after the operation completes.
            if (orphanedWhitespace != null)
            {
                AddWhitespace(orphanedWhitespace.Value);
            }

            TryAutoAdvance();
        }

        /// <summary>
        /// The inserted text is the button's Message, or else its CurrentLabel. A null or
        /// whitespace-only value counts as missing, and with neither present nothing happens.
        /// </summary>
        public void InsertButton(Button button, bool speak, bool replaceLastWord = false)
        {
            var text = string.IsNullOrWhiteSpace(button.Message)
                    ? string.IsNullOrWhiteSpace(button.CurrentLabel)
                              ? null
                              : button.CurrentLabel
                    : button.Message;

            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            // Determine whether we should clear, and do so
            ClearOnInsertIfNecessary();

            // Image and language model are read before the operation, since the closure needs
            // both.
            var image                            = button.CurrentImage;
            var languageModel                    = button.LanguageModel;
            // Both are filled inside the operation and used after it to speak what was inserted.
            var         nLastTokensToSpeak       = 0;
            var rangeToSpeak = new BritezaRange<int>(0, 0);

            // A predictor's word replaces the word being typed, by the rule of Insert(..., Button
            // button, ...): the caret ends the text or trails its word there. Punctuation typed last
            // is no word being typed (no autospace follows it on this path), so it stays.
            var (caretPosition, _) = GetTokenPositionsForTextCaret();
            // caretTrails is true when no token position exists at the caret, when the caret is at
            // or past the end of the text, or when its split index equals its token's length. The
            // pattern match binds position for the last test, which is only reached when a
            // position exists.
            var caretTrails = caretPosition is not TokenPosition position || Caret.GetOrderedIndices().Location >= _sentences.Text.GetCodePointLength() ||
                              position.SplitIndex == _sentences[position.SentenceIndex][position.TokenIndex].Text.GetCodePointLength();
            // The |= keeps a caller's true. The predictor case also needs a non-empty message, a
            // caret in the last word, and a last word that is not made up entirely of interword
            // punctuation.
            replaceLastWord |= button.ContentType == ButtonContentType.Predictor && caretTrails && _sentences.Count > 0 && CaretIsInLastWord() &&
                               !_sentences.Last().Last().Text.GetCharacters().All(_sentences.Last().LanguageModel.IsInterwordPunctuation);
            // A predictor's or grammar button's word put in with the caret inside a word replaces
            // that word, its part after the caret dropped (the Middle split there); a selection is
            // replaced as before.
            var wordAtCaret = !Caret.Selection && !caretTrails && caretPosition.Value.SplitIndex > 0 &&
                              (button.ContentType == ButtonContentType.Predictor || button.ContentType == ButtonContentType.Grammar)
                                  ? caretPosition
                                  : null;

            // Detect whitespace between last word in the sentence before caret and the supplied text
            Tuple<IWhitespace, IWordToken> whitespaceAtCaret = null;
            // Looked up before the operation, as in InsertText, so the indices match the
            // unmodified text.
            if (TryGetWhitespaceForCharacterIndex(Caret.EffectiveIndex, out var whitespaceTuple))
            {
                whitespaceAtCaret = new Tuple<IWhitespace, IWordToken>(whitespaceTuple.Item1,
                                                                       _sentences[whitespaceTuple.Item2][
                                                                           whitespaceTuple.Item3]);
            }

            // placesCaret is passed because the closure sets _caret itself at the end.
            PerformOperationAtTextCaret(insertionPossible: Caret.Selection, reevaluate: true, placesCaret: true, operation: () =>
            {
                // The replaced word goes within the operation, so undo brings it back; the word
                // goes in at the end of the message.
                if (replaceLastWord)
                {
                    // Deletes the last word and moves the caret to the end of the text, so the new
                    // word is appended there.
                    DoDeleteLastWord();
                    _caret = TextCaret.Factory(_sentences.Text.GetCodePointLength(), 0, Caret.Overtype);
                }
                else if (wordAtCaret is TokenPosition word)
                {
                    // The new word goes in before the word it replaces, with that word's own whitespace (a line break
                    // before it, a space typed after it), and the replaced word goes after the insertion, so the
                    // whitespace and punctuation around it stay as they were.
                    var token = _sentences[word.SentenceIndex][word.TokenIndex];
                    // The replaced token's leading and trailing whitespace are wrapped around the
                    // new text. The caret is moved back to the start of that leading whitespace.
                    // Example: caret at 12, split index 3 and one leading space give 12 − 3 − 1 =
                    // 8.
                    var leading = token.GetWhitespace(WhitespaceEdge.Leading).Select(w => w.Value).Combine(string.Empty);
                    text = leading + text + token.GetWhitespace(WhitespaceEdge.Trailing).Select(w => w.Value).Combine(string.Empty);
                    _caret = TextCaret.Factory(Caret.Position.Location - word.SplitIndex - leading.GetCodePointLength(), 0, Caret.Overtype);
                }

                var lastCharacter = _sentences.Text.GetCharacters()
                                              .AtOrDefault(Caret.EffectiveIndex);

                // && binds tighter than ||, so a whitespace is added whenever the button has an
                // image, or else when the character at the caret is non-whitespace and no tracked
                // whitespace is there.
                if (image != null || !string.IsNullOrWhiteSpace(lastCharacter) && whitespaceAtCaret == null)
                {
                    var whitespace = new Whitespace();
                    AddWhitespace(_sentences, whitespace, Caret.Position.Location);
                    Caret = TextCaret.Factory(Caret.Position.Location + 1, 0, Caret.Overtype);
                }

                // The text gets the language model's attributes plus the attributes of every
                // grammar form.
                var buttonAttributes = LanguageUtils.GetAttributesForLanugageModel(languageModel);
                var attributedText = new AttributedString(text, buttonAttributes)
                                    .AddingAttributes(LanguageUtils.GrammarForms.SelectMany(TextAttribute.ForGrammarForm));

                var insertion = _sentences.CommitInsert(attributedText, Caret.Position.Location);
                // After the insert, the word being replaced sits right after the last inserted
                // token, so it is deleted at token index + 1 in the same sentence.
                if (wordAtCaret != null)
                {
                    var lastInserted = insertion.TokenPositions.Last();
                    _sentences.CommitDelete((lastInserted.SentenceIndex, lastInserted.TokenIndex + 1));
                }
                // The button's recording is attached to the inserted word tokens only when the
                // button says it is usable.
                if (button.IsMessageRecordingUsable)
                {
                    AttachMessageRecording(insertion.WordTokens, button.MessageRecording);
                }

                // An existing provider on the tracked whitespace is kept. Only a missing one is
                // set, to the second-to-last inserted word.
                if (whitespaceAtCaret != null)
                {
                    var provider = whitespaceAtCaret.Item1.WhitespaceProviderToken;
                    if (provider == null)
                    {
                        whitespaceAtCaret.Item1.WhitespaceProviderToken =
                            insertion.WordTokens.SkipLast(1).LastOrDefault();
                    }
                }
                else
                {
                    // If the insertion did not start a sentence, a whitespace is added at the
                    // caret. Its provider is the word token just before the first inserted one,
                    // counted across all sentences.
                    if (insertion.TokenPositions.First().TokenIndex > 0)
                    {
                        var whitespace = new Whitespace();
                        AddWhitespace(_sentences, whitespace, Caret.Position.Location);
                        var tokens        = _sentences.SelectMany(ss => ss.WordTokens);
                        var previousToken = tokens.ElementBefore(insertion.WordTokens.First());
                        if (previousToken != null) whitespace.WhitespaceProviderToken = previousToken;
                    }
                }
                int characterIndex;
                var tokenIndex = GetSentenceTokenCharacterIndex(Caret.EffectiveIndex);
                // The caret goes to the end of the insertion unless both lengths at the caret are
                // 0 while whitespace was tracked. In that case it goes to TokenLength + 1, which
                // is 1.
                if (tokenIndex.TokenLength > 0 || tokenIndex.SentenceLength > 0 || whitespaceAtCaret == null)
                {
                    characterIndex = insertion.CharacterRange.NormalizedEnd;
                }
                else
                {
                    characterIndex = tokenIndex.TokenLength + 1;
                }

                nLastTokensToSpeak = insertion.TokenPositions.Count();

                // What is spoken runs from where the first inserted word now starts to the caret
                // after them (a recording they carry is played); a selection they replace is
                // removed after the caret, so the range still holds.
                var wordsAfter = _sentences.SelectMany(s => s).SkipWhile(w => w != insertion.WordTokens.Last()).Count() - 1;
                var spokenFrom = GetRangeInTextContentsForLastWordTokens(wordsAfter + nLastTokensToSpeak).Location;
                rangeToSpeak = new BritezaRange<int>(spokenFrom, characterIndex - spokenFrom);

                _caret = TextCaret.Factory(characterIndex, 0, Caret.Overtype);
            });

            // Speech starts after the operation, over the range computed inside it.
            if (speak)
            {
                SpeakTextAtRange(rangeToSpeak, false);
            }

            TryAutoAdvance();
        }

        /// <summary>
        /// An empty message returns at once. Otherwise clear-on-next-insert is cancelled, so the
        /// delete does not also wipe the message.
        /// </summary>
        public void DeleteWord()
        {
            if (_sentences.Count == 0)
            {
                return;
            }

            _clearOnNextInsert = false;

            var (anchorPosition, _) = GetTokenPositionsForTextCaret();
            TokenPosition position  = anchorPosition.Value;

            int tokenLength = _sentences[position.SentenceIndex][position.TokenIndex].Text.GetCodePointLength();
            // A caret strictly inside a word is moved to that word's end before deleting. Example:
            // token length 6 and split index 2 move the caret forward by 4.
            if (position.SplitIndex > 0 && position.SplitIndex < tokenLength)
            {
                int difference = tokenLength - position.SplitIndex;
                _caret = TextCaret.Factory(Caret.Position.Location + difference, 0, Caret.Overtype);
            }

            PerformOperationAtTextCaret(insertionPossible: false, reevaluate: true, operation: () =>
            {
                // The delete works on the token positions selected at that moment, after the caret
                // move above.
                var wordsToDelete = GetSelectedTokenPositions();
                _sentences.CommitDelete(wordsToDelete);
            });

            TryAutoAdvance();
        }

        public void DeleteSelection()
        {
            // With no selection this does nothing. With one, the selection is removed through the
            // backspace path.
            if (Caret.Selection)
            {
                InsertBackspace();
            }
        }

        public void InsertCharacters(IEnumerable<string>  characters, ILanguageModel languageModel, bool speakWords,
                                     bool                 speakCharacters,
                                     IBritezaSound recording = null)
        {
            // A null language model returns before anything changes. Characters that combine to
            // null, empty or whitespace-only text also change nothing.
            if (languageModel == null)
            {
                return;
            }

            // The code-point count is taken before the whitespace check.
            var characterString      = characters.Combine();
            var numCharactersToSpeak = characterString.GetCodePointLength();

            if (string.IsNullOrWhiteSpace(characterString))
            {
                return;
            }

            // Determine whether we should clear, and do so
            ClearOnInsertIfNecessary();

            // Capture the editing state for the word before insertion
            CaptureEditingState();

            // Detect whitespace between last word in the sentence before caret and the supplied text
            Tuple<IWhitespace, IWordToken> whitespaceAtCaret = null;
            // Found before the operation so its indices match the unmodified text.
            if (TryGetWhitespaceForCharacterIndex(Caret.EffectiveIndex, out var whitespaceTuple))
            {
                whitespaceAtCaret = new Tuple<IWhitespace, IWordToken>(whitespaceTuple.Item1,
                                                                       _sentences[whitespaceTuple.Item2][
                                                                           whitespaceTuple.Item3]);
            }

            PerformOperationAtTextCaret(insertionPossible: true, reevaluate: false, operation: () =>
            {
                IAttributedText attributedText = new AttributedString(characterString);
                // When the current symbol highlight is a word, the NonLinguistic attribute is
                // removed from the typed characters.
                if (CurrentSymbolTokenHighlight.IsWord)
                {
                    attributedText = attributedText.RemovingAttributes(TextAttribute.NonLinguistic);
                }

                var characterIndex = Caret.Position.Location;
                // The same one-shot transform rule as InsertText: applied only when it covers
                // index 0, then the modifiers are dropped.
                if (attributedText.GetAttributes(_keyboardControlState.TransformAttribute).Any(r => r.Contains(0)))
                {
                    attributedText        = attributedText.AddingAttributes(_keyboardControlState.TransformAttribute);
                    _keyboardControlState = _keyboardControlState.WithoutModifiers();
                }

                if (EffectiveAutocapitalize)
                {
                    attributedText = attributedText.AddingAttributes(TextAttribute.Autocapitalize);
                }

                // Same caret and provider arithmetic as the tracked-whitespace case in InsertText.
                if (whitespaceAtCaret != null)
                {
                    var tokenIndex = GetSentenceTokenCharacterIndex(characterIndex);
                    var newLocation = tokenIndex.TokenLength + 1;

                    var insertion = _sentences.CommitInsert(attributedText, characterIndex);
                    whitespaceAtCaret.Item1.WhitespaceProviderToken = insertion.WordTokens.SkipLast(1).LastOrDefault();
                    characterIndex = insertion.CharacterRange.Location + newLocation;
                }
                else
                {
                    // Same sentence-beginning handling as in InsertText: a match places the caret
                    // after it and clears the whitespace providers of the inserted sentences.
                    attributedText = attributedText.NormalizingWhitespace();
                    var insertion = _sentences.CommitInsert(attributedText, characterIndex);
                    var tokenIndex = insertion.TokenPositions.Last();
                    var tokenStack = _sentences[tokenIndex.SentenceIndex];
                    var match = SentenceBeginningMatcher.Match(attributedText.Text, tokenStack.LanguageModel);

                    if (match.Success)
                    {
                        tokenIndex = insertion.TokenPositions.First();
                        characterIndex = insertion.CharacterRange.Location;
                        characterIndex += match.Length;

                        var sentenceProvider = insertion.SentenceTokens.First();
                        if (sentenceProvider != null) sentenceProvider.SentenceProviderTokenIndex = 0;

                        foreach (var sentence in insertion.SentenceTokens)
                        {
                            sentence?.WordTokens.GetWhitespaces().ForEach(ws => ws.WhitespaceProviderToken = null);
                        }
                    }
                    else
                    {
                        foreach (var token in insertion.WordTokens)
                        {
                            var previousSentence = _sentences.SkipLast(1).LastOrDefault();
                            previousSentence?.GetWhitespaces().LastOrDefault()?.WhitespaceProviderToken = token;
                        }

                        characterIndex = insertion.CharacterRange.NormalizedEnd;
                    }
                }

                _caret = TextCaret.Factory(characterIndex, 0, Caret.Overtype);
            });

            // Runs after the operation, whether or not the closure changed anything.
            CommitEditingState();

            // TryAutoAdvance waits until no word is being edited.
            if (!_wordIsCurrentlyBeingEdited)
            {
                TryAutoAdvance();
            }
        }
        #endregion

        #region IInflectMessageWindow Members

        /// <summary>
        /// An empty message returns at once. Otherwise the pending clear-on-next-insert is
        /// cancelled before anything else.
        /// </summary>
        public void InflectLastWordToken(IInflector inflector, bool speakInflection)
        {
            if (_sentences.Count == 0)
            {
                return;
            }

            _clearOnNextInsert = false;

            var (anchorPosition, _) = GetTokenPositionsForTextCaret();
            var position = anchorPosition.Value;
            // As the button's label has it (GetInflectedFormOfLastUnboundWord), a caret at a word's
            // start inflects the word before it.
            if (position.SplitIndex == 0 && position.TokenIndex > 0)
            {
                var previousToken = _sentences[position.SentenceIndex][position.TokenIndex - 1];
                position = TokenPosition.Factory(position.SentenceIndex, position.TokenIndex - 1, previousToken.Text.GetCodePointLength());
            }

            // A caret strictly inside the word is moved to that word's end first, as in
            // DeleteWord.
            int tokenLength = _sentences[position.SentenceIndex][position.TokenIndex].Text.GetCodePointLength();
            if (position.SplitIndex > 0 && position.SplitIndex < tokenLength)
            {
                int difference = tokenLength - position.SplitIndex;
                _caret = TextCaret.Factory(Caret.Position.Location + difference, 0, Caret.Overtype);
            }

            PerformOperationAtTextCaret(insertionPossible: false, reevaluate: true, operation: () =>
            {
                IWordToken word = _sentences[position.SentenceIndex][position.TokenIndex];
                // If TryInflect does not return a word token, the operation makes no change to the
                // text.
                if (inflector.TryInflect(word) is IWordToken inflected)
                {
                    // The sentence's model is read first: deleting its only word removes the sentence
                    var languageModel = _sentences[position.SentenceIndex].LanguageModel;
                    // The inflected word goes in where the word stood, before the whitespace before it too, since the
                    // delete may take that (a separator before punctuation).
                    var wordLocation = GetRangeForTokenPosition(position).Location;
                    // Steps the insertion point back over whitespace characters directly before
                    // the word. Example: a word at 7 with one space before it is reinserted at 6.
                    wordLocation -= _sentences.Text.GetCharacters().Take(wordLocation).Reverse().TakeWhile(string.IsNullOrWhiteSpace).Count();

                    // Remove the old token from model before adding a new token
                    _sentences.CommitDelete(position);

                    // Add the new, inflected token
                    AddInflectedToken(inflected, languageModel,
                                      position.SentenceIndex, position.SentenceIndex + 1, wordLocation);
                }
            });
        }

        /// <summary>
        /// Returns null when there is no sentence, when the sentence is empty, when the inflector's
        /// model differs from a non-neutral sentence model, or when nothing inflects.
        /// </summary>
        public string GetInflectedFormOfLastUnboundWord(IInflector inflector, out bool inflected)
        {
            inflected = false;

            // Bail if nothing
            var (anchorPosition, _) = GetTokenPositionsForTextCaret();
            // Without a token at the caret, the last sentence is used.
            var       sentenceIndex = anchorPosition?.SentenceIndex ?? _sentences.Count - 1;
            var sentence            = _sentences.ElementAtOrDefault(sentenceIndex);
            if (sentence == null)
            {
                return null;
            }

            if (sentence.Count == 0)
            {
                return null;
            }

            // Bail if the indicated inflector doesn't apply to what's going on
            var         languageModel = sentence.LanguageModel;
            if (!ReferenceEquals(inflector.LanguageModel, languageModel) && !(languageModel is NeutralLanguageModel))
            {
                return null;
            }

            // A caret inside a word picks that word, and a caret at a word's start picks the word
            // before it. At token 0 that gives −1, so ElementAtOrDefault returns null and so does
            // this method.
            var position = anchorPosition?.TokenIndex ?? sentence.Count - 1;
            if (anchorPosition != null)
            {
                position = anchorPosition.Value.SplitIndex > 0 ? anchorPosition.Value.TokenIndex : anchorPosition.Value.TokenIndex - 1;
            }

            // Attempt inflection
            var word = sentence.ElementAtOrDefault(position);
            // The second argument to TryInflect is true here, unlike the call in
            // InflectLastWordToken.
            if (word == null || !(inflector.TryInflect(word, true) is IWordToken inflectedWord))
            {
                return null;
            }

            // Do a comparison to determine if inflected state can be determined
            inflected = languageModel.CultureInfo.CompareInfo.Compare(word.Text, inflectedWord.Text,
                                                                      CompareOptions.IgnoreCase) != 0;

            return inflectedWord.Text;
        }
        #endregion

        #region IInflectorMessageWindow Members

        /// <inheritdoc />
        public event EventHandler<EventArgs> InflectionStateChanged;

        /// <inheritdoc />
        public IDisposable SubscribeInflectionStateChanged(EventHandler<EventArgs>eventHandler)
        {
            // The subscription is made through WeakEventSubscription on InflectionStateChanged,
            // and the returned object stands for it.
            return new WeakEventSubscription<MessageWindow, EventArgs>(this, nameof(InflectionStateChanged),
                                                                        eventHandler);
        }

        /// <summary>
        /// Listeners receive null event args.
        /// </summary>
        public void AddManualInflector(IInflector inflector)
        {
            DoAddManualInflector(inflector);
            InflectionStateChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Returns null when no manual inflector is registered for the model.
        /// </summary>
        public IInflector GetManualInflector(ILanguageModel languageModel)
        {
            _manualInflectorGroups.TryGetValue(languageModel, out var inflector);
            return inflector;
        }
        /// <summary>
        /// Returns null while a clear-on-insert is pending. Otherwise the cached entry is used, or
        /// one is built and cached, null included.
        /// </summary>
        public IInflector GetPredictiveInflector(ILanguageModel forLanguageModel)
        {
            // The automorph setting is looked up by model name in the owner page set's language
            // settings.
            int GetAutomorphingModel()
            {
                return _ownerPageSet.LanguageSettingsCollection.GetAutomorphModel(forLanguageModel.Name);
            }

            if (_clearOnNextInsert && ClearOnInsertAfterSpeaking)
            {
                return null;
            }

            IInflector inflector = null;
            if (!_predictiveInflectors.TryGetValue(forLanguageModel, out inflector))
            {
                var (anchorPosition, _) = GetTokenPositionsForTextCaret();
                SentenceToken sentence;
                IEnumerable<IWordToken> tokens;
                if (anchorPosition is TokenPosition position)
                {
                    sentence          = _sentences[position.SentenceIndex];
                    // The word at the caret counts as context only once the caret is at or past
                    // its end. For "walk" a split index of 4 includes it, while 2 leaves it out.
                    int lastTokenIndex = position.SplitIndex >=
                                         sentence[position.TokenIndex].Text.GetCodePointLength()
                                                 ? position.TokenIndex + 1
                                                 : position.TokenIndex;
                    tokens = sentence.Take(lastTokenIndex);
                }
                else
                {
                    sentence = _sentences.LastOrDefault();
                    tokens   = sentence;
                }

                // There is no inflector without a sentence, when the tokens already form a
                // complete sentence, or for the neutral model.
                if (sentence == null || sentence.LanguageModel.IsCompleteSentence(tokens) ||
                    forLanguageModel is NeutralLanguageModel)
                {
                    inflector = null;
                }
                else if (forLanguageModel == sentence.LanguageModel)
                {
                    inflector = sentence.LanguageModel.GetPredictiveInflector(tokens, GetAutomorphingModel());
                }
                else if (sentence.LanguageModel is NeutralLanguageModel)
                {
                    // A neutral sentence is rejoined to text and retokenized with the requested
                    // model. A mismatch with any other non-neutral model leaves the inflector
                    // null.
                    inflector = forLanguageModel.GetPredictiveInflector(forLanguageModel.WordTokenize(sentence.LanguageModel.Join(tokens)),
                                                                        GetAutomorphingModel());
                }

                _predictiveInflectors[forLanguageModel] = inflector;
            }

            return inflector;
        }

        /// <summary>
        /// Both caches are emptied, and InflectionStateChanged is raised at the end on every path.
        /// </summary>
        public void ResetInflectionState()
        {
            _manualInflectorGroups.Clear();
            _predictiveInflectors.Clear();

            if (_stickyInflectors.Count > 0)
            {
                // We need to determine the word to validate our sticky inflector against
                var (anchorPosition, _) = GetTokenPositionsForTextCaret();
                SentenceToken sentence;
                IEnumerable<IWordToken> tokens;
                if (anchorPosition is TokenPosition position)
                {
                    sentence          = _sentences[position.SentenceIndex];
                    // The same rule for choosing context tokens as GetPredictiveInflector.
                    int lastTokenIndex = position.SplitIndex >=
                                         sentence[position.TokenIndex].Text.GetCodePointLength()
                                                 ? position.TokenIndex + 1
                                                 : position.TokenIndex;
                    tokens = sentence.Take(lastTokenIndex);
                }
                else
                {
                    sentence = _sentences.LastOrDefault();
                    tokens   = sentence;
                }

                // Sentence is complete or about to be cleared, forget the sticky inflectors
                if (sentence == null || sentence.LanguageModel.IsCompleteSentence(tokens) ||
                    (_clearOnNextInsert && ClearOnInsertAfterSpeaking))
                {
                    // Each sticky inflector is invalidated before the list is cleared.
                    foreach (var inflector in _stickyInflectors)
                    {
                        inflector.Invalidate();
                    }

                    _stickyInflectors.Clear();
                }

                // Otherwise validate the list, removing any stickies that no longer apply
                else
                {
                    // The index only advances when an entry is kept, since RemoveAt shifts the
                    // next entry into place. Kept entries are re-added as manual inflectors.
                    for (int i = 0; i < _stickyInflectors.Count;)
                    {
                        if (!_stickyInflectors[i].Validate(sentence))
                        {
                            _stickyInflectors.RemoveAt(i);
                        }
                        else
                        {
                            DoAddManualInflector(_stickyInflectors[i].Inflector);
                            i++;
                        }
                    }
                }
            }

            InflectionStateChanged?.Invoke(this, null);
        }
        #endregion
    }
}
