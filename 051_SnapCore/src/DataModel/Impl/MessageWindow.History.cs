/*
 * Implements undo and redo for the message being composed, along with token stashing, highlighting
 * and speaking of the trailing text. PerformStatefulOperation and CommitEditingState snapshot the
 * symbol tokens and caret before and after a change and hand the pair to AddHistory. RestoreState
 * rebuilds _sentences and _symbolTokens from a snapshot taken from _history.
 * StashContentsFromPosition keeps the two token collections in step while cutting off the tail of
 * the message. SpeakLastCharacters queues speech per recording group, and OnSpeechEvent and the
 * playback callbacks drive HighlightTextAtRange while it plays.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Briteza.Sas;
using Briteza.Tts;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.EntityModel.PronunciationExceptions.Replacement;
using Snap.Core.LanguageModel;
using Snap.Core.ProductManagement;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Tts;
using System.Linq;
using Snap.Core.Storage;
namespace Snap.Core.DataModel.Impl
{
    /// <summary>
    /// This implementation of IMessageWindow provides an interface for accessing/modifying
    /// the message being composed, as well as provide facilities for outputting this content
    /// from a variety of places.
    /// </summary>
    public sealed partial class MessageWindow : IMessageWindow, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Moves from the given position to the end of the message being composed, creating a
        /// new TokenStash that represents the contents of the message being composed from that
        /// position.  It MUTATES THE TEXT CONTENT OF THE MESSAGE BEING COMPOSED by removing
        /// a number of characters such that the current message contains roughly half of the
        /// tokens that it originally contained.
        /// </summary>
        /// <param name="position">The starting position for the TokenStash</param>
        /// <returns>The TokenStash created from the given position</returns>
        private TokenStash StashContentsFromPosition(TokenPosition position)
        {
            // Can't stash past the end of the text
            if (position.SentenceIndex >= _sentences.Count || position.TokenIndex >= _sentences[position.SentenceIndex].Count)
            {
                // A position at or past the last sentence, or past the last token of its sentence,
                // has nothing after it, so an empty stash is returned and nothing is mutated.
                return TokenStash.None;
            }

            // Counts word tokens across all sentences; both branches below treat _symbolTokens as
            // holding these same tokens in the same order.
            var numberOfTokens = _sentences.Sum(st => st.Count);
            // Example: sentence counts [3, 4, 2] and position (1, 1) give 9 total and (4 + 2) - 1
            // = 5 from the position, so 5 * 2 >= 9 selects the rebuild branch.
            var tokensFromPosition = _sentences.Skip(position.SentenceIndex).Sum(st => st.Count) - position.TokenIndex;

            var stash = new TokenStash();

            // If we're stashing half or more, we actually need to clear all of the data and rebuild.
            if (tokensFromPosition * 2 >= numberOfTokens)
            {
                // After DoAppend these mark where the kept prefix ends: the index of the first
                // symbol token not fully kept, and the offset within it where a split happened (-1
                // if none).
                var symbolTokenStartIndex = -1;
                var tokenStartIndex = -1;
                // Copied before both collections are cleared, since the rebuild reads from this
                // list while appending back into _symbolTokens.
                var cachedSymbolTokens = _symbolTokens.ToList();

                // Re-appends the first numTokens tokens, whole symbol tokens first, splitting the
                // symbol token that straddles the boundary. For the example (4 tokens kept) and
                // symbol sizes [3, 2, 4], the first is kept whole, then the second is split at
                // offset 1 with symbolTokenStartIndex left at 1.
                void DoAppend(int numTokens)
                {
                    symbolTokenStartIndex = 0;
                    while (symbolTokenStartIndex < cachedSymbolTokens.Count)
                    {
                        // Reaching zero exactly at a symbol boundary leaves symbolTokenStartIndex
                        // on the next symbol token and tokenStartIndex at -1, so the stash loop
                        // takes that token whole.
                        if (numTokens == 0) { return; }

                        var symbolToken = cachedSymbolTokens[symbolTokenStartIndex];
                        var languageModel = symbolToken.LanguageModel;

                        if (symbolToken.Count <= numTokens)
                        {
                            _symbolTokens.Append(symbolToken);
                            foreach (var wordToken in symbolToken)
                            {
                                _sentences.Append(wordToken, languageModel);
                            }
                            numTokens -= symbolToken.Count;
                        }
                        else
                        {
                            // This branch is only reached with numTokens greater than zero and
                            // smaller than the symbol token's count, so the split offset always
                            // ends between 1 and Count - 1.
                            tokenStartIndex = 0;
                            while (tokenStartIndex < symbolToken.Count)
                            {
                                if (numTokens == 0) { break; }

                                _sentences.Append(symbolToken[tokenStartIndex], languageModel);
                                numTokens--;
                                tokenStartIndex++;
                            }
                            // The kept part becomes a new symbol token with the same model, image
                            // and flag; the break keeps symbolTokenStartIndex pointing at the
                            // original so its remainder is stashed below.
                            _symbolTokens.Append(new SymbolToken(languageModel, symbolToken.Image, symbolToken.Take(tokenStartIndex), symbolToken.AutoSymbolated));
                            break;
                        }

                        tokenStartIndex = -1;
                        symbolTokenStartIndex++;
                    }
                }

                _sentences.Clear();
                _symbolTokens.Clear();
                // Keeps the prefix before the position; 9 - 5 = 4 tokens in the example.
                DoAppend(numberOfTokens - tokensFromPosition);

                for (var i = symbolTokenStartIndex; i < cachedSymbolTokens.Count; i++)
                {
                    var symbolToken = cachedSymbolTokens[i];
                    var stashSymbolToken = stash.Append(symbolToken.LanguageModel);
                    stashSymbolToken.Image = symbolToken.Image;
                    stashSymbolToken.AutoSymbolated = symbolToken.AutoSymbolated;
                    // Only the first stashed symbol token can start mid-way, at the split offset;
                    // every later one is copied from index 0.
                    for (var tokenIndex = (i == symbolTokenStartIndex) ? (tokenStartIndex > 0 ? tokenStartIndex : 0) : 0; tokenIndex < symbolToken.Count; tokenIndex++)
                    {
                        stashSymbolToken.Append(symbolToken[tokenIndex]);
                    }
                }
            }

            // Otherwise we can do a removal of the N tokens following the insertion point.
            else
            {
                // Collects removed symbol tokens from the end backwards, so it holds them in
                // reverse message order.
                var preStash = new TokenStash();
                while (tokensFromPosition > 0)
                {
                    var symbolToken = _symbolTokens.Last();
                    _symbolTokens.RemoveLast(1);
                    var stashSymbolToken = preStash.Append(symbolToken.LanguageModel);
                    stashSymbolToken.Image = symbolToken.Image;
                    stashSymbolToken.AutoSymbolated = symbolToken.AutoSymbolated;

                    // A symbol token no larger than what is still to be removed goes to the stash
                    // whole; otherwise only its last tokensFromPosition tokens are taken and the
                    // shortened token is put back.
                    if (symbolToken.Count <= tokensFromPosition)
                    {
                        stashSymbolToken.Append(symbolToken);
                    }
                    else
                    {
                        stashSymbolToken.Append(symbolToken.RemoveLast(tokensFromPosition));
                        _symbolTokens.Append(symbolToken);
                    }

                    // Removes the same number of tokens from the end of _sentences so both
                    // collections stay the same length, dropping whole sentences and trimming the
                    // last one partly when it holds more than is left.
                    var tokensToPurge = stashSymbolToken.Count;
                    while (tokensToPurge > 0)
                    {
                        var sentenceToken = _sentences.Last();
                        _sentences.RemoveLast(1);
                        if (sentenceToken.Count <= tokensToPurge)
                        {
                            tokensToPurge -= sentenceToken.Count;
                        }
                        else
                        {
                            sentenceToken.RemoveLast(tokensToPurge);
                            _sentences.Append(sentenceToken);
                            break;
                        }
                    }
                    tokensFromPosition -= stashSymbolToken.Count;
                }

                // With zero or one entry the order is already right; longer stashes are copied in
                // reverse so the result runs in message order.
                if (preStash.Count <= 1)
                {
                    stash = preStash;
                }
                else
                {
                    for (var i = preStash.Count - 1; i >= 0; i--)
                    {
                        var symbolToken = preStash[i];
                        var dstSymbolToken = stash.Append(symbolToken.Item1);
                        dstSymbolToken.AutoSymbolated = symbolToken.Item2.AutoSymbolated;
                        dstSymbolToken.Image = symbolToken.Item2.Image;
                        dstSymbolToken.Append(symbolToken.Item2);
                    }
                }
            }

            return stash;
        }

        /// <summary>
        /// Snapshots every symbol token, with its language model, DeepCopy'd word tokens,
        /// DeepCopy'd image and AutoSymbolated flag, together with the current caret.
        /// </summary>
        private TokenState CaptureState()
        {
            var tokenStash = new TokenStash();
            foreach (var symbolToken in _symbolTokens)
            {
                var languageModel = symbolToken.LanguageModel;
                var symbolTokenStash = new SymbolTokenStash(symbolToken.Select(t => languageModel.DeepCopy(t)))
                {
                    Image = symbolToken.Image.DeepCopy<IBritezaImage>(),
                    AutoSymbolated = symbolToken.AutoSymbolated
                };
                tokenStash.Append(languageModel, symbolTokenStash);
            }
            return new TokenState() {
                Tokens = tokenStash,
                Position = _caret
            };
        }

        /// <summary>
        /// Wraps an action that should always produce a history entry.
        /// </summary>
        private void PerformStatefulOperation(Action operation)
        {
            PerformStatefulOperation(() => {
                operation();
                return true;
            });
        }

        /// <summary>
        /// Performs the given operation (which may work on the text of the message being composed)
        /// as a stateful operation such that it can be undone and redone
        /// </summary>
        /// <param name="operation">The operation to perform; it returns true if it should be a history value, false if not</param>
        private void PerformStatefulOperation(Func<bool> operation)
        {
            // Without history, or inside an operation already being recorded, the operation just
            // runs; nested calls then fold into the outer operation's single before/after entry.
            if (_history == null || _statefulOperationInProgress)
            {
                operation();
                return;
            }

            _statefulOperationInProgress = true;

            // Save the state of the composition
            var preState = CaptureState();

            // An operation that returns false still runs and changes the text, but no entry is
            // added and the pre-state snapshot is discarded.
            if (operation())
            {
                // Save the state of the composition
                var postState = CaptureState();

                // Add the operation to the state
                AddHistory(new StatefulOperation() {
                    Before = preState,
                    After = postState
                });
            }

            _statefulOperationInProgress = false;
        }

        private void AddHistory(StatefulOperation operation)
        {
            if (_history == null) { return; }

            _history.Add(operation);

            // Both flags are raised because adding an entry can change whether redo is still
            // possible, not only undo.
            this.SafeRaisePropertyChanged(nameof(CanUndo));
            this.SafeRaisePropertyChanged(nameof(CanRedo));
        }

        /// <summary>
        /// Applies the next redo entry when forward is true and the previous undo entry otherwise,
        /// replacing the whole message and caret with the snapshot.
        /// </summary>
        private void RestoreState(bool forward)
        {
            if (_history == null) { return; }

            // A word still being edited is finished first. On undo, CommitEditingState records the
            // edit as its own entry (the flag is already false and it only records when CanCommit
            // is set), so the undo below reverts just that edit; on redo the pending edit is
            // dropped.
            if (_wordIsCurrentlyBeingEdited)
            {
                _wordIsCurrentlyBeingEdited = false;
                RetokenizeLastWord();
                OnUpdateTokens();

                ClearControlState(false);
                if (forward)
                {
                    _editingState = null;
                }
                else
                {
                    CommitEditingState();
                }
            }

            // Null means there is nothing further to undo or redo; the text is then left as it is.
            var state = forward ? _history.Redo() : _history.Undo();
            if (state == null) { return; }

            _sentences.Clear();
            _symbolTokens.Clear();
            // Reset to the start so InsertTokens rebuilds the message from the beginning; the
            // stored caret is applied only after all tokens are back.
            Caret = TextCaret.Factory(0, Caret.Overtype);

            foreach (var symbolToken in state.Tokens)
            {
                var languageModel = symbolToken.Item1;
                // Copies again from the stored snapshot so the history entry is never handed to
                // the live message and can be restored any number of times.
                var tokens = symbolToken.Item2.Select(t => languageModel.DeepCopy(t)).ToList();
                var image = symbolToken.Item2.Image.DeepCopy<IBritezaImage>();
                InsertTokens(tokens, languageModel, image, false);
            }

            OnUpdateTokens();
            Caret = state.Position;

            this.SafeRaisePropertyChanged(nameof(CanUndo));
            this.SafeRaisePropertyChanged(nameof(CanRedo));
        }

        private void CaptureEditingState()
        {
            // An existing editing session keeps its original snapshot, so the eventual entry's
            // Before is the state from when editing began, not from the latest keystroke.
            var state = _editingState?.State;

            _editingState = new EditingState() {
                State = state ?? CaptureState(),
                CanCommit = _wordIsCurrentlyBeingEdited
            };
        }

        /// <summary>
        /// Turns an open editing session into a history entry once the word is no longer being
        /// edited.
        /// </summary>
        private void CommitEditingState()
        {
            if (_editingState == null) { return; }

            // Captured while a word was not yet being edited: this first call only arms the state,
            // and a later call after editing ends records it.
            if (_wordIsCurrentlyBeingEdited && !_editingState.CanCommit)
            {
                _editingState.CanCommit = true;
                return;
            }

            // Only here does an entry get recorded; the other two combinations of the flags leave
            // the editing state untouched.
            if (!_wordIsCurrentlyBeingEdited && _editingState.CanCommit)
            {
                // Add the operation to the state
                AddHistory(new StatefulOperation() {
                    Before = _editingState.State,
                    After = CaptureState()
                });

                _editingState = null;
            }
        }

        /// <summary>
        /// Highlights the given portion of the text, noting whether a message is being spoken.
        /// An empty range clears any existing highlight.
        /// </summary>
        /// <param name="highlightRange">The range to highlight.</param>
        private void HighlightTextAtRange(BritezaRange<int> highlightRange)
        {
            // An empty range keeps the speaking indicator: while speaking, the highlight becomes
            // NoHighlightButSpeaking instead of None. If the highlight is already None, nothing is
            // changed.
            if (highlightRange.Length == 0)
            {
                if (!CurrentTextHighlight.Equals(TextTokenHighlight.None))
                {
                    CurrentTextHighlight = IsSpeaking ? TextTokenHighlight.NoHighlightButSpeaking : TextTokenHighlight.None;
                    CurrentSymbolTokenHighlight = IsSpeaking ? SymbolTokenHighlight.NoHighlightButSpeaking : SymbolTokenHighlight.None;
                }
                return;
            }

            // Returns one range per sentence touched by highlightRange and the index of the first
            // such sentence, or a negative index when none is touched.
            var sentenceTextRanges = _sentences.GetTokenTextRangesForTextRange(highlightRange, out int sentenceIndex);
            if (sentenceIndex >= 0)
            {
                var sentence = _sentences[sentenceIndex];
                var sentenceTokenTextRanges = sentence.GetTokenTextRangesForTextRange(sentenceTextRanges.First(), out int firstTokenIndex);

                var firstTokenRange = sentenceTokenTextRanges.First();
                // The token range is treated as relative to its token, so it is shifted by the
                // token's start in the sentence and then by the sentence's start in the text;
                // sentence 0 skips the second shift.
                firstTokenRange = firstTokenRange.Offset(sentence.GetRangeInTextForTokenAtIndex(firstTokenIndex).Location);
                if (sentenceIndex > 0)
                {
                    var firstSentenceRange = _sentences.GetRangeInTextForTokenAtIndex(sentenceIndex);
                    firstTokenRange = firstTokenRange.Offset(firstSentenceRange.Location);
                }

                // The per-sentence ranges are consecutive, so a range touching three sentences
                // from index 2 ends at sentence 4.
                var lastSentenceIndex = sentenceIndex + (sentenceTextRanges.Count - 1);
                var lastSentence = _sentences[lastSentenceIndex];
                var lastSentenceTokenTextRanges = lastSentence.GetTokenTextRangesForTextRange(sentenceTextRanges.Last(), out int lastTokenIndex);

                var lastTokenRange = lastSentenceTokenTextRanges.Last();
                // The last matching token is found by adding the matched count, less one, to the
                // first matching token index in that sentence.
                lastTokenRange = lastTokenRange.Offset(lastSentence.GetRangeInTextForTokenAtIndex(lastTokenIndex + (lastSentenceTokenTextRanges.Count - 1)).Location);
                if (lastSentenceIndex > 0)
                {
                    var lastSentenceRange = _sentences.GetRangeInTextForTokenAtIndex(lastSentenceIndex);
                    lastTokenRange = lastTokenRange.Offset(lastSentenceRange.Location);
                }

                // The union spans from the start of the first touched token to the end of the
                // last, highlighting whole tokens rather than the exact characters asked for.
                var resultRange = firstTokenRange.Union(lastTokenRange);
                CurrentTextHighlight = new TextTokenHighlight(resultRange, IsSpeaking);
            }
            else
            {
                CurrentTextHighlight = TextTokenHighlight.None;
            }

            var symbolRanges = _symbolTokens.GetTokenTextRangesForTextRange(highlightRange, out int symbolIndex);
            if (symbolIndex >= 0)
            {
                // Pairs each touched symbol token, starting at symbolIndex, with its range for the
                // symbol-side highlight.
                var tokenRanges = _symbolTokens.Skip(symbolIndex).Take(symbolRanges.Count).ToList().Zip(symbolRanges, (token, range) => new Tuple<ISymbolToken, BritezaRange<int>>(token, range)).ToList();
                CurrentSymbolTokenHighlight = new SymbolTokenHighlight(symbolIndex, tokenRanges, IsSpeaking);
            }
            else
            {
                CurrentSymbolTokenHighlight = SymbolTokenHighlight.None;
            }
        }

        /// <summary>
        /// Speaks the last numberOfCharacters code points of the message, ignoring whitespace after
        /// the last token.
        /// </summary>
        private void SpeakLastCharacters(int numberOfCharacters)
        {
            if (_sentences.Count == 0) { return; }

            // Separate trailing whitespace from end
            var trailingWhitespaceLength = _sentences.Last().Last().GetWhitespace(WhitespaceEdge.Trailing).Sum(whitespace => whitespace.Value.GetCodePointLength());
            // Example: a 12 code point text ending in one space with numberOfCharacters 5 gives
            // location 12 - 1 - 5 = 6 and length 5; this location anchors every group's position
            // below.
            var lastCharactersRange = new BritezaRange<int>(_sentences.Text.GetCodePointLength() - trailingWhitespaceLength - numberOfCharacters, numberOfCharacters);

            // The last sentence's language model is used both to rebuild any split token and to
            // choose the speech voice.
            var languageModel = _sentences.Last().LanguageModel;
            var tokens = new List<SentenceToken>();
            var recentTokens = new List<IWordToken>();
            // Get tokens that make up characters
            int remainingCharacters;
            int sentenceIndex;
            // Walks sentences from the end, prepending whole sentences while they fit; the first
            // sentence longer than what remains is cut token by token and ends the walk.
            for (remainingCharacters = numberOfCharacters, sentenceIndex = _sentences.Count - 1; sentenceIndex >= 0 && remainingCharacters > 0; sentenceIndex--)
            {
                var sentence = _sentences[sentenceIndex];

                var sentenceLength = sentence.Text.GetCodePointLength();
                recentTokens.Clear();
                if (sentenceLength > remainingCharacters)
                {
                    for (var j = sentence.Count - 1; j >= 0 && remainingCharacters > 0; j--)
                    {
                        var token = sentence[j];
                        var tokenLength = token.Text.GetCodePointLength();
                        // A token longer than what remains is rebuilt from its trailing code
                        // points only; with 3 remaining, a 5 code point token keeps its last 3.
                        if (tokenLength > remainingCharacters)
                        {
                            // This token is longer than we need.  Just re-create it from the back part
                            recentTokens.Insert(0, languageModel.FactoryWordToken(token.Text.GetCharacters().Skip(tokenLength - remainingCharacters).Combine("")));
                            tokens.Insert(0, new SentenceToken(languageModel, recentTokens, false));
                            recentTokens.Clear();
                            break;
                        }
                        recentTokens.Insert(0, token);
                        remainingCharacters -= token.Text.GetCodePointLength();
                    }
                    // Reached when the tokens in this sentence used up the count exactly or the
                    // sentence ran out of tokens without a partial token.
                    if (recentTokens.Count > 0)
                    {
                        tokens.Insert(0, new SentenceToken(languageModel, recentTokens, false));
                        recentTokens.Clear();
                    }
                    break;
                }
                remainingCharacters -= sentence.Text.GetCodePointLength();
                tokens.Insert(0, sentence);
            }

            // Each group pairs a recording (Item1), null for text to synthesize, with the sentence
            // tokens it covers (Item2).
            var speechGroups = SplitOnRecordings(tokens);

            var speechVoice = _ownerPageSet.User.SpeechVoices[languageModel.Name];
            var pronunciationReplacementContext = speechVoice.CreatePronunciationReplacementContext(PronunciationReplacementOrigination.Character);
            
            // Sums the original text lengths of groups already queued, so each group's position in
            // the message follows on from the previous one.
            var speechGroupPosition = 0; // Position relative to lastCharactersRange
            for (var groupIndex = 0; groupIndex < speechGroups.Count; groupIndex++)
            {
                var speechGroup = speechGroups[groupIndex];

                // Position of group relative to whole sentence
                var position = lastCharactersRange.Location + speechGroupPosition;
                // Captured per group so only the final group's PlaybackEnded clears IsSpeaking.
                var lastSentences = (groupIndex == speechGroups.Count - 1);

                var recording = speechGroup.Item1;

                // Words pass through the voice's pronunciation replacement, so the spoken text can
                // differ from the original and must be mapped back for highlighting.
                var speakableTokenSequence = SpeakableTokenSequence.Factory(speechGroup.Item2, position, pronunciationReplacementContext.GetPronunciationForWord, speechVoice.Info.Language);

                // Each group is queued separately through the default sequencer in Mix mode; the
                // halt mode follows the user's SpeechInterruptsSpeech setting.
                SnapProductManager.TryUseProduct(SnapProduct.Speaking, () =>
                {
                    SasHelper.Play(SnapSas.DefaultSequencer, (_, user) => {
                        var context = new PlaybackContext()
                        {
                            PlaybackMode = PlaybackMode.Mix,
                            HaltMode = user.Settings.SpeechInterruptsSpeech ? HaltMode.All : HaltMode.None,
                            Token = (recording == null) ? (ISasToken)new SpeechToken()
                            {
                                // Synthesized groups report word events to OnSpeechEvent, and the
                                // sequence passed as Tag is what OnSpeechEvent expects as its
                                // userData.
                                PlaybackDeviceId = user.Settings.SpeechOutputDeviceId,
                                Speakable = speakableTokenSequence,
                                Voice = speechVoice.Info.ToSasVoiceInfo(),
                                Rate = speechVoice.Rate,
                                Pitch = speechVoice.Pitch,
                                Volume = user.GetVolume(speechVoice),
                                SpeechCallback = OnSpeechEvent,
                                Tag = speakableTokenSequence
                            }
                            : new AudioDataToken()
                            {
                                AudioData = recording.Data,
                                PlaybackDeviceId = user.Settings.SpeechOutputDeviceId
                            },
                            PlaybackDelegate = (PlaybackTrigger trigger, object tag) =>
                            {
                                switch (trigger)
                                {
                                    case PlaybackTrigger.PlaybackBegan:
                                        IsSpeaking = true;
                                        // A recording has no word events, so its whole group is
                                        // highlighted once when playback starts.
                                        if (recording != null)
                                        {
                                            HighlightTextAtRange(new BritezaRange<int>(position, speakableTokenSequence.OriginalText.GetCodePointLength()));
                                        }
                                        break;
                                    case PlaybackTrigger.PlaybackEnded:
                                        // Only the last group's PlaybackEnded clears IsSpeaking, so it
                                        // stays set between queued groups. PlaybackAborted always clears
                                        // it.
                                        if (lastSentences)
                                        {
                                            IsSpeaking = false;
                                        }
                                        break;
                                    case PlaybackTrigger.PlaybackAborted:
                                        IsSpeaking = false;
                                        break;
                                }
                            }
                        };
                        return context;
                    });
                });
                speechGroupPosition += speakableTokenSequence.OriginalText.GetCodePointLength();
            }
        }

        /// <summary>
        /// Highlights the word just spoken, but only while the message still holds the spoken text
        /// at the same offset; any other event, or a mismatch, clears the highlight.
        /// </summary>
        private void OnSpeechEvent(ISasSpeakable sasSpeakable, ISasSpeechEvent sasSpeechEvent, object userData)
        {
            var textSpeakable = userData as SpeakableTokenSequence;
            var readTextEvent = sasSpeechEvent.GetReadTextEvent();
            if (textSpeakable != null && readTextEvent.Trigger == ReadTextTrigger.Word)
            {
                var visibleTextRange = new BritezaRange<int>(textSpeakable.VisibleTextContextOffset, textSpeakable.OriginalText.GetCodePointLength());
                // Maps the word's range in the replaced, spoken text back to the original text.
                var textRange = textSpeakable.GetRangeInOriginalTextForRangeInReplacedText(new BritezaRange<int>(readTextEvent.TextOffset, readTextEvent.TextLength));

                UpdateSecondaryDisplayHighlightTextRange(textRange);

                // Clamps the sequence's span to the current message so a shorter, edited message
                // does not index past its end.
                var coreTextRange = visibleTextRange.Intersect(new BritezaRange<int>(0, Text.GetCodePointLength()));
                if (!coreTextRange.IsEmpty())
                {
                    var textStr = Text.GetCharacters().Skip(coreTextRange.Location).Take(coreTextRange.Length).Combine("");
                    // Takes the original text from its start up to the end of the current word.
                    var textPart = textSpeakable.GetRangeInOriginalTextForRangeInReplacedText(new BritezaRange<int>(0, readTextEvent.TextOffset + readTextEvent.TextLength));
                    var textPartStr = textSpeakable.OriginalText.GetCharacters().Skip(textPart.Location).Take(textPart.Length).Combine("");
                    // A prefix match confirms the message still contains the spoken text up to
                    // this word; if the text was edited since speaking began, the word is not
                    // highlighted at a wrong place.
                    if (textStr.StartsWith(textPartStr))
                    {
                        var highlightRange = textRange.Offset(textSpeakable.VisibleTextContextOffset);
                        HighlightTextAtRange(highlightRange);
                        return;
                    }
                }
            }

            // Also reached for every non-word event and for userData that is not a
            // SpeakableTokenSequence.
            ClearHighlight();
        }
    }
}
