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
            TokenBinding tokenBindingMask)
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
            // sentence of their own, using the state the delegate returned. For example, with a
            // 3-word symbol and 5 popped words, 2 are re-appended and 3 remain.
            var precedingTokensCount = newTokensList.Count - symbolToken.Count;
            if (precedingTokensCount > 0)
            {
                _sentences.Append(newTokensList.Take(precedingTokensCount), remainingSymbolState, true);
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
                    InsertTokens(newAllTokensList, remainingSymbolState, async: true);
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
                    if (sentenceIndex < _sentences.Count)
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
                        if (tokenIndex < sentenceToken.Count)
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
            bool undoable, TextCaretOperationDelegate operation)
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
    }
}
