using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.LanguageModel;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Services;
using Snap.Core.Tts;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;
using Briteza.SenseModel;

namespace Snap.Core.DataModel.Impl
{
    /// <summary>
    /// Maintains the UI state of the evolving text message, including determining the symbols
    /// to display to the user.
    /// <para>
    /// To the extent that any editing is required, this class should be capable of delegating
    /// it to individual sentence token classes, although some features like next-word predictiong
    /// extend beyond individual sentences, and so require extra context passed in.
    /// </para>
    /// </summary>
    public sealed partial class MessageWindow : IMessageWindow, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Adds an inflector that stays active. It takes the current sentence as context only when
        /// that sentence is incomplete and uses the same language model as the inflector. Any
        /// installed sticky whose PosClassNames overlap the new one is removed.
        /// </summary>
        public void AddStickyManualInflector([NotNull] IInflector inflector,
                                             [NotNull] Func<IReadOnlyList<IWordToken>, int, bool> validationFunc,
                                             [NotNull] Action<bool> onValidityChanged)
        {
            IEnumerable<IWordToken> precedingTokens;

            // find the sentence in which we're currently editing
            var position = GetTokenPositionsForTextCaret().Item1;
            // With no caret position this falls back to the last sentence; with no sentences the
            // index is -1 and the result is null.
            var sentence = _sentences.ElementAtOrDefault(position?.SentenceIndex ?? _sentences.Count - 1);

            // make sure the precedingWords reflect the current sentence that we're editing, in terms
            // of language model; the assumption is that we should be contributing to the current
            // active sentence while still making sure the language models don't get confused
            if (sentence != null
                && !(sentence.LanguageModel as ILanguageModel).IsCompleteSentence(sentence)
                && sentence.LanguageModel as ILanguageModel == inflector.LanguageModel as ILanguageModel)
            {
                precedingTokens = sentence;
            }
            else
            {
                precedingTokens = Enumerable.Empty<IWordToken>();
            }

            var newSticky = new StickyInflector(inflector, precedingTokens, validationFunc, onValidityChanged);
            var inflectorGroup = GetOrCreateGetManualInflectorGroup(inflector.LanguageModel);


            // deal with conflicts; since the keyboard view model has an order to how it displays
            // the inflectors, with each inflector's position in that list being consistent once it's
            // enabled, our rule is to make sure:
            // 1) any conflicting inflectors that were already installed are removed from final results
            // 2) re-create any removed inflectors in the active state, so they stay in the same position
            //    as what they were previously
            for (var i = 0; i < _stickyInflectors.Count;)
            {
                // The index only advances when nothing was removed, because RemoveAt shifts the
                // next entry into slot i.
                if (_stickyInflectors[i].Inflector.PosClassNames.Overlaps(newSticky.Inflector.PosClassNames))
                {
                    // The conflicting entry leaves the group and the list together, so the two
                    // stay in step.
                    inflectorGroup.Remove(_stickyInflectors[i].Inflector);
                    _stickyInflectors[i].Invalidate();
                    _stickyInflectors.RemoveAt(i);
                    continue;
                }

                i++;
            }

            _stickyInflectors.Add(newSticky);
            inflectorGroup.Add(newSticky.Inflector, true);

            // Raised once, after every removal and the addition are done.
            InflectionStateChanged?.Invoke(this, null);
        }

        public IEnumerable<KeyValuePair<TKey, IBritezaImage>> GetSymbolsForPotentialNextWords<TKey>([NotNull] IEnumerable<KeyValuePair<TKey, string>> potentialNextWords,
                                                                                                  [NotNull] ILanguageModel languageModel)
        {
            // Get the most immediate list of tokens for the caret since that's what typically matters for next
            // symbol prediction; however, if the caret is in an active editing mode, we don't want to include
            // the word being edited in our results
            var precedingWords = EmptyWordTokens;

            var (tokenPositions1, _) = GetTokenPositionsForTextCaret();
            SentenceToken sentence;
            IReadOnlyList<IWordToken> tokens;
            if (tokenPositions1 is TokenPosition position)
            {
                sentence = _sentences[position.SentenceIndex];
                // A split at or past the token's code point length means the caret sits at the end
                // of that token. For the token "cat", SplitIndex 3 keeps tokens up to and
                // including it, while SplitIndex 1 keeps only the tokens before it.
                var tokenIdx = position.SplitIndex >= sentence[position.TokenIndex].Text.GetCodePointLength()
                    ? position.TokenIndex + 1 // Trailing split: take the word we're in
                    : position.TokenIndex; // leading split: take the word prior to the one we're in
                tokens = sentence.Take(tokenIdx).ToList();
            }
            else
            {
                sentence = _sentences.LastOrDefault();
                tokens = sentence;
            }

            if (sentence != null)
            {
                var middleware = sentence.LanguageModel as ILanguageModel;

                // Context is used only when the sentence's model is the same instance as the
                // requested one and the tokens do not already form a complete sentence. Otherwise
                // predictions start with no preceding words.
                if (middleware == languageModel && !middleware.IsCompleteSentence(tokens))
                {
                    // While a word is being edited in the last sentence, its final token is the
                    // partial word and is left out of the context. With a single token nothing is
                    // left, so precedingWords stays empty.
                    if (!_wordIsCurrentlyBeingEdited || sentence != _sentences.Last())
                    {
                        precedingWords = tokens;
                    }
                    else if (_wordIsCurrentlyBeingEdited && tokens.Count > 1)
                    {
                        precedingWords = tokens.ExceptLast().ToList();
                    }
                }
            }

            // Safe search is treated as off when there is no owner page set or user.
            var userSafeSearch = _ownerPageSet?.User?.Settings.SafeSearch ?? false;
            var userSymbolTags = Enumerable.Empty<Tag>();
            var orderedLibraries = _symbolService.LibrariesInstalled(_ownerPageSet?.User?.Settings?.PreferredLibraryOrder);

            // Colour replacement comes from the current page when one exists, else from the page
            // set.
            var colorProvider = (IColorReplacementInfoProvider)_ownerPageSet?.Navigator?.CurrentPage ?? _ownerPageSet;
            IBritezaImage SymbolImageFromSymbolIdProvider(int symbolId) =>
                _ownerPageSet.TryColorizeImage(_symbolService.GetSymbolImage(symbolId), colorProvider);

            IBritezaImage TryGetSingleImageForWord(int symbolId, string excludeTagsRegex)
            {
                // Returns null for symbols excluded by safe search or the tag pattern, so no image
                // is produced for them.
                if (!_symbolService.SymbolExists(symbolId, userSafeSearch, excludeTagsRegex))
                {
                    return null;
                }
                return SymbolImageFromSymbolIdProvider(symbolId);
            }

            IEnumerable<int> SearchWordIds(string s) =>
                _symbolService.SearchIds(s, languageModel.CultureInfo, orderedLibraries, userSymbolTags, userSafeSearch);

            IEnumerable<int> TryGetIdsForSenseId(int senseId)
            {
                var senseSymbolIds = _senseModel.GetRelatedSymbolIdsForSenseId(senseId);
                return _symbolService.OrderSymbolsByLib(senseSymbolIds, orderedLibraries);
            }

            // Query predictions from active model
            var predictions = languageModel.GetSymbolsForWords(
                potentialNextWords,
                precedingWords,
                TryGetIdsForSenseId,
                TryGetSingleImageForWord,
                flags => !flags.HasFlag(InflectionSenseFlags.NoPronoun),
                SearchWordIds);
            return predictions;
        }

        /// <summary>
        /// Gets a value indicating whether or not there's an edit action that can be performed at this
        /// point, regardless in edit mode or not
        /// </summary>
        public bool CanUndo =>
            (_wordIsCurrentlyBeingEdited && _editingState?.CanCommit == true) || _history?.CanUndo == true;

        /// <summary>
        /// Undoes an edit action based on the latest state of this message window
        /// </summary>
        public void Undo()
        {
            RestoreState(false);
        }

        /// <summary>
        /// Gets a value indicating whether or not there's an edit action that has been previously undone
        /// </summary>
        public bool CanRedo => _history?.CanRedo == true;

        /// <summary>
        /// Redoes an action that has been previously undone
        /// </summary>
        public void Redo()
        {
            RestoreState(true);
        }

        /// <summary>
        /// Evaluates the input expression using the last global casing context option and natural language model state
        /// </summary>
        /// <param name="expression">boolean expression to evaluate</param>
        /// <returns>boolean result of expression</returns>
        public bool EvaluateConditionExpression(string expression)
        {
            // An empty message evaluates to false without parsing the expression.
            if (_sentences.Count == 0)
            {
                return false;
            }

            // Assumes a caret position always exists once there is at least one sentence.
            var position = GetTokenPositionsForTextCaret().Item1.Value;
            var sentenceIdx = position.SentenceIndex;

            _evaluationContext.SentenceToken = _sentences[sentenceIdx];
            var leadSplit = position.SplitIndex > 0;
            // SplitIndex above zero means at least one character of the token lies before the
            // caret, so that token counts as current; otherwise the token before it does. A caret
            // at TokenIndex 0 and SplitIndex 0 yields -1.
            _evaluationContext.CurrentTokenIndex = leadSplit ? position.TokenIndex : position.TokenIndex - 1;
            // A parse failure yields false even when Evaluate itself returned true.
            return ConditionEvaluator.Evaluate(expression, _evaluationContext, out var passedParsing) && passedParsing;
        }

        public void OnUtterance(Utterance utterance, IEnumerable<SentenceToken> sentences = null)
        {
            UpdateWordPredictionModels(sentences ?? _sentences);
        }

        private void SetCaret(
            TextCaret caret,
            bool resetPrediction = true,
            bool resetMorphology = true,
            bool resetWordEditing = true)
        {
            // During a caret operation only the latest caret is kept in _pendingCaret, and none of
            // the reset flags are applied here.
            if (_caretOperationInProgress)
            {
                _pendingCaret = caret;
                return;
            }
            _pendingCaret = null;

            _caret = caret;
            this.SafeRaisePropertyChanged(nameof(Caret));

            SymbolTokenCaret = FactorySymbolCaretFromTextCaret();
            if (resetPrediction)
            {
                ResetWordPredictionInfo();
            }

            if (resetMorphology)
            {
                ResetInflectionState();
            }

            if (resetWordEditing)
            {
                _wordIsCurrentlyBeingEdited = false;
                _editingState = null;
                this.SafeRaisePropertyChanged(nameof(WordIsCurrentlyBeingEdited));
            }
        }

        private SymbolCaret FactorySymbolCaretFromTextCaret()
        {
            if (_symbolTokens.Count == 0)
            {
                return SymbolCaret.None;
            }
            var isSelection = Caret.Position.Length != 0;
            // A collapsed caret is widened to one character so it resolves to the token at its
            // location. It is then narrowed again to zero length at the start of that token.
            var caretRange = isSelection ? Caret.Position : new BritezaRange<int>(Caret.Position.Location, 1);
            var ranges = _symbolTokens.GetTokenTextRangesForTextRange(caretRange, out var tokenIndex);
            // A negative index means the range mapped to no token.
            if (tokenIndex < 0)
            {
                // Empty message window, so nothing to map to
                return SymbolCaret.None;
            }

            if (!isSelection)
            {
                ranges = new List<BritezaRange<int>> { new BritezaRange<int>(ranges[0].Location, 0) };
            }

            var caretTokenData = _symbolTokens
                .Skip(tokenIndex)
                .Take(ranges.Count)
                .Zip(ranges, (token, range) => ((ISymbolToken)token, range));
            return SymbolCaret.Factory(tokenIndex, caretTokenData, Caret.Overtype);
        }

        private void StashContents()
        {
            // The lists are copied, but History is the same object. It is replaced at the end, so
            // edits made while stashed never touch it. The snapshot is taken before the pending
            // edit is committed.
            _stash = new Stash
            {
                Sentences = _sentences.ToList(),
                SymbolTokens = _symbolTokens.ToList(),
                TextCaret = _caret,
                History = _history
            };

            // Finalize any uncommitted actions
            if (_wordIsCurrentlyBeingEdited)
            {
                _wordIsCurrentlyBeingEdited = false;
                RetokenizeLastWord();
                ClearControlState();
                CommitEditingState();
            }

            // Not undoable, since the history is replaced immediately afterwards.
            DoClear(false);
            _history = new StatefulCollection(MaxUndoDepth, MaxRedoDepth);
        }

        private void RestoreContents()
        {
            // Does nothing without a stash, and it consumes the stash, so a second restore is a
            // no-op.
            if (_stash != null)
            {
                DoClear(false);
                _wordIsCurrentlyBeingEdited = false;
                _editingState = null;
                _sentences.Append(_stash.Sentences);
                _symbolTokens.Append(_stash.SymbolTokens);
                // Tokens are updated before the caret is set, so the caret maps onto the restored
                // tokens.
                OnUpdateTokens();
                Caret = _stash.TextCaret;
                _history = _stash.History;
                _stash = null;
            }
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing stops the keyboard service from calling into a disposed window.
                // Nulling the binding makes a repeated dispose harmless.
                _keyboardService.CharacterReceivedEvent -= OnCharacterReceived;
                _keyboardService.KeyDownEvent -= OnKeyDown;
                _userSettingsBinding?.Dispose();
                _userSettingsBinding = null;
            }
        }

        private bool ToggleSpeak()
        {
            // This acts as a stop while anything is playing, returning false.
            if (IsSpeaking || SasHelper.DefaultSequencerState.IsCurrentlyPlaying)
            {
                SasHelper.Sas.GetOrCreateSequencer(SnapSas.DefaultSequencer).HaltAll();
                return false;
            }

            if (Text.Length == 0)
            {
                return false;
            }

            // we need to do one final retokenize of the word tokens prior to working on finalizing this; could
            // happen because editing changed the context in a way that would have affected morphology, which
            // means the token count may change;
            if (_wordIsCurrentlyBeingEdited)
            {
                _wordIsCurrentlyBeingEdited = false;
                RetokenizeLastWord();
                OnUpdateTokens();
                ClearControlState();
                CommitEditingState();
            }

            var didBeginSpeaking =
                SpeakTextAtRange(
                    new BritezaRange<int>(0, Text.GetCodePointLength()),
                    true,
                    null);

            OnUtterance(new Utterance(Text, UtteranceType.SpeakMessageWindow));

            // The next insert starts a new message; prediction and inflection are reset now only
            // when that setting is on.
            _clearOnNextInsert = true;
            if (ClearOnInsertAfterSpeaking)
            {
                ResetInflectionState();
                ResetWordPredictionInfo();
            }
            return didBeginSpeaking;
        }

        private void SpeakSentenceAtIndex(int sentenceIndex, UtteranceType utteranceType)
        {
            // Out-of-range indices are ignored.
            if (sentenceIndex < 0 || sentenceIndex >= _sentences.Count)
            {
                return;
            }

            var utteranceRange = _sentences.GetRangeInTextForTokenAtIndex(sentenceIndex);

            SpeakTextAtRange(utteranceRange, true, null);
            var sentenceToken = _sentences[sentenceIndex];
            // Only this sentence is passed, so prediction models are updated from it alone.
            OnUtterance(new Utterance(sentenceToken.Text, utteranceType), new[] { sentenceToken });
        }

        private void DoClear(bool undoable)
        {
            void ClearOp()
            {
                _sentences.Clear();
                _symbolTokens.Clear();
                // The caret goes back to 0 but keeps its overtype mode.
                Caret = TextCaret.Factory(0, Caret.Overtype);
                OnUpdateTokens();
            }

            if (undoable)
            {
                // The undoable path goes through PerformStatefulOperation so the clear is recorded
                // in history.
                PerformStatefulOperation(ClearOp);
            }
            else
            {
                ClearOp();
            }
        }

        // https://taskworld.com/blog/doing-boolean-with-typescript-enum-flags
        private void ToggleControlState([NotNull] KeyboardControlState state)
        {
            // XOR toggles just the given flags, leaving the others as they are.
            _keyboardControlState ^= state;
            UpdateKeyboardState();
        }

        private void ClearControlState(bool clearCapsLockToo = false)
        {
            // Nothing changes when no control state is set, unless caps lock also has to be
            // cleared. Caps lock survives unless clearCapsLockToo is set.
            if (_keyboardControlState == KeyboardControlState.None)
            {
                if (!clearCapsLockToo || !_capsLock)
                {
                    return;
                }
            }

            _keyboardControlState = KeyboardControlState.None;
            if (clearCapsLockToo)
            {
                _capsLock = false;
            }

            UpdateKeyboardState();
        }

        private void ToggleCapsLock()
        {
            _capsLock = !_capsLock;
            UpdateKeyboardState();
        }

        private void UpdateKeyboardState()
        {
            if (_capsLock)
            {
                // XOR means caps lock combined with an active Shift state cancels it.
                // With caps lock on and Shift already set, the result lacks
                // Shift.
                KeyboardState = _keyboardControlState ^ KeyboardControlState.Shift;
                return;
            }

            KeyboardState = _keyboardControlState;
        }

        private void PrepareToInsert(ref ITokenContext context, ref ILanguageModel languageModel)
        {
            // Special case: neutral model if it's the last sentence, but it's a new sentence (i.e. we cleared the
            // message window or there's only one sentence in the window with neutral model, then bail)
            if (_sentences.Count == 0)
            {
                return;
            }

            var lastSentence = _sentences[_sentences.Count - 1];
            var sentenceModel = (ILanguageModel)lastSentence.LanguageModel;
            // Complete last sentences are left as they are, and the insert proceeds with the given
            // model.
            if (sentenceModel.IsCompleteSentence(lastSentence))
            {
                // complete sentences never get re-adjusted
                return;
            }

            if (sentenceModel is NeutralLanguageModel)
            {
                if (languageModel is NeutralLanguageModel)
                {
                    // If there's already a neutral model, then we can use it directly and bail
                    languageModel = sentenceModel;
                    return;
                }

                // Here's the route we're going to follow if inserting a token with a middleware model and the last
                // sentence is a neutral model:
                // 1. Collect any uncommitted language models / word sentences / symbols, etc., that are a part
                //    of the neutral model, i.e. the uncommitted model is totally separate from anything that
                //    was committed previously, according to the sentences->symbols relationship.
                // 2. Remove those uncommitted words / sentences / symbols from the message window
                // 3. Create a new sentence with the right middleware model and commit those symbols back in
                //    one or more chunks in an undoable way
                // 4. Make the middleware the real model for the inserting token

                var prevWordIndex = _symbolTokens.Count - 1;
                var neutralTokenCount = 0;
                var currentSentence = _sentences.Count - 1;
                // Walks back from the end, adding word-token counts from sentences on one side and
                // from symbol tokens on the other until both totals match, so the removed range
                // ends on a boundary shared by both lists. For example, a last sentence of 3 words
                // with symbols holding 1 and 2 words stops after two symbols; a symbol reaching
                // into the previous sentence pulls that sentence's count in as well.
                var numSentenceTokens = _sentences[currentSentence--].Count;

                // This assumes a universal, invariant for the sentences / symbols for the current sentence
                // language model, which are they are always associated bijectively, which should
                // be always true
                while (numSentenceTokens != neutralTokenCount)
                {
                    if (numSentenceTokens > neutralTokenCount)
                    {
                        // This acts on the invariant that for every symbol we make sure they're also tokenized
                        // into word tokens and a language model model, so the symbol count and the sentences
                        // count should always be in lockstep
                        neutralTokenCount += _symbolTokens[prevWordIndex--].Count;
                    }
                    else
                    {
                        numSentenceTokens += _sentences[currentSentence--].Count;
                    }
                }

                // Remove all the uncommitted middleware and the sentence / symbol relationship
                _sentences.RemoveLast(_sentences.Count - currentSentence - 1);
                var symbolsToAppend = _symbolTokens.RemoveLast(_symbolTokens.Count - prevWordIndex - 1);

                foreach (var token in symbolsToAppend)
                {
                    // Auto-symbolated tokens are reinserted to pick a symbol again; other tokens
                    // keep the image the user chose.
                    var wordTokens = token.Select(x => x.Simplify()).ToList();
                    if (token.AutoSymbolated)
                    {
                        // This is the most basic of reinsertions where we just want to simply
                        // break out the symbols into their pieces and let it auto-symbolate
                        InsertTokens(wordTokens, languageModel, true);
                    }
                    else
                    {
                        // Otherwise make sure we insert the overridden symbol that the user chose
                        // as well as whatever languageModel is saved on the token, which should be
                        // the same as the new middleware unless the token was created in Complete mode
                        InsertTokens(wordTokens, languageModel, token.Image);
                    }
                }

                // If all was sucessful for re-adding the neutral stuff, then do one final token
                // context with the right model
                var modelContext =
                    new TokenContextForCaret
                    {
                        LanguageModel = _sentences.Last().LanguageModel,
                        LeadingContextTokens = _sentences.Last(),
                        SplitPosition = context.SplitPosition == SplitPosition.Trail
                            ? (SplitPosition?)SplitPosition.Trail
                            : null
                    };
                // Only a trailing split survives into the new context; anything else becomes null.
                context = modelContext;

                return;
            }

            // For cases where a new language model is coming into the picture, we need to update our old sentence
            // to not use the neutral language model; just switch it to the new middleware, and let the rest of the
            // code flow do the work to split up the tokens across the sentences correctly and all that good stuff
            if (languageModel is NeutralLanguageModel)
            {
                // A neutral insert into an incomplete, non-neutral sentence adopts that sentence's
                // model.
                languageModel = sentenceModel;
            }
        }

        private IWordToken AttachWhitespace(IWordToken token, string whitespace, WhitespaceEdge edge)
        {
            foreach (var c in whitespace)
            {
                switch (c)
                {
                    // '\r' is ignored, so "\r\n" yields a single line break. A tab becomes four
                    // whitespace attachments.
                    case '\r':
                        break;
                    case '\n':
                        token.AddAttachment(new LineBreak(edge));
                        break;
                    case '\t':
                        for (var i = 0; i < 4; ++i)
                        {
                            token.AddAttachment(new Whitespace(edge));
                        }
                        break;
                    default:
                        token.AddAttachment(new Whitespace(edge));
                        break;
                }
            }
            return token;
        }

        private void AddWhitespace(string whitespace)
        {
            foreach (var c in whitespace)
            {
                switch (c)
                {
                    // '\r' is skipped so "\r\n" inserts one line break.
                    case '\r':
                        break;
                    case '\n':
                        InsertLineBreak();
                        break;
                    case '\t':
                        for (var i = 0; i < 4; ++i)
                        {
                            InsertSpace(false, 1);
                        }
                        break;
                    default:
                        InsertSpace(false, 1);
                        break;
                }
            }
        }

        private void MoveLeadingWhitespace(
            ITokenContext context,
            ILanguageModel languageModel,
            Tuple<IWhitespace, IWordToken> whitespaceAtCaret,
            IWordToken destination)
        {
            // Only valid for a leading split; a trailing split must use MoveTrailingWhitespace.
            if (context.SplitPosition != SplitPosition.Lead)
            {
                throw new InvalidOperationException();
            }

            var word = context.TrailingContextTokens.First();
            var moveableWhitespace = word.GetWhitespace(WhitespaceEdge.Leading);
            var whitespaceRange = moveableWhitespace.Count;
            if (whitespaceAtCaret != null)
            {
                // Whitespace before the caret's whitespace moves; if that whitespace is not found,
                // all of it moves.
                whitespaceRange = moveableWhitespace.IndexOf(whitespaceAtCaret.Item1);
            }
            if (whitespaceRange < 0)
            {
                whitespaceRange = moveableWhitespace.Count;
            }

            // Simplification: no whitespace needed in unbound languages
            var checkSpacing =
                languageModel != context.LanguageModel ||
                languageModel.UnboundTokenSeparator.Equals(" ", StringComparison.Ordinal);

            // Move all eligible whitespace
            for (var i = 0; i < whitespaceRange; ++i)
            {
                word.RemoveAttachment(moveableWhitespace[i]);
                destination.AddAttachment(moveableWhitespace[i]);
            }

            // See if there's whitespace that's no longer needed after the move; tests:
            // does the token being squashed against whitespace even want leading whitespace or
            // should it be adjacent to the token we're moving whitespace from
            var tokensAreAllTogether =
                languageModel.AreBound(destination, word) || languageModel.AreSeparatedWithLineBreaks(destination, word);

            var whitespaceCouldBeCombined =
                checkSpacing &&
                !tokensAreAllTogether &&
                moveableWhitespace.Count - whitespaceRange > 0;

            // We can combine two tokens without any spacing; there is spacing between them now, but we
            // want adjacency, and it doesn't exist anymore because we moved whitespace
            // DE19922: Extra whitespace handling
            if (whitespaceCouldBeCombined)
            {
                // One leftover leading whitespace is dropped so the tokens can sit closer
                // together. With 3 leading spaces and the caret whitespace at index 1, space 0
                // moves, space 1 is removed and space 2 stays.
                word.RemoveAttachment(moveableWhitespace[whitespaceRange]);
            }

            if (checkSpacing)
            {
                var previousWord = context.LeadingContextTokens.LastOrDefault();
                var tokensWantLeadingWhitespace = languageModel.AreBound(previousWord, word);
                var prevTokenIsRelatedSomehow =
                    languageModel.AreBound(previousWord, destination) || languageModel.AreSeparatedWithLineBreaks(previousWord, destination);

                // If we have moved the whitespace to the new destination and the original destination
                // is at a place where the existing token could combine with it to provide whitespace
                // between the two new tokens, but there's already existing whitespace in place, we
                // need to get rid of the leading whitespace so the new token moves in flush
                if (tokensWantLeadingWhitespace && !prevTokenIsRelatedSomehow)
                {
                    destination.RemoveAttachment(destination.GetWhitespace(WhitespaceEdge.Leading).FirstOrDefault());
                }
            }
        }

        private void MoveTrailingWhitespace(
            ITokenContext context,
            ILanguageModel languageModel,
            Tuple<IWhitespace, IWordToken> whitespaceAtCaret,
            IWordToken destination)
        {
            // Only valid for a trailing split.
            if (context.SplitPosition != SplitPosition.Trail)
            {
                throw new InvalidOperationException();
            }

            var word = context.LeadingContextTokens.LastOrDefault();
            // With no word before the caret there is no trailing whitespace to move.
            if (word == null)
            {
                return;
            }

            var moveableWhitespace = word.GetWhitespace(WhitespaceEdge.Trailing);
            var whitespaceCount = moveableWhitespace.Count;
            var whitepaceIndex = moveableWhitespace.Count;
            if (whitespaceAtCaret != null)
            {
                // Whitespace from the caret's whitespace to the end moves; if that whitespace is
                // not found, none of it does.
                whitepaceIndex = moveableWhitespace.IndexOf(whitespaceAtCaret.Item1);
            }
            if (whitepaceIndex < 0)
            {
                whitepaceIndex = moveableWhitespace.Count;
            }

            // Simplification: no whitespace needed in unbound languages
            var checkSpacing =
                (languageModel != context.LanguageModel) ||
                languageModel.UnboundTokenSeparator.Equals(" ", StringComparison.Ordinal);

            // Move all eligible whitespace
            for (var i = whitepaceIndex; i < moveableWhitespace.Count; ++i)
            {
                word.RemoveAttachment(moveableWhitespace[i]);
                destination.AddAttachment(moveableWhitespace[i]);
            }

            // DE19837: Extra whitespace handling
            var tokensAreAllTogether =
                languageModel.AreBound(word, destination) || languageModel.AreSeparatedWithLineBreaks(word, destination);
            var whitespaceCouldBeCombined =
                checkSpacing &&
                !tokensAreAllTogether &&
                whitepaceIndex - 1 >= 0;

            // We can combine two tokens without any spacing; there is spacing between them now, but we
            // want adjacency, and it won't exist anymore because we moved whitespace
            if (whitespaceCouldBeCombined)
            {
                // Drops the whitespace just before the moved range. With 3 trailing spaces and the
                // caret whitespace at index 2, space 2 moves, space 1 is removed and space 0
                // stays.
                word.RemoveAttachment(moveableWhitespace[whitepaceIndex - 1]);
            }

            // Now see if either (1) we combined two tokens but still have extra whitespace, typically
            // because I just clicked in the middle of the word before it and its preceding whitespace that
            // was adjacent to the token I moved whitespace away from and now combined it with the
            // adjacent word
            if (checkSpacing)
            {
                // We should *not* get to this point where we think the tokens are together, but are (2)
                // unmoveable from having whitespace between them
                var tokensBothReallyNeedToHaveWhitespaceBetweenIfaTheyAreAdjacentAndTheyLookLikeTheirAdjacent = tokensAreAllTogether;

                if (tokensBothReallyNeedToHaveWhitespaceBetweenIfaTheyAreAdjacentAndTheyLookLikeTheirAdjacent)
                {
                    // For tokens that are bound or separated by line breaks, the whitespace still
                    // left before the split is moved across. It becomes new leading attachments of
                    // the same kind on the destination instead of the original objects.
                    for (var i = 0; i < whitepaceIndex; ++i)
                    {
                        var whitespace = moveableWhitespace[i];
                        word.RemoveAttachment(whitespace);

                        if (whitespace is Whitespace)
                        {
                            destination.AddAttachment(
                                new Whitespace(WhitespaceEdge.Leading));
                        }
                        else if (whitespace is LineBreak)
                        {
                            destination.AddAttachment(
                                new LineBreak(WhitespaceEdge.Leading));
                        }
                    }
                }
            }

            // When *everything* gets at least tidily packed next to some whitespace, whether it's zero or
            // min required for separation with this model, then we can safely assume this last word token
            // should be bound later with any operation that requires putting a word token in focus and
            // making sure it's cleanly bound
            var didMerge = whitespaceCount != word.GetWhitespace(WhitespaceEdge.Trailing).Count;
            if (didMerge)
            {
                // Since we're floating the last sentence here, it should already agree with whatever model
                // this method received, and is this model had changed, then a new sentence should have been
                // created at this point
                _sentences.Append(_sentences.RemoveLast(1));
                _symbolTokens.Append(_symbolTokens.RemoveLast(1));
            }
        }

        private void DoDeleteLastWord(TokenBinding tokenBinding = TokenBinding.All)
        {
            // Delete <token> at position <trailing> so it's actually deleted and doesn't just
            // get bound into the next token even if the operation succeeds; the attachments
            // for the new word token will be the trailing attachments of the deleted last word
            // then
            ModifyLastBoundWordTokens(
                (words, _) =>
                {
                    return new ModifyWordTokensResult
                    {
                        ReplacementBinding = tokenBinding,
                        WordsToReplaceWith = words.ExceptLast().ToList()
                    };
                },
                tokenBinding);
        }

        private void InsertDelete()
        {
            if (_sentences.Count == 0)
            {
                return;
            }

            var caret = Caret;
            if (caret.Selection)
            {
                InsertBackspace();
                return;
            }

            var length = _sentences.Text.GetCodePointLength();
            var nextLocation = _caret.Position.Location + 1;
            // A forward delete moves the caret one code point right and backspaces. At the end of
            // the text nothing happens. _caret is set directly, so no notifications or resets fire
            // first.
            if (nextLocation <= length)
            {
                _caret = TextCaret.Factory(nextLocation, Caret.Overtype);
                InsertBackspace();
            }
        }

        private void InsertBackspace()
        {
            if (_sentences.Count == 0)
            {
                return;
            }
            // An edit after speaking keeps the message instead of clearing it on the next insert.
            _clearOnNextInsert = false;

            Tuple<IWhitespace, IWordToken> leadingWhitespace = null;
            // The whitespace just before the caret is found up front, so the deletion knows which
            // token owns it.
            if (TryGetWhitespaceForCharacterIndex(Caret.EffectiveIndex - 1, out var value))
            {
                leadingWhitespace = new Tuple<IWhitespace, IWordToken>(
                    value.whitespace,
                    _sentences[value.sentenceTokenIndex][value.tokenIndex]);
            }

            PerformOperationAtTextCaret(
                Caret.Selection,
                Caret.Selection,
                (sentences, symbols, utterances, position, tokenContext, replacementWords, updatedLanguageModel) =>
                {
                    // A selection removes its own length; otherwise the length up to and including
                    // the current token is passed.
                    var toRemove = Caret.Selection
                        ? Caret.Position.Length
                        : sentences
                            .Subsequence(0, position.SentenceIndex + 1)
                            .GetCodePointLength();
                    var deletionResults = DeleteUndoableText(
                        position,
                        tokenContext,
                        toRemove,
                        leadingWhitespace,
                        replacementWords);
                    return (deletionResults, position, false);
                }
            );
        }
    }
}
