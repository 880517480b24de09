/*
 * Builds a token sequence from one or more sentence tokenizations by passing each word through a
 * caller-supplied replacement function, while keeping where each word came from in the joined
 * original text. The constructor walks the sentences in order and merges adjacent tokens that the
 * language model binds right-to-left into one word. It appends one ReplacedToken per word,
 * carrying that word's original range, and joins the sentence texts with their separators into
 * OriginalText. GetRangeInOriginalTextForRangeInReplacedText reads those stored ranges back to map
 * a span of replaced text onto the original text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Snap.Core.Common;

namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// Provides a specialized WordTokenSequence in which OriginalTokens and OriginalText correspond
    /// to the input sentence when this <see cref="WordTokenSequence"/> is the result of a replacement
    /// operation on an underlying <see cref="WordTokenSequence"/>. Therefore,
    /// GetRangeInOriginalTextForRangeInReplacedText() can be used to map between results of an inflection
    /// prediction operation (on original text) and tokens within the predicted sequence. It can
    /// be used when highlighting a token within a sentence that is the result of an autocorrection.
    /// Support for this operation requires that:
    ///   1) each word token replacing an original word token is the final child of its original
    ///   word token (in Children), and
    ///   2) non-replaced word tokens appear in the same position in OriginalTokens as they do in
    ///   the results of Children.
    /// </summary>
    public class WordReplacementTokenSequence : WordTokenSequence
    {
        /// <summary>
        /// Input sentences in order, or an empty list when none are given; OriginalTokens is
        /// flattened from it.
        /// </summary>
        private readonly IReadOnlyList<WordTokenSequence> _sentenceTokens;
        private IReadOnlyList<IWordToken> _originalTokens;

        protected internal WordReplacementTokenSequence(
            ILanguageModel languageModel,
            IReadOnlyList<WordTokenSequence> sentenceTokens,
            Func<IWordReplacerContext, string> wordReplacementFunc) : base(languageModel, null)
        {
            // With no sentences nothing is appended, OnUpdate is not called and OriginalText stays
            // null.
            if (sentenceTokens.Count == 0)
            {
                _sentenceTokens = new List<WordTokenSequence>();
            }
            else
            {
                _sentenceTokens = sentenceTokens;
                // One context object serves every word; WordFunc overwrites its Word and position
                // before each call, so the replacement function should not hold on to it between
                // calls.
                var replacerContext = new MutableWordReplacerContext { Sequence = sentenceTokens };
                // Starts at -1 because it is incremented at the top of each pass, giving 0 for the
                // first sentence.
                var sentenceIdx = -1;
                var originalText = new StringBuilder();
                using (var sentenceTokenEnumerator = sentenceTokens.GetEnumerator())
                {
                    sentenceTokenEnumerator.MoveNext();
                    var currentTokenization = sentenceTokenEnumerator.Current;
                    var currentChars = currentTokenization!.Text.GetCharacters().ToList();
                    // Start of the current sentence within the joined original text, added to each
                    // token's range so that ContextRange points into OriginalText.
                    var offset = 0;
                    while (true)
                    {
                        sentenceIdx++;
                        // Looks one sentence ahead so the separator between the two can be taken
                        // once this sentence's words are emitted.
                        var nextTokenization = sentenceTokenEnumerator.MoveNext() ? sentenceTokenEnumerator.Current : null;

                        // Group the tokens, aggregating optional tokens with the following tokens
                        var firstToken = currentTokenization![0];
                        var currentTokenRange = currentTokenization!.GetRangeInTextForTokenAtIndex(0);
                        var currentTokenRangeWithWhitespace = currentTokenization.GetRangeInTextIncludingWhitespaceForTokenAtIndex(0);
                        var currentWord = currentChars.Skip(currentTokenRange.Location).Take(currentTokenRange.Length).Combine();
                        // agregate optional secondary tokens (i.e. detensifiers)
                        for (var tokenIdx = 1; tokenIdx < currentTokenization!.Count; tokenIdx++)
                        {
                            var secondToken = currentTokenization![tokenIdx];
                            var secondRange = currentTokenization.GetRangeInTextForTokenAtIndex(tokenIdx);
                            var secondRangeWithWhitespace = currentTokenization.GetRangeInTextIncludingWhitespaceForTokenAtIndex(tokenIdx);
                            // Each token is tested against the token just before it, since
                            // firstToken advances every pass. With tokens A, B, C, where A to B is
                            // RightToLeft but B to C is not, A and B form one word and C starts
                            // the next.
                            if (languageModel!.GetBinding(firstToken!, secondToken!) == TokenBinding.RightToLeft)
                            {
                                // Merging widens both the bare range and the whitespace-inclusive
                                // range, and the word is recut from the sentence characters over
                                // the merged span.
                                currentTokenRange = currentTokenRange!.Union(secondRange);
                                currentTokenRangeWithWhitespace = currentTokenRangeWithWhitespace!.Union(secondRangeWithWhitespace);
                                currentWord = currentChars.Skip(currentTokenRange.Location).Take(currentTokenRange.Length).Combine();
                            }
                            else
                            {
                                // The finished group's text goes to the replacement function with
                                // its sentence-relative range, while the stored ContextRange
                                // includes whitespace and is shifted by offset.
                                DoAppend(new ReplacedToken(WordFunc(currentWord!, sentenceIdx, currentTokenRange), currentTokenRangeWithWhitespace!.Offset(offset)));
                                currentTokenRange = secondRange;
                                currentTokenRangeWithWhitespace = secondRangeWithWhitespace;
                                currentWord = currentChars.Skip(currentTokenRange.Location).Take(currentTokenRange.Length).Combine();
                            }

                            firstToken = secondToken;
                        }

                        // The last group of a sentence is never emitted inside the loop, so it is
                        // appended here.
                        DoAppend(new ReplacedToken(WordFunc(currentWord!, sentenceIdx, currentTokenRange), currentTokenRangeWithWhitespace!.Offset(offset)));

                        originalText.Append(currentTokenization!.Text);

                        if (null != nextTokenization)
                        {
                            var separator = currentTokenization!.GetSeparator(nextTokenization);
                            originalText.Append(separator!);
                            // For example, a 9-character first sentence and a 1-character
                            // separator give offset 10 for the second sentence, where its text
                            // starts in originalText.
                            offset += currentChars.Count + separator!.GetCodePointLength();
                            currentTokenization = nextTokenization;
                            currentChars = currentTokenization.Text.GetCharacters().ToList();
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                // Called once, after every replaced token has been appended.
                OnUpdate();
                OriginalText = originalText.ToString();

                string WordFunc(string word, int sentenceIdx, BritezaRange<int> wordRange)
                {
                    replacerContext.Word = word;
                    // wordRange is relative to its own sentence and paired with that sentence's
                    // index, unlike ContextRange.
                    replacerContext.WordPositionsInSequence = new[] { (sentenceIdx, wordRange) };
                    return wordReplacementFunc.Invoke(replacerContext);
                }
            }
        }

        public IReadOnlyList<IWordToken> OriginalTokens
        {
            // Flattens the tokens of all sentences in order on first read and reuses that list
            // afterwards.
            get { return _originalTokens ?? (_originalTokens = _sentenceTokens.SelectMany(t => t).ToList()); }
        }

        public string OriginalText { get; private set; }

        /// <summary>
        /// Returns null for an empty list; otherwise the first sentence's language model serves the
        /// whole sequence.
        /// </summary>
        public static WordReplacementTokenSequence Factory(
            IReadOnlyList<WordTokenSequence> sentenceTokens,
            Func<IWordReplacerContext, string> wordReplacementFunc)
        {
            if (sentenceTokens.Count == 0)
            {
                return null;
            }
            return new WordReplacementTokenSequence(
                sentenceTokens.First().LanguageModel,
                sentenceTokens,
                wordReplacementFunc);
        }

        public BritezaRange<int> GetRangeInOriginalTextForRangeInReplacedText(BritezaRange<int> replacedRange)
        {
            var rangeInSequence = GetTokenIndexRangeForTextRange(replacedRange);
            if (rangeInSequence!.Length > 0)
            {
                var fromToken = this[rangeInSequence.Location] as ReplacedToken;
                if (fromToken != null)
                {
                    if (rangeInSequence.Length == 1)
                    {
                        // A single covered token maps straight to the original range it was built
                        // from.
                        return fromToken!.ContextRange;
                    }
                    else if (this[rangeInSequence.Location + rangeInSequence.Length - 1] is ReplacedToken toToken)
                    {
                        // Several covered tokens map to the span from the first token's original
                        // range through the last one's.
                        return fromToken!.ContextRange!.Union(toToken!.ContextRange);
                    }
                }
            }

            // An empty covered range, or a first or last token that is not a ReplacedToken, yields
            // an empty range at 0.
            return new BritezaRange<int>(0, 0);
        }

    }

}
