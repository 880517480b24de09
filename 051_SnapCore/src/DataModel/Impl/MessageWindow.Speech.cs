/*
 * Turns a character range of the message into queued speech, and keeps the tokens and derived
 * state of the message in step after edits. SpeakTextAtRange trims the sentences that the range
 * touches down to the exact selection. It groups them by language model and splits each group at
 * recorded-audio attachments with SplitOnRecordings, then queues one playback context per chunk on
 * the default sequencer. Its playback callbacks drive IsSpeaking, highlighting and listener
 * notifications. ApplyGrammarUpdatesToLastSentence uses RemoveLastSymbolTokens to detach the last
 * sentence with its symbol tokens, rebuilds both through the language model's grammar updater and
 * appends them again. OnUpdateTokens and ResetWordPredictionInfo refresh observers and
 * word-prediction context from _sentences and the caret.
 */
namespace Snap.Core.DataModel.Impl
{
    using Snap.Core.Common;
    using Snap.Core.EntityModel;
    using Snap.Core.EntityModel.PronunciationExceptions.Replacement;
    using Snap.Core.LanguageModel;
    using Snap.Core.ProductManagement.Snap;
    using Snap.Core.Services;
    using Snap.Core.Tts;
    using Snap.Core.Utilities;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Briteza.Access;
    using Briteza.DataStructures;
    using Briteza.LanguageModel.Core;
    using Briteza.Sas;
    using Snap.Core.Storage;

    public sealed partial class MessageWindow : IMessageWindow, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns false without queuing anything when the range touches no sentence. Otherwise it
        /// returns whatever TryUseProduct returns. Playback is only queued here, so the method
        /// returns before any audio has been heard.
        /// </summary>
        private bool SpeakTextAtRange(BritezaRange<int> characterRange, bool notifyListeners, Action<IReadOnlyList<IWordToken>> willSpeakAction = null)
        {
            // Moves an absolute offset back over the token's leading whitespace, so the offset
            // points where that whitespace begins. For example, offset 10 with two leading spaces
            // gives 8.
            int OffsetContextForLeadingWhitespace(int currentOffset, IWordToken token)
            {
                return currentOffset -= token.GetWhitespace(WhitespaceEdge.Leading).Sum(ep => ep.Value.GetCodePointLength());
            }
            // SelectRange yields every whole sentence the range touches, plus the absolute range
            // and text of those full sentences. The trimming below uses these to cut the selection
            // back out.
            var sentencesToSpeak = _sentences.SelectRange(characterRange, out BritezaRange<int> rangeOfFullSentences, out var fullSentencesText);
            if (sentencesToSpeak.Count == 0)
            {
                return false;
            }
            // Example: full sentences start at 100 and are 50 code points long, and the selection
            // is at 105 with length 30. That gives an offset of 5 into the first sentence, and 50
            // - (30 + 5) = 15 code points after the selection end.
            var offsetFromFirstSentence = characterRange.Location - rangeOfFullSentences.Location;
            var charsBetweenSelectionEndAndSentenceEnd = fullSentencesText.GetCodePointLength() - (characterRange.Length + offsetFromFirstSentence);
            int contextOffset;
            if (sentencesToSpeak.Count != 1)
            {
                // Trim the start of the first sentence to start at the correct location
                var firstSentence = sentencesToSpeak.First();
                // A range over the whole first sentence, with the leading offsetFromFirstSentence
                // code points cut off. Only the first sentence loses its head.
                var rangeToTrimIntoFirstSentence = new BritezaRange<int>(0, firstSentence.Text.GetCodePointLength()).TrimHead(offsetFromFirstSentence);
                // extraOffsetInFirstSentence gives where the selected words start inside the
                // sentence. Added to the full range's location, it gives the absolute start of the
                // spoken text.
                var words = firstSentence.SelectRange(rangeToTrimIntoFirstSentence, out var extraOffsetInFirstSentence, out var _);
                var firstSentenceReplacement = new SentenceToken(firstSentence.LanguageModel, words, false);
                sentencesToSpeak.RemoveAt(0);
                sentencesToSpeak.Insert(0, firstSentenceReplacement);

                // Trim the end of the last sentence to end at the correct location
                var lastSentence = sentencesToSpeak.Last();
                // Only the last sentence loses its tail. Sentences in the middle are spoken whole.
                var rangeToTrimIntoLastSentence = new BritezaRange<int>(0, lastSentence.Text.GetCodePointLength()).TrimTail(charsBetweenSelectionEndAndSentenceEnd);
                var words2 = lastSentence.SelectRange(rangeToTrimIntoLastSentence, out var extraOffsetInLastSentence, out var _);
                var lastSentenceReplacement = new SentenceToken(lastSentence.LanguageModel, words2, false);
                sentencesToSpeak.RemoveAt(sentencesToSpeak.Count - 1);
                sentencesToSpeak.Add(lastSentenceReplacement);
                // The context offset is the absolute start of the first kept word, pulled back
                // over its leading whitespace. Chunk positions passed to the speakable sequences
                // are counted from here.
                contextOffset = OffsetContextForLeadingWhitespace(rangeOfFullSentences.Location + extraOffsetInFirstSentence.Location, firstSentenceReplacement.First());
            }
            else if (offsetFromFirstSentence == 0 && charsBetweenSelectionEndAndSentenceEnd == 0)
            {
                // The selection covers exactly one whole sentence, so nothing needs trimming and
                // its start is the context offset.
                contextOffset = rangeOfFullSentences.Location;
            }
            else
            {
                // One sentence is partly selected, so both its head and its tail are trimmed from
                // a single range.
                var firstSentence = sentencesToSpeak.First();
                var rangeToTrimIntoSentence = new BritezaRange<int>(0, firstSentence.Text.GetCodePointLength())
                    .TrimHead(offsetFromFirstSentence)
                    .TrimTail(charsBetweenSelectionEndAndSentenceEnd);
                var words = firstSentence.SelectRange(rangeToTrimIntoSentence, out var extraOffset, out var _);
                var replacement = new SentenceToken(firstSentence.LanguageModel, words, false);
                sentencesToSpeak = new List<SentenceToken> { replacement };
                contextOffset = OffsetContextForLeadingWhitespace(rangeOfFullSentences.Location + extraOffset.Location, replacement.First());
            }
            // All speech work runs inside the product-usage callback. The boolean from
            // TryUseProduct becomes this method's result.
            return SnapProductManager.TryUseProduct(SnapProduct.Speaking, () =>
            {
                // Queues a context that only carries the halt mode, ahead of every chunk. It is
                // HaltMode.All when the user's SpeechInterruptsSpeech setting is on, and None
                // otherwise.
                SasHelper.Play(SnapSas.DefaultSequencer, (context, user) => new PlaybackContext
                {
                    HaltMode = user.Settings.SpeechInterruptsSpeech
                        ? HaltMode.All
                        : HaltMode.None,
                });

                // The enumerator is driven by hand so that each pass can look one group ahead. The
                // first MoveNext is not checked: the earlier count check guarantees at least one
                // sentence to group.
                using (var languageModelGroups = sentencesToSpeak.SequentiallyGroupByLanguageModel().GetEnumerator())
                {
                    languageModelGroups.MoveNext();
                    var languageModelGroup = languageModelGroups.Current;
                    var firstLanguage = true;
                    while (true)
                    {
                        // nextGroup is null on the last group. That null marks the final chunk and
                        // ends the loop.
                        var nextGroup = languageModelGroups.MoveNext() ? languageModelGroups.Current : null;
                        var languageModel = languageModelGroup.Key;
                        var currentSpeechVoice = _ownerPageSet.User.SpeechVoices[languageModel.Name];
                        // Counts the code points already assigned to earlier chunks of this
                        // language group. Each chunk's absolute position is contextOffset plus
                        // this count.
                        var tokensInThisVoiceSoFar = 0;
                        var recordingChunks = SplitOnRecordings(languageModelGroup);
                        for (int i = 0; i < recordingChunks.Count; i++)
                        {
                            var tokensInChunk = recordingChunks[i].Item2;
                            var recordingToPlay = recordingChunks[i].Item1;
                            // True only for the last chunk of the last group. Only that chunk's
                            // PlaybackEnded clears IsSpeaking and sends the end notifications.
                            var lastLanguage = i == recordingChunks.Count - 1 && nextGroup == null;
                            // Example: contextOffset 40, and the first chunk is 12 code points
                            // followed by a 1-character separator. The first chunk's position is
                            // 40 and the second chunk's is 53.
                            var position = contextOffset + tokensInThisVoiceSoFar;
                            var replacementContext = currentSpeechVoice.CreatePronunciationReplacementContext(PronunciationReplacementOrigination.Standard);
                            // The sequence gets the chunk's words, their absolute position, the
                            // voice's pronunciation replacement lookup and the voice language.
                            var speakableTokenSequence = SpeakableTokenSequence.Factory(tokensInChunk.ToList(), position, replacementContext.GetPronunciationForWord, currentSpeechVoice.Info.Language);

                            // Built here so that the PlaybackBegan handler can push this chunk's
                            // text to the secondary display.
                            var chunkParser = new SentenceTokenSequenceParser(tokensInChunk.SplitText());

                            // Calculate actual separator between chunks
                            var tailLength = 0;
                            // The separator between this chunk's last sentence and the next
                            // chunk's first sentence counts toward this chunk. That keeps the
                            // positions of later chunks aligned with the text. The last chunk of a
                            // group adds nothing here.
                            if (i != recordingChunks.Count - 1)
                            {
                                tailLength = tokensInChunk.Last().GetSeparator(recordingChunks[i + 1].Item2.First()).Length;
                            }

                            if (i != 0)
                            {
                                var headLength = recordingChunks[i - 1].Item2.Last().GetSeparator(tokensInChunk.First()).Length;
                            }

                            // Advances past this chunk's original text and its trailing separator,
                            // so the next chunk's position follows on.
                            tokensInThisVoiceSoFar += speakableTokenSequence.OriginalText.GetCodePointLength() + tailLength;

                            var recorded = recordingToPlay != null;
                            // Called when the chunk is queued, not when it starts playing. It
                            // receives the chunk's original tokens.
                            willSpeakAction?.Invoke(speakableTokenSequence.OriginalTokens);
                            // The context factory receives the sequencer context and the user. It
                            // captures locals declared inside the loop body, so each queued chunk
                            // keeps its own recording, position, parser and flags.
                            SasHelper.Play(SnapSas.DefaultSequencer, (context, user) =>
                            {
                                var accessMethod = _ownerPageSet?.User?.AccessMethod;
                                if (notifyListeners && accessMethod != null)
                                {
                                    accessMethod.OnScreenModelNotification(ScreenModelNotification.SpeechStarted, null);
                                }

                                // A chunk with a recording plays the attached audio data. Any
                                // other chunk is synthesized with the current voice's rate, pitch
                                // and the user's volume for that voice, and reports through
                                // OnSpeechEvent.
                                var playbackContext = new PlaybackContext
                                {
                                    PlaybackMode = PlaybackMode.Mix,
                                    Token = recorded
                                        ? (ISasToken)new AudioDataToken
                                        {
                                            AudioData = recordingToPlay.Data,
                                            PlaybackDeviceId = user.Settings.SpeechOutputDeviceId,
                                        }
                                        : new SpeechToken
                                        {
                                            PlaybackDeviceId = user.Settings.SpeechOutputDeviceId,
                                            Speakable = speakableTokenSequence,
                                            Voice = currentSpeechVoice.Info.ToSasVoiceInfo(),
                                            Rate = currentSpeechVoice.Rate,
                                            Pitch = currentSpeechVoice.Pitch,
                                            Volume = user.GetVolume(currentSpeechVoice),
                                            SpeechCallback = OnSpeechEvent,
                                            Tag = speakableTokenSequence,
                                        },
                                    PlaybackDelegate = (trigger, tag) =>
                                    {
                                        // On PlaybackBegan the display text is updated and
                                        // IsSpeaking is raised. A recorded chunk sets no
                                        // SpeechCallback, so its whole range, trailing separator
                                        // included, is highlighted at once.
                                        if (trigger == PlaybackTrigger.PlaybackBegan)
                                        {
                                            if (notifyListeners)
                                            {
                                                SecondaryDisplayController.UpdateSpeakingText(chunkParser).FireAndForget(_logger);
                                            }
                                            if (firstLanguage)
                                            {
                                                IsSpeaking = true;
                                            }

                                            if (recorded)
                                            {
                                                HighlightTextAtRange(new BritezaRange<int>(position, speakableTokenSequence.OriginalText.GetCodePointLength() + tailLength));
                                            }
                                        }
                                        else if (trigger == PlaybackTrigger.PlaybackEnded)
                                        {
                                            // Chunks other than the final one end silently, so
                                            // IsSpeaking stays true between chunks.
                                            if (lastLanguage)
                                            {
                                                IsSpeaking = false;
                                                if (notifyListeners)
                                                {
                                                    SecondaryDisplayController.SpeakingFinished().FireAndForget(_logger);
                                                    accessMethod?.OnScreenModelNotification(ScreenModelNotification.SpeechEnded, null);
                                                }
                                            }
                                        }
                                        else if (trigger == PlaybackTrigger.PlaybackAborted)
                                        {
                                            // An abort on any chunk clears IsSpeaking and notifies
                                            // listeners, whatever its position in the sequence.
                                            IsSpeaking = false;
                                            if (notifyListeners)
                                            {
                                                SecondaryDisplayController.SpeakingFinished().FireAndForget(_logger);
                                                accessMethod?.OnScreenModelNotification(ScreenModelNotification.SpeechEnded, null);
                                            }
                                        }
                                    },
                                };

                                return playbackContext;
                            });
                        }

                        if (nextGroup == null)
                        {
                            return;
                        }

                        // Moves the context offset past this group's text and the separator before
                        // the next group. Positions in the next voice then continue from where
                        // this group stopped.
                        var separatorString = languageModelGroup.Last().GetSeparator(nextGroup.First());
                        contextOffset += tokensInThisVoiceSoFar + separatorString.Length;
                        languageModelGroup = nextGroup;
                    }
                }
            });
        }

        /// <summary>
        /// Splits sentences into chunks in the original order. Item1 is the recording to play, or
        /// null for text to synthesize; Item2 is the sentences the chunk covers. A word whose
        /// attachment is flagged Start opens a recording span, and a word flagged End closes it.
        /// Every rebuilt sentence uses the first sentence's language model. Empty input gives an
        /// empty list.
        /// </summary>
        public static List<Tuple<IBritezaSound, List<SentenceToken>>> SplitOnRecordings(IEnumerable<SentenceToken> sentenceTokens)
        {
            var chunks = new List<Tuple<IBritezaSound, List<SentenceToken>>>();
            var ongoingWordTokenBatch = new List<IWordToken>();
            var ongoingSentenceTokenBatch = new List<SentenceToken>();
            var language = sentenceTokens.FirstOrDefault()?.LanguageModel;
            // Non-null only while inside an open recording span. It stays set across sentence
            // boundaries until a word flagged End is seen.
            AudioAttachment recordingToPlayInNextChunk = null;
            foreach (var sentenceToken in sentenceTokens)
            {
                foreach (var wordToken in sentenceToken)
                {
                    var attachment = wordToken.GetAudioAttachment();
                    if (attachment != null)
                    {
                        // End ongoing batches
                        if (attachment.Position.HasFlag(AudioAttachmentPosition.Start))
                        {
                            // A Start flag closes off the pending plain text first, so the text
                            // before the recording becomes its own chunk.
                            if (ongoingWordTokenBatch.Count > 0)
                            {
                                ongoingSentenceTokenBatch.Add(new SentenceToken(language, new List<IWordToken>(ongoingWordTokenBatch), false));
                                ongoingWordTokenBatch.Clear();
                            }

                            if (ongoingSentenceTokenBatch.Count > 0)
                            {
                                // This pairs the pending sentences with any recording still open
                                // from an earlier Start that had no End.
                                chunks.Add(new Tuple<IBritezaSound, List<SentenceToken>>(recordingToPlayInNextChunk?.Value, new List<SentenceToken>(ongoingSentenceTokenBatch)));
                                ongoingSentenceTokenBatch.Clear();
                            }

                            recordingToPlayInNextChunk = new AudioAttachment(attachment.Value, attachment.Position);
                        }

                        ongoingWordTokenBatch.Add(wordToken);
                        // A word flagged both Start and End forms a one-word recording chunk.
                        // Example: in "a b c" with only b flagged both, the chunks are "a" (null),
                        // "b" (recording) and "c" (null).
                        if (attachment.Position.HasFlag(AudioAttachmentPosition.End))
                        {
                            ongoingSentenceTokenBatch.Add(new SentenceToken(language, new List<IWordToken>(ongoingWordTokenBatch), false));
                            chunks.Add(new Tuple<IBritezaSound, List<SentenceToken>>(recordingToPlayInNextChunk?.Value, new List<SentenceToken>(ongoingSentenceTokenBatch)));
                            ongoingWordTokenBatch.Clear();
                            ongoingSentenceTokenBatch.Clear();
                            recordingToPlayInNextChunk = null;
                        }
                    }
                    else
                    {
                        ongoingWordTokenBatch.Add(wordToken);
                    }
                }

                // End the ongoing sentence batch if we're not in the middle of a recording string
                if (recordingToPlayInNextChunk == null
                    && ongoingWordTokenBatch.Count > 0)
                {
                    // Inside an open recording span, words keep collecting across sentences. A
                    // recording that spans two sentences therefore ends up as a single rebuilt
                    // SentenceToken.
                    ongoingSentenceTokenBatch.Add(new SentenceToken(language, new List<IWordToken>(ongoingWordTokenBatch), false));
                    ongoingWordTokenBatch.Clear();
                }
            }

            // Whatever is left becomes the final chunk. If a Start was never matched by an End,
            // this final chunk still carries that recording.
            if (ongoingWordTokenBatch.Count > 0)
            {
                ongoingSentenceTokenBatch.Add(new SentenceToken(language, new List<IWordToken>(ongoingWordTokenBatch), false));
            }

            if (ongoingSentenceTokenBatch.Count > 0)
            {
                chunks.Add(new Tuple<IBritezaSound, List<SentenceToken>>(recordingToPlayInNextChunk?.Value, new List<SentenceToken>(ongoingSentenceTokenBatch)));
            }

            return chunks;
        }

        /// <summary>
        /// Walks backward through _symbolTokens, subtracting each one's word count until
        /// nWordTokens words are covered. This needs at least that many words in total. Example:
        /// counts [2,3,1] with nWordTokens 3 remove the last two symbol tokens, and extraRemoved is
        /// 1. That is the leading word of the earliest removed symbol token, which lies before the
        /// requested words.
        /// </summary>
        private IReadOnlyList<SymbolToken> RemoveLastSymbolTokens(int nWordTokens, out int extraRemoved)
        {
            var i = _symbolTokens.Count - 1;
            while (nWordTokens > 0)
            {
                nWordTokens -= _symbolTokens[i].Count;
                i--;
            }

            extraRemoved = -nWordTokens;
            var symbolTokensToRemove = _symbolTokens.Count - 1 - i;
            return _symbolTokens.RemoveLast(symbolTokensToRemove);
        }
        /// <summary>
        /// Returns true when any word was replaced by different tokens or deleted. rangeOfInterest
        /// is measured in word indices within the last sentence, and it is shifted or resized to
        /// follow inserted and deleted words.
        /// </summary>
        private bool ApplyGrammarUpdatesToLastSentence(ref BritezaRange<int> rangeOfInterest)
        {
            var changed = false;
            var lastSentence = _sentences.LastOrDefault();
            // A missing or empty last sentence leaves everything untouched and returns false.
            if (lastSentence?.FirstOrDefault() == null)
            {
                return changed;
            }

            var grammarUpdater = lastSentence.LanguageModel.GetGrammarUpdater(lastSentence);
            if (grammarUpdater == null)
            {
                return changed;
            }

            // Attribute ranges are captured before the sentence is removed, so they can be applied
            // again to the rebuilt sentence.
            var rangesOfAttributes = lastSentence.GetTextRangesForAttributes(TextAttribute.All).ToList();
            // removed starts as the number of words of the first detached symbol token that come
            // before the last sentence. Those words are skipped by the update loop below.
            var symbolTokens = RemoveLastSymbolTokens(lastSentence.Count, out var removed);
            var sentences = _sentences.RemoveLast(1).First();
            var newSymbolTokens = new List<SymbolToken>();
            var newSentence = new SentenceToken(lastSentence.LanguageModel, null, true);
            var initialRangeOfInterest = rangeOfInterest;
            var n = 0;
            // The rebuilt first symbol token is seeded with those earlier words, so the words
            // outside this sentence survive the rebuild.
            var wordTokens = symbolTokens.First().Take(removed).ToList();
            foreach (var symbolToken in symbolTokens)
            {
                // removed is an index into the current symbol token. It starts past the
                // carried-over words for the first symbol token and at 0 for the rest, while n
                // indexes words of the removed sentence.
                while (removed < symbolToken.Count)
                {
                    var wordToken = sentences[n];
                    var grammarUpdate = grammarUpdater(wordToken);

                    // null: delete token, pick another
                    if (grammarUpdate == null)
                    {
                        // A null update keeps the original word unchanged, both in the symbol
                        // token and in the new sentence.
                        wordTokens.Add(wordToken);
                        newSentence.Append(wordToken);
                    }
                    // one or more tokens; we're done
                    else if (grammarUpdate.Count > 0)
                    {
                        // Copy any leading or trailing token
                        grammarUpdate.First().CopyWhitespace(wordToken, WhitespaceEdge.Leading);
                        grammarUpdate.Last().CopyWhitespace(wordToken, WhitespaceEdge.Trailing);

                        // Changed so we need to notify
                        changed = true;

                        wordTokens.AddRange(grammarUpdate);
                        newSentence.Append(grammarUpdate);

                        // token created => update range of interest if changed
                        var delta = grammarUpdate.Count - 1;
                        // Case checks use the range as it was on entry, so several updates are all
                        // measured against the original word indices. Example: range (4,2) and a
                        // word at n=1 becomes three tokens, so delta is 2 and the range becomes
                        // (6,2).
                        if (delta > 0)
                        {
                            // CASE ONE: we're left of the current range of interest => bump up
                            if (n < initialRangeOfInterest.Location)
                            {
                                rangeOfInterest = new BritezaRange<int>(rangeOfInterest.Location + delta, rangeOfInterest.Length);
                            }
                            // CASE TWO: we're inside the range of interest => extend
                            else if (n < initialRangeOfInterest.Location + initialRangeOfInterest.Length)
                            {
                                rangeOfInterest = new BritezaRange<int>(rangeOfInterest.Location, rangeOfInterest.Length + delta);
                            }
                        }
                    }
                    // token was deleted => update range of interest if changed
                    else
                    {
                        // Changed so we need to notify
                        changed = true;

                        // CASE ONE: we're left of the current range of interest => shift down
                        if (n < initialRangeOfInterest.Location)
                        {
                            // Example: range (4,2) and the word at n=1 is deleted, so the range
                            // becomes (3,2). Deleting the word at n=4 instead gives (4,1).
                            rangeOfInterest = new BritezaRange<int>(rangeOfInterest.Location - 1, rangeOfInterest.Length);
                        }
                        // CASE TWO: we're inside the range of interest => shorten
                        else if (n < initialRangeOfInterest.Location + initialRangeOfInterest.Length)
                        {
                            rangeOfInterest = new BritezaRange<int>(rangeOfInterest.Location, rangeOfInterest.Length - 1);
                        }
                    }

                    removed++;
                    n++;
                }

                // A symbol token keeps its image and AutoSymbolated flag. It is dropped when every
                // one of its words was deleted.
                if (wordTokens.Count > 0)
                {
                    newSymbolTokens.Add(new SymbolToken(symbolToken.LanguageModel, symbolToken.Image, wordTokens, symbolToken.AutoSymbolated));
                    wordTokens = new List<IWordToken>();
                }

                removed = 0;
            }

            // The rebuilt symbol tokens and sentence are appended only when the sentence still has
            // words.
            if (newSentence.Count > 0)
            {
                // Restore original attributes as best we can after grammar update
                foreach (var rangeOfAttribute in rangesOfAttributes)
                {
                    var (attribute, range) = rangeOfAttribute;
                    newSentence.SetAttributesForTextRange(range, attribute);
                }

                _symbolTokens.Append(newSymbolTokens);
                _sentences.Append(newSentence);
            }

            return changed;
        }
        /// <summary>
        /// Skipped entirely while a caret operation is in progress. Otherwise it refreshes the
        /// observable symbol tokens, raises TextContents, takes the grammar culture from the first
        /// sentence and pushes the full text to the secondary display.
        /// </summary>
        private void OnUpdateTokens()
        {
            if (_caretOperationInProgress)
            {
                return;
            }

            _observableSymbolTokens.Update();
            this.SafeRaisePropertyChanged("TextContents");
            GrammarCultureInfo = _sentences.FirstOrDefault()?.LanguageModel?.CultureInfo;
            SecondaryDisplayController.UpdateText(new SentenceTokenSequenceParser(_sentences.SplitText())).FireAndForget(_logger);
        }
        /// <summary>
        /// Produces the prediction context (the text before the word), the partial word and the
        /// separator. The result is Empty when there is no sentence, when the sentence is already
        /// complete, or when a clear is pending.
        /// </summary>
        private void ResetWordPredictionInfo()
        {
            var (caretSbegin, _) = GetTokenPositionsForTextCaret();

            SentenceToken sentence;
            IEnumerable<IWordToken> tokens;
            int sentenceIndex;
            TokenPosition caretStart;
            // selected text?
            if (caretSbegin.HasValue)
            {
                caretStart = caretSbegin.Value;
                sentenceIndex = caretStart.SentenceIndex;
                sentence = _sentences[sentenceIndex];
                var splitIndex = caretStart.SplitIndex;
                // A caret split inside a token leaves that token out of the words checked for
                // completeness; a split at or past its end includes it. Example: in "hello", split
                // 3 takes TokenIndex words and split 5 takes TokenIndex + 1.
                var previousTokenCount = splitIndex < sentence[caretStart.TokenIndex].Text.GetCodePointLength()
                    ? caretStart.TokenIndex
                    : caretStart.TokenIndex + 1;

                tokens = sentence.Take(previousTokenCount);
            }
            else
            {
                sentenceIndex = _sentences.Count - 1;
                sentence = _sentences.LastOrDefault();
                tokens = sentence;
            }

            // Terminating punctuation?
            if (sentence == null || sentence.LanguageModel.IsCompleteSentence(tokens, null) || _clearOnNextInsert && ClearOnInsertAfterSpeaking)
            {
                // Because && binds tighter than ||, the clear case needs both _clearOnNextInsert
                // and ClearOnInsertAfterSpeaking.
                WordPredictionInfo = Impl.WordPredictionInfo.Empty;
                return;
            }

            if (!caretSbegin.HasValue)
            {
                // No caret position: the whole last sentence is the context and there is no partial word.
                WordPredictionInfo = new WordPredictionInfo(sentence.Text.GetCharacters().Combine(""), string.Empty, sentence.LanguageModel.UnboundTokenSeparator);
                return;
            }

            var caretPosition = caretSbegin.Value;
            // The caret is measured from the lower of its two ordered indices.
            int insertionPoint = _caret.GetOrderedIndices().Item1;

            var unboundSeparator = sentence.LanguageModel.UnboundTokenSeparator;
            // Absolute text offset of the caret's sentence, 0 for the first one. It turns the
            // token's sentence-relative range into an absolute range.
            var startOffset = sentenceIndex == 0 ? 0 : _sentences.GetRangeInTextForTokenAtIndex(sentenceIndex).Location;
            BritezaRange<int> rangeInTextForToken = sentence.GetRangeInTextForTokenAtIndex(caretPosition.TokenIndex);
            var rangeInTextForSentence = rangeInTextForToken.Offset(startOffset);
            // Both ends are inclusive. Example: a token at 10 with length 5 gives caretAtEnd for
            // insertion points 10 through 15.
            bool caretAtEnd = insertionPoint >= rangeInTextForSentence.Location
                && !(insertionPoint > rangeInTextForSentence.Location + rangeInTextForSentence.Length);
            var unboundSeparatorIsBlank = unboundSeparator.Equals(" ", StringComparison.Ordinal);
            // While a word is being edited, or the caret sits on a token and words are separated
            // by a single space, the token's first SplitIndex characters are the partial word. The
            // text before the token is the context.
            if (_wordIsCurrentlyBeingEdited || caretAtEnd && unboundSeparatorIsBlank)
            {
                var wordSoFar = sentence.Text.GetCharacters().Take(rangeInTextForToken.Location).Combine("");
                var wordWholeToken = sentence.Text.GetCharacters().Skip(rangeInTextForToken.Location).Take(caretPosition.SplitIndex).Combine("");
                WordPredictionInfo = new WordPredictionInfo(wordSoFar, wordWholeToken, unboundSeparator);
                return;
            }

            // Otherwise everything up to the caret split is context, and there is no partial word.
            WordPredictionInfo = new WordPredictionInfo(sentence.Text.GetCharacters().Take(rangeInTextForToken.Location + caretPosition.SplitIndex).Combine(""), string.Empty, unboundSeparator);
        }
    }
}
