using System;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.LanguageModel;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;

namespace Snap.Core.DataModel.Impl
{
    public sealed partial class MessageWindow : IMessageWindow
    {
        // Get (and/or create) inflector for manual symbolation.
        private CompositeInflector GetOrCreateGetManualInflectorGroup(ILanguageModel languageModel)
        {
            // One inflector is kept per language model and reused on later calls.
            if (!_manualInflectorGroups.TryGetValue(languageModel, out var clusteredInflectorGroup))
            {
                clusteredInflectorGroup = new CompositeInflector(languageModel);
                _manualInflectorGroups[languageModel] = clusteredInflectorGroup;
            }

            return clusteredInflectorGroup;
        }

        /// <summary>
        /// modifyDelegate is provided with the IWordTokens of the SentenceToken corresponding to the last
        /// SentenceToken in _sentences, and all the IWordTokens preceding them in the same SentenceToken,
        /// which correspond exactly to those of the SymbolToken corresponding to the last SymbolTokenX in _symbolTokens
        ///
        /// Returns the range in Text of the new IWordTokens that are generated.
        /// </summary>
        private BritezaRange<int> ModifyLastBoundWordTokens(ModifyBoundWordTokensDelegate modifyDelegate,
            TokenBinding tokenBindingMask = TokenBinding.All)
        {
            // An empty message is not an inconsistency, so it returns an empty range at 0.
            var symbolToken = _symbolTokens.LastOrDefault();
            if (symbolToken == null)
            {
                return new BritezaRange<int>(0, 0);
            }

            if (symbolToken.Count == 0)
            {
                HandleInternalInconsistency(
                    "Message Window inconsistency: Symbol tokens should always hav at least 1 IWordToken");
                return default(BritezaRange<int>);
            }

            var sentenceToken = _sentences.LastOrDefault();
            if (sentenceToken == null)
            {
                HandleInternalInconsistency("Message Window inconsistency: SymbolToken exists with no SentenceTokens");
                return default(BritezaRange<int>);
            }

            // Both tokens must share the same language model instance, not just an equal one.
            if (!ReferenceEquals(symbolToken.LanguageModel, sentenceToken.LanguageModel))
            {
                HandleInternalInconsistency(
                    "Message Window inconsistency: SymbolToken and last SentenceToken do not have the same ILanguageModel");
                return default(BritezaRange<int>);
            }

            var languageModel = symbolToken.LanguageModel;
            var lastSymbolBindingWordTokens = symbolToken.GetLastBound(tokenBindingMask);
            var lastSentenceBindingWordTokens = sentenceToken.GetLastBound(tokenBindingMask);
            // The symbol's last bound words must be the same objects, in the same order, as the
            // sentence's last bound words.
            if (!lastSymbolBindingWordTokens.SequenceEqual(lastSentenceBindingWordTokens))
            {
                HandleInternalInconsistency(
                    "Message Window inconsistency: The last IWordTokens of the last SentenceTokens are not the same as the last SymbolToken's IWordTokens");
                return default(BritezaRange<int>);
            }

            // These are the sentence's words before the bound ones, given to the delegate as
            // context.
            var precedingWordTokens =
                sentenceToken.Take(sentenceToken.Count - lastSentenceBindingWordTokens.Count);

            bool doAutosymbolate;
            // PERFROM ANY REQUESTED TOKEN OPERATION, CAPTURING NEW WORD TOKENS and FIXUP ANY ERRORS
            var remainingSymbolState = languageModel;
            var generatedWordTokens = modifyDelegate.Invoke(lastSymbolBindingWordTokens, precedingWordTokens,
                ref remainingSymbolState,
                out doAutosymbolate);
            // A null result means nothing was generated. Returning here, before any removal,
            // leaves the sentences and symbol tokens untouched.
            if (generatedWordTokens == null)
            {
                return new BritezaRange<int>(0, 0);
            }

            // REMOVE LAST SENTENCE TOKEN
            RemoveAudioAttachments(sentenceToken);
            _symbolTokens.RemoveLast(1);
            var newTokensList = new List<IWordToken>();

            // A symbol token can span several sentences, so whole sentences are popped from the
            // end until at least symbolToken.Count words are collected. Inserting at index 0 keeps
            // the popped words in their original order.
            while (newTokensList.Count < symbolToken.Count)
            {
                if (_sentences.Count == 0)
                {
                    HandleInternalInconsistency("Message Window inconsistency: Sentences list is empty");
                    return default(BritezaRange<int>);
                }

                newTokensList.InsertRange(0, _sentences.Last());
                if (!ReferenceEquals(_sentences.Last().LanguageModel, symbolToken.LanguageModel))
                {
                    HandleInternalInconsistency(
                        "Message Window inconsistency: Removed SentenceTokens do not have the same ILanguageModel as the last symbol token");
                    return default(BritezaRange<int>);
                }

                _sentences.RemoveLast(1);
            }

            // Words popped from the first sentence that come before the symbol are put back as a
            // sentence of their own, using their original language model. For example, with a
            // 3-word symbol and 5 popped words, 2 are re-appended and 3 remain.
            var precedingTokensCount = newTokensList.Count - symbolToken.Count;
            if (precedingTokensCount > 0)
            {
                _sentences.Append(newTokensList.Take(precedingTokensCount), languageModel, true);
                newTokensList.RemoveRange(0, precedingTokensCount);
            }

            // sanity check: new list matches symbolToken.Contents
            if (!symbolToken.SequenceEqual(newTokensList))
            {
                HandleInternalInconsistency(
                    "Message Window inconsistency: LastSymbolToken is is not the same as removed sentence word tokens");
                return default(BritezaRange<int>);
            }

            // RemoveLastBound changes symbolToken itself. The same number of words is trimmed from
            // the end of newTokensList, leaving only the symbol's unbound leading words to combine
            // with the generated ones.
            var removedTokens = symbolToken.RemoveLastBound(tokenBindingMask);
            newTokensList.RemoveRange(newTokensList.Count - removedTokens.Count, removedTokens.Count);

            // INSERT the last tokens (newTokensList) into the last SentenceTokens, and add the
            // new symbol to the last symbolToken
            var newAllTokensList = newTokensList.Concat(generatedWordTokens).ToList();
            if (newAllTokensList.Count > 0)
            {
                // Auto-symbolation runs only when the delegate asks for it and the batch is under
                // the limit. Otherwise the words are reinserted under the original symbol's image.
                if (doAutosymbolate && newAllTokensList.Count < MaxAutoSymbolateTokensAtOnce)
                {
                    InsertTokens(newAllTokensList, remainingSymbolState, autoSymbolate: true);
                }
                else
                {
                    InsertTokens(newAllTokensList, remainingSymbolState, symbolToken.Image);
                }
            }

            return GetRangeInTextContentsForLastWordTokens(generatedWordTokens.Count);
        }

        /// <summary>
        /// Given tokens length and location in the message windows, retrieve the range required to get the tokens text
        /// with respect to Text's code point length.
        /// </summary>
        private BritezaRange<int> GetRangeInTextContentsForLastWordTokens(int nWordTokens)
        {
            // A count of zero gives an empty range at the end of Text.
            if (nWordTokens <= 0)
            {
                return new BritezaRange<int>(_sentences.Text.GetCodePointLength(), 0);
            }

            var i = _sentences.Count - 1;
            var j = 0;
            // This walks back across sentences until the remaining count fits in one. For example,
            // if the last sentence has 2 words and 3 are asked for, it moves to the previous
            // sentence with 1 left, and j becomes that sentence's last index.
            while (nWordTokens > 0)
            {
                var numTokensInSentence = _sentences[i].Count;
                if (numTokensInSentence >= nWordTokens)
                {
                    j = numTokensInSentence - nWordTokens;
                    break;
                }

                nWordTokens -= numTokensInSentence;
                i--;
            }

            // The start is the sentence's offset plus the word's offset inside that sentence. The
            // length runs to the end of Text, so it also takes in any whitespace after the last
            // word.
            var rangeInText = _sentences.GetRangeInTextForTokenAtIndex(i).Location +
                              _sentences[i].GetRangeInTextForTokenAtIndex(j).Location;
            var rangeInTextLength = _sentences.Text.GetCodePointLength() - rangeInText;
            return new BritezaRange<int>(rangeInText, rangeInTextLength);
        }

        // Given an index in the message window (Text/contents), it returns value with
        // whitespace for that index. It also returns the index of the sentence and word the
        // whitespace belongs to.
        private bool TryGetWhitespaceForCharacterIndex(int characterIndex,
            out (IWhitespace whitespace, int sentenceTokenIndex, int tokenIndex) value)
        {
            // The first sentence starts at character 0, so only later sentences need their start
            // subtracted. All indices are in code points.
            int OffsetCharacterIndexForSentenceIndex(int sentenceIndex)
            {
                if (sentenceIndex == 0)
                {
                    return characterIndex;
                }

                var rangeInText = _sentences.GetRangeInTextForTokenAtIndex(sentenceIndex);
                return characterIndex - rangeInText.Location;
            }

            value = default;

            if (_sentences.Count == 0 || characterIndex < 0 ||
                characterIndex >= _sentences.Text.GetCodePointLength())
            {
                return false;
            }

            int trailingWhitespaceTokenIndex = -1,
                leadingWhitespaceTokenIndex = -1,
                trailingSentenceTokenIndex = -1,
                leadingSentenceTokenIndex = -1;
            bool isInBlockOfWhitespace;
            var sentenceIndex =
                _sentences.GetTokenIndexForCharacterAtIndex(characterIndex, out isInBlockOfWhitespace);

            // A negative index outside whitespace means the character is past the last sentence.
            // It is treated as trailing whitespace of that sentence.
            if (sentenceIndex < 0 && !isInBlockOfWhitespace)
            {
                // we are past the last sentence
                // so treat this as whitespace after the last sentence
                sentenceIndex = _sentences.Count - 1;
                isInBlockOfWhitespace = true;
            }

            if (isInBlockOfWhitespace)
            {
                // This is whitespace before the first sentence, so only the first word's leading
                // whitespace can contain it.
                if (sentenceIndex < 0)
                {
                    leadingWhitespaceTokenIndex = 0;
                    leadingSentenceTokenIndex = 0;
                }
                else
                {
                    // This is whitespace between sentences. It is tried first as trailing
                    // whitespace of this sentence's last word, then as leading whitespace of the
                    // next sentence's first word.
                    trailingSentenceTokenIndex = sentenceIndex;
                    trailingWhitespaceTokenIndex = _sentences[trailingSentenceTokenIndex].Count - 1;
                    if (sentenceIndex < _sentences.Count - 1)
                    {
                        leadingSentenceTokenIndex = sentenceIndex + 1;
                        leadingWhitespaceTokenIndex = 0;
                    }
                }
            }
            else
            {
                trailingSentenceTokenIndex = leadingSentenceTokenIndex = sentenceIndex;
                var sentenceToken = _sentences[sentenceIndex];
                var offsetCharacterIndex = OffsetCharacterIndexForSentenceIndex(sentenceIndex);
                var tokenIndex =
                    sentenceToken.GetTokenIndexForCharacterAtIndex(offsetCharacterIndex, out isInBlockOfWhitespace);

                if (tokenIndex < 0 && !isInBlockOfWhitespace)
                {
                    // we are in whitespace which comes after the last token
                    // we don't do any action for this situation
                    // just leave whitespace on the last token as is
                    tokenIndex = sentenceToken.Count - 1;
                }

                if (isInBlockOfWhitespace)
                {
                    if (tokenIndex < 0)
                    {
                        leadingWhitespaceTokenIndex = 0;
                    }
                    else
                    {
                        trailingWhitespaceTokenIndex = tokenIndex;
                        if (tokenIndex < sentenceToken.Count - 1)
                        {
                            leadingWhitespaceTokenIndex = tokenIndex + 1;
                        }
                    }
                }
            }

            if (trailingWhitespaceTokenIndex >= 0)
            {
                var wordToken = _sentences[trailingSentenceTokenIndex][trailingWhitespaceTokenIndex];
                var rangeInText = _sentences[trailingSentenceTokenIndex]
                    .GetRangeInTextForTokenAtIndex(trailingWhitespaceTokenIndex);
                // Each whitespace entry is repeated once per code point, so a list index equals a
                // code point offset. For example, "  " followed by "\n" gives [w1, w1, w2], and
                // offset 2 maps to w2.
                var trailingWhitespacesList = wordToken.GetWhitespace(WhitespaceEdge.Trailing)
                    .SelectMany(w => Enumerable.Repeat(w, w.Value.GetCodePointLength())).ToList();
                // Trailing whitespace starts immediately after the word's text.
                var whitespaceRange = new BritezaRange<int>(rangeInText.Location + rangeInText.Length,
                    trailingWhitespacesList.Count);
                var offsetCharacterIndex = OffsetCharacterIndexForSentenceIndex(trailingSentenceTokenIndex);
                if (offsetCharacterIndex >= whitespaceRange.Location &&
                    offsetCharacterIndex < (whitespaceRange.Location + whitespaceRange.Length))
                {
                    value = (trailingWhitespacesList[offsetCharacterIndex - whitespaceRange.Location],
                            trailingSentenceTokenIndex, trailingWhitespaceTokenIndex);
                    return true;
                }
            }

            // Trailing whitespace is checked first, so an index covered by both a trailing and a
            // leading block resolves to the trailing one.
            if (leadingWhitespaceTokenIndex >= 0)
            {
                var wordToken = _sentences[leadingSentenceTokenIndex][leadingWhitespaceTokenIndex];
                var rangeInText = _sentences[leadingSentenceTokenIndex]
                    .GetRangeInTextForTokenAtIndex(leadingWhitespaceTokenIndex);
                var leadingWhitespaceList = wordToken?.GetWhitespace(WhitespaceEdge.Leading);
                var leadingWhitespacesList = leadingWhitespaceList.SelectMany(w =>
                    Enumerable.Repeat(w, w.Value.GetCodePointLength())).ToList();
                // Leading whitespace ends immediately before the word's text.
                var whitespaceRange =
                    new BritezaRange<int>(rangeInText.Location - leadingWhitespacesList.Count, leadingWhitespacesList.Count);
                var offsetCharacterIndex =
                    OffsetCharacterIndexForSentenceIndex(leadingSentenceTokenIndex);
                if (offsetCharacterIndex >= whitespaceRange.Location &&
                    offsetCharacterIndex < (whitespaceRange.Location + whitespaceRange.Length))
                {
                    value = (leadingWhitespacesList[offsetCharacterIndex - whitespaceRange.Location],
                        leadingSentenceTokenIndex, leadingWhitespaceTokenIndex);
                    return true;
                }
            }

            // The index is inside a word's text, not whitespace.
            return false;
        }

        // The whitespace just before the caret and the word that carries it, or null.
        private Tuple<IWhitespace, IWordToken> GetWhitespaceAndLastTokensAtLastCharacterIndex()
        {
            return TryGetWhitespaceForCharacterIndex(Caret.EffectiveIndex - 1, out var value)
                ? new Tuple<IWhitespace, IWordToken>(value.whitespace, _sentences[value.sentenceTokenIndex][value.tokenIndex])
                : null;
        }

        private bool TryGetTokenPositionForCharacterIndex(int characterIndex, out TokenPosition position)
        {
            position = TokenPosition.None;
            if (_sentences.Count == 0)
            {
                return false;
            }

            if (TryGetWhitespaceForCharacterIndex(characterIndex, out var data))
            {
                // Leading whitespace maps to the start of its word, offset 0. Trailing whitespace
                // maps to the end of its word, offset equal to the word's length.
                if (data.whitespace.Edge == WhitespaceEdge.Leading)
                {
                    position = TokenPosition.Factory(data.sentenceTokenIndex, data.tokenIndex, 0);
                }
                else
                {
                    var range = _sentences[data.sentenceTokenIndex].GetRangeInTextForTokenAtIndex(data.tokenIndex);
                    position = TokenPosition.Factory(data.sentenceTokenIndex, data.tokenIndex,
                        range.Length);
                }

                return true;
            }

            var sentenceIndex =
                _sentences.GetTokenIndexForCharacterAtIndex(characterIndex, out var isInBlockOfWhitespace);
            if (sentenceIndex < 0 && !isInBlockOfWhitespace)
            {
                // we are past the last sentence
                // so treat this as whitespace after the last sentence
                sentenceIndex = _sentences.Count - 1;
                isInBlockOfWhitespace = true;
            }

            if (isInBlockOfWhitespace)
            {
                if (sentenceIndex < 0)
                {
                    // This is before the first sentence, so the position is the start of the first
                    // word.
                    position = TokenPosition.Factory(0, 0, 0);
                }
                else
                {
                    // This is whitespace between sentences, so the position is the end of this
                    // sentence's last word.
                    var sentence = _sentences[sentenceIndex];
                    var tokenIndex = sentence.Count - 1;
                    var range = sentence.GetRangeInTextForTokenAtIndex(tokenIndex);
                    var wordIndex = range.Length;
                    position = TokenPosition.Factory(sentenceIndex, tokenIndex, wordIndex);
                }
            }
            else
            {
                var offsetCharacterIndex = characterIndex;
                if (sentenceIndex > 0)
                {
                    // adjust the index relative to the sentence index
                    // only if we aren't at the first sentence
                    // (the character index is always index including previous sentences)
                    var sentenceRange = _sentences.GetRangeInTextForTokenAtIndex(sentenceIndex);
                    offsetCharacterIndex = characterIndex - sentenceRange.Location;
                }

                var sentence = _sentences[sentenceIndex];
                var tokenIndex = sentence.GetTokenIndexForCharacterAtIndex(offsetCharacterIndex,
                    out isInBlockOfWhitespace);
                if (tokenIndex < 0 && !isInBlockOfWhitespace)
                {
                    // we are in whitespace which comes after the last token
                    // we don't do any action for this situation
                    // just leave whitespace on the last token as is
                    tokenIndex = sentence.Count - 1;
                    isInBlockOfWhitespace = true;
                }

                if (isInBlockOfWhitespace)
                {
                    if (tokenIndex < 0)
                    {
                        position = TokenPosition.Factory(sentenceIndex, 0, 0);
                    }
                    else
                    {
                        // "tokenIndex" will always be a valid token and we're in a block of whitespace after the token
                        // so we use the length of the token as the wordIndex (the whitespace position) at the trail/end of the word.
                        var tokenRange = sentence.GetRangeInTextForTokenAtIndex(tokenIndex);
                        var wordIndex = tokenRange.Length;
                        // ReSharper disable once PossiblyMistakenUseOfParamsMethod
                        position = TokenPosition.Factory(sentenceIndex, tokenIndex, wordIndex);
                    }
                }
                else
                {
                    var tokenRange = sentence.GetRangeInTextForTokenAtIndex(tokenIndex);
                    // The character is inside a word, so the offset is taken relative to that
                    // word's start.
                    var wordIndex = offsetCharacterIndex - tokenRange.Location;
                    position = TokenPosition.Factory(sentenceIndex, tokenIndex, wordIndex);
                }
            }

            return true;
        }

        // Return position (TokenPosition) of the whitespace in given caret position (Start, End)
        private (TokenPosition? start, TokenPosition? end) GetTokenPositionsForTextCaret()
        {
            TokenPosition? start = null;
            TokenPosition? end = null;

            // The indices are ordered so start never exceeds end, whichever way the selection was
            // made.
            var (startIndex, endIndex) = Caret.GetOrderedIndices();

            if (TryGetTokenPositionForCharacterIndex(startIndex, out var startPosition))
            {
                start = startPosition;
            }

            // if selecting text, update the end caret passed in from the caret's anchor position
            if (Caret.Overtype || endIndex != startIndex)
            {
                var positionFactoryCharacterIndex = Caret.Overtype ? startIndex + 1 : endIndex;
                if (TryGetTokenPositionForCharacterIndex(positionFactoryCharacterIndex, out var endPosition))
                {
                    end = endPosition;
                }
            }

            return (start, end);
        }

        // This method is used to do a Token operation over the corresponding start/end whitespace in the window.
        private void PerformOperationAtTextCaret(bool replaceSelectedText,
            bool undoable, TokenRangeOperationDelegate operation)
        {
            if (undoable)
            {
                // Positions are resolved inside the delegate, so they match the window state when
                // the operation actually runs.
                PerformStatefulOperation(() =>
                {
                    var (start, end) = GetTokenPositionsForTextCaret();
                    operation(start, end);
                    // Replacement uses the positions captured before the operation ran.
                    if (replaceSelectedText)
                    {
                        ReplaceSelectedText(start, end);
                    }
                });
            }
            else
            {
                var (start, end) = GetTokenPositionsForTextCaret();
                operation(start, end);
                if (replaceSelectedText)
                {
                    ReplaceSelectedText(start, end);
                }
            }
        }

        // Modifies the last bound word tokens through a delegate that gets them and the words
        // before them and returns the words to put in their place; those are symbolated again.
        private BritezaRange<int> ModifyLastBoundWordTokens(
            Func<IReadOnlyList<IWordToken>, IEnumerable<IWordToken>, ModifyWordTokensResult> modifyDelegate,
            TokenBinding tokenBindingMask)
        {
            return ModifyLastBoundWordTokens(
                (IReadOnlyList<IWordToken> words, IEnumerable<IWordToken> precedingWords, ref ILanguageModel model, out bool resymbolate) =>
                {
                    resymbolate = true;
                    return modifyDelegate(words, precedingWords)?.WordsToReplaceWith;
                },
                tokenBindingMask);
        }

        private SelectEngineState BoundStateMachineSelectEngine => new SelectEngineState(this);

        // Runs an edit of the sentences at the caret. With insertionPossible a selection is
        // replaced: during the edit the caret is the selection laid forward, so the edit goes in
        // where it starts and its end is where the text after it follows; the selected text,
        // pushed after the edit, is removed by ReplaceSelectedText. The text also joins a word it
        // touches (typing always passes it, a word put in only over a selection). Words put into
        // an empty message take the active language model. Afterwards the symbol tokens follow
        // the sentences and word prediction follows the new text (a typed letter changes the word
        // being predicted); with reevaluate, inflection and word editing are reset too, and the
        // edit is one undo step. Without it (typing) the editing state the caller captured may
        // commit, so the typed batch is its own undo step. With placesCaret the caret the operation
        // places stays, even where it equals the caret from before.
        private void PerformOperationAtTextCaret(bool insertionPossible, bool reevaluate, Action operation, bool placesCaret = false)
        {
            PerformOperationAtTextCaret(insertionPossible, reevaluate, (start, end) =>
            {
                _sentences.DefaultLanguageModel = GetActiveLanguageModel();
                _sentences.JoinsTouchedWord = insertionPossible;
                var replacedLength = !insertionPossible || !start.HasValue || !end.HasValue
                    ? 0
                    : Caret.Selection ? Math.Abs(Caret.Position.Length) : 1;
                if (replacedLength > 0)
                {
                    _caret = TextCaret.Factory(Caret.GetOrderedIndices().Location, replacedLength, Caret.Overtype);
                }

                var caretBefore = _caret;
                var textLength = _sentences.Text.GetCodePointLength();
                operation();

                // An operation that placed no caret leaves it moved by the change in text length
                // from where the selection starts, kept within the text.
                if (!placesCaret && _caret.Equals(caretBefore))
                {
                    var newTextLength = _sentences.Text.GetCodePointLength();
                    var caretIndex = Caret.GetOrderedIndices().Location + newTextLength - textLength;
                    _caret = TextCaret.Factory(Math.Max(0, Math.Min(caretIndex, newTextLength)), 0, Caret.Overtype);
                }

                if (replacedLength > 0)
                {
                    _caret = TextCaret.Factory(Caret.EffectiveIndex, replacedLength, Caret.Overtype);
                }
                SynchronizeSymbolTokens();
                OnUpdateTokens();
                SetCaret(_caret, true, reevaluate, reevaluate);
                if (_editingState != null) _editingState.CanCommit = true;
            });
        }

        // Runs an edit of word attachments at the caret. The operation is told whether the caret
        // is at the end of the text, the caret index, the index the edit lands at and, with
        // computeText, the message text. Afterwards the sentences are laid out again, the symbol
        // tokens follow them and the caret moves by the change in text length; prediction and
        // inflection follow the new text (a typed space ends the word they act on), and updateCaret
        // decides whether word editing is reset. The editing state the caller captured may commit,
        // so a whitespace key is its own undo step.
        private void PerformOperationAtTextCaret(bool computeText, bool updateCaret, Action<bool, int, int, string> operation)
        {
            var textLength = _sentences.Text.GetCodePointLength();
            var caretIndex = Caret.EffectiveIndex;
            operation(caretIndex >= textLength, caretIndex, caretIndex, computeText ? _sentences.Text : null);

            _sentences.Append(_sentences.RemoveLast(_sentences.Count));
            SynchronizeSymbolTokens();
            OnUpdateTokens();
            if (_editingState != null) _editingState.CanCommit = true;
            SetCaret(TextCaret.Advance(Caret, _sentences.Text.GetCodePointLength() - textLength), true, true, updateCaret);
        }

        // Runs a deletion at the caret. The operation gets the sentences, the symbol tokens, the
        // message split into utterances, the token position at the caret, the context around it,
        // the words to put in place of the deleted text (none) and the context's language model.
        // It returns the range it deleted, the position and whether to reevaluate; the caret goes
        // to the start of the deleted range. With reevaluate the deletion is one undo step; without
        // it the editing state the caller captured may commit, so a Backspace is its own undo step.
        private void PerformOperationAtTextCaret(bool insertionPossible, bool reevaluate, TextDeletionDelegate operation)
        {
            PerformOperationAtTextCaret(insertionPossible, reevaluate, (start, end) =>
            {
                var position = start ?? TokenPosition.None;
                var context = new TokenContextForCaret();
                if (position.SentenceIndex >= 0 && position.SentenceIndex < _sentences.Count)
                {
                    var sentence = _sentences[position.SentenceIndex];
                    var tokenLength = sentence[position.TokenIndex].Text.GetCodePointLength();
                    context.LanguageModel = sentence.LanguageModel;
                    context.SplitPosition = position.SplitIndex == 0 ? SplitPosition.Lead
                        : position.SplitIndex >= tokenLength ? SplitPosition.Trail : SplitPosition.Middle;
                    var leadingCount = context.SplitPosition == SplitPosition.Lead ? position.TokenIndex : position.TokenIndex + 1;
                    context.LeadingContextTokens = sentence.Take(leadingCount).ToList();
                    context.TrailingContextTokens = sentence.Skip(leadingCount).ToList();
                }

                var (deletedRange, _, reevaluateAfter) = operation(_sentences, _symbolTokens, _sentences.SplitText().ToList(), position,
                    context, new List<IWordToken>(), context.LanguageModel);

                SynchronizeSymbolTokens();
                OnUpdateTokens();
                SetCaret(TextCaret.Factory(deletedRange.Location, 0, Caret.Overtype), true, true, reevaluateAfter);
                if (_editingState != null && !reevaluate) _editingState.CanCommit = true;
            });
        }

        // Removes the text that was selected when an operation began. The operation leaves that
        // text selected right after what it put in, so the current selection is removed and the
        // caret stays where it starts.
        private void ReplaceSelectedText(TokenPosition? start, TokenPosition? end)
        {
            if (!start.HasValue || !end.HasValue || !Caret.Selection)
            {
                return;
            }

            var (location, exclusiveEnd) = Caret.GetOrderedIndices();
            _sentences.CommitDelete(new BritezaRange<int>(location, exclusiveEnd - location));
            SynchronizeSymbolTokens();
            OnUpdateTokens();
            SetCaret(TextCaret.Factory(location, 0, Caret.Overtype), true, true, false);
        }

        // A word inserted at the caret as one undo step; the selection is replaced.
        private void DoInsertWord(TextCaretOperationDelegate operation)
        {
            PerformStatefulOperation(() => DoPerformOperationAtTextCaret(true, operation));
        }

        // A typed character inserted at the caret; the selection is replaced. Undo steps for typing
        // are kept by the editing state instead.
        private void DoInsertCharacter(TextCaretOperationDelegate operation)
        {
            DoPerformOperationAtTextCaret(true, operation);
        }

        // Brings the symbol tokens in line with the words of the sentences: a symbol token whose
        // words all still stand together, in order, is kept with its image; every other word gets
        // an imageless symbol token, joined to the one before where the model binds them.
        private void SynchronizeSymbolTokens()
        {
            var words = _sentences.SelectMany(s => s.Select(w => (Word: w, s.LanguageModel))).ToList();
            var symbolTokens = _symbolTokens.ToList();
            _symbolTokens.Clear();
            for (var i = 0; i < words.Count;)
            {
                var index = i;
                var symbolToken = symbolTokens.FirstOrDefault(st => st.Count > 0 && index + st.Count <= words.Count &&
                                                                    st.Select((w, k) => ReferenceEquals(w, words[index + k].Word)).All(same => same));
                if (symbolToken != null)
                {
                    _symbolTokens.Append(symbolToken);
                    i += symbolToken.Count;
                    continue;
                }

                _symbolTokens.Append(words[i].Word, null, words[i].LanguageModel, false);
                i++;
            }
        }

        // Gives the whitespace to the last word that starts before the code-point index, on the
        // whitespace's edge, and lays the sentences out again from that word's sentence on; an
        // index inside that word splits it there into two words instead. With no word before the
        // index, or with whitespace (the model's separator too) already at the index or just
        // before it, nothing is added, and a caret at the index goes back one, so a caller that
        // steps its caret past the space it asked for keeps its place.
        private void AddWhitespace(SentenceTokenSequence sentences, IWhitespace whitespace, int characterIndex)
        {
            var whitespaceStands = sentences.GetWhitespaceAtIndex(characterIndex) != null || sentences.GetWhitespaceAtIndex(characterIndex - 1) != null;
            for (var s = sentences.Count - 1; s >= 0 && !whitespaceStands; s--)
            {
                var sentenceStart = sentences.GetRangeInTextForTokenAtIndex(s).Location;
                for (var t = sentences[s].Count - 1; t >= 0; t--)
                {
                    var range = sentences[s].GetRangeInTextForTokenAtIndex(t).Offset(sentenceStart);
                    if (range.Location < characterIndex && characterIndex < range.Location + range.Length)
                    {
                        sentences.CommitInsert(new AttributedString(whitespace.Value), characterIndex);
                        return;
                    }
                    if (range.Location < characterIndex)
                    {
                        sentences[s][t].AddAttachment(whitespace);
                        sentences.Append(sentences.RemoveLast(sentences.Count - s));
                        return;
                    }
                }
            }
            if (_caret.Position.Location == characterIndex)
            {
                _caret = TextCaret.Advance(_caret, -1);
            }
        }

        // Code-point lengths of the word and of the sentence at the index (whitespace counts for
        // the word it belongs to); both are 0 where no word is.
        private (int TokenLength, int SentenceLength) GetSentenceTokenCharacterIndex(int characterIndex)
        {
            if (!TryGetTokenPositionForCharacterIndex(characterIndex, out var position) ||
                position.SentenceIndex < 0 || position.SentenceIndex >= _sentences.Count)
            {
                return (0, 0);
            }

            var sentence = _sentences[position.SentenceIndex];
            return (sentence[position.TokenIndex].Text.GetCodePointLength(), sentence.Text.GetCodePointLength());
        }

        // The words the caret selects: with a selection every word its text touches, otherwise
        // the word the caret is in or just after.
        private IReadOnlyList<(int SentenceIndex, int TokenIndex)> GetSelectedTokenPositions()
        {
            var (location, exclusiveEnd) = Caret.GetOrderedIndices();
            var positions = new List<(int SentenceIndex, int TokenIndex)>();
            for (var s = 0; s < _sentences.Count; s++)
            {
                var sentenceStart = _sentences.GetRangeInTextForTokenAtIndex(s).Location;
                for (var t = 0; t < _sentences[s].Count; t++)
                {
                    var range = _sentences[s].GetRangeInTextForTokenAtIndex(t).Offset(sentenceStart);
                    var selected = Caret.Selection
                        ? range.Location < exclusiveEnd && location < range.Location + range.Length
                        : range.Location < location && location <= range.Location + range.Length;
                    if (selected)
                    {
                        positions.Add((s, t));
                    }
                }
            }
            return positions;
        }

        // Deletes text at the caret and returns the range it took out: the selection (length
        // code points from its start) when there is one; otherwise the whitespace just before the
        // caret when given, else the code point before the caret as long as it lies within the
        // first length code points. The replacement words then go in where the text was.
        private BritezaRange<int> DeleteUndoableText(TokenPosition position, ITokenContext tokenContext, int length,
            Tuple<IWhitespace, IWordToken> leadingWhitespace, IReadOnlyList<IWordToken> replacementWords)
        {
            var (location, _) = Caret.GetOrderedIndices();
            BritezaRange<int> deletedRange;
            if (Caret.Selection)
            {
                deletedRange = new BritezaRange<int>(location, Math.Abs(length));
                _sentences.CommitDelete(deletedRange);
            }
            else if (leadingWhitespace != null)
            {
                var whitespaceLength = leadingWhitespace.Item1.Value.GetCodePointLength();
                deletedRange = new BritezaRange<int>(Math.Max(0, location - whitespaceLength), whitespaceLength);
                leadingWhitespace.Item2.RemoveAttachment(leadingWhitespace.Item1);
                _sentences.Append(_sentences.RemoveLast(_sentences.Count - Math.Max(0, position.SentenceIndex)));
            }
            else if (location > 0 && location <= length)
            {
                deletedRange = new BritezaRange<int>(location - 1, 1);
                _sentences.CommitDelete(deletedRange);
            }
            else
            {
                deletedRange = new BritezaRange<int>(location, 0);
            }

            if (replacementWords.Count > 0)
            {
                _sentences.CommitInsert(replacementWords, tokenContext.LanguageModel, deletedRange.Location);
            }
            return deletedRange;
        }

        // Puts the inflected token in at the code-point index, never past the end of the
        // sentences from startSentenceIndex up to endSentenceIndex; a word the index falls inside
        // is not split, the token goes in before it.
        private void AddInflectedToken(IWordToken inflectedToken, ILanguageModel languageModel, int startSentenceIndex,
            int endSentenceIndex, int characterIndex)
        {
            var lastSentenceIndex = Math.Min(endSentenceIndex, _sentences.Count) - 1;
            if (lastSentenceIndex >= startSentenceIndex && lastSentenceIndex >= 0)
            {
                var range = _sentences.GetRangeInTextForTokenAtIndex(lastSentenceIndex);
                characterIndex = Math.Min(characterIndex, range.Location + range.Length);
            }
            _sentences.CommitInsert(new[] { inflectedToken }, languageModel, characterIndex, EffectiveAutocapitalize);
        }

        // Autocapitalization as typed text gets it: the setting, unless caps lock already
        // capitalizes everything.
        private bool EffectiveAutocapitalize => Autocapitalize && !_capsLock;
    }
}
