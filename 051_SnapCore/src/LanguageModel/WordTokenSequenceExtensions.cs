/*
 * Helpers over word-token sequences. They group neighbouring sequences by language model, cut
 * sentences into text chunks where words are not bound, and measure a token's range together with
 * its attached whitespace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;

using Snap.Core.Common;


namespace Snap.Core.LanguageModel
{
public static class WordTokenSequenceExtensions
{
    /************************************************************************/

    public static IEnumerable<IGrouping<ILanguageModel, T>> SequentiallyGroupByLanguageModel<T>(this IReadOnlyList<T> wordTokenSequences)
        where T : WordTokenSequence
    {
        // Empty input yields no groups.
        if (wordTokenSequences.Count == 0)
            yield break;

        var group = new WordTokenSequenceGroup<T>(wordTokenSequences.First());
        using (var enumerator = wordTokenSequences.Skip(1).GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                // A sequence that TryAdd refuses closes the current group and starts the next one,
                // so groups are runs of neighbours in input order.
                if (group.TryAdd(enumerator.Current))
                    continue;
                yield return group;
                group = new WordTokenSequenceGroup<T>(enumerator.Current);
            }
            // The open group is always yielded at the end, so one input sequence gives one group.
            yield return group;
        }
    }

    private class WordTokenSequenceGroup<T> : ConcreteGrouping<ILanguageModel, T>
        where T : WordTokenSequence
    {
        /// <summary>
        /// One comparer is shared by every group; it relies on the models' own Equals and
        /// GetHashCode.
        /// </summary>
        private static readonly KeyComparer SharedKeyComparer = new KeyComparer();

        public WordTokenSequenceGroup(T element)
            : base(element, e => e.LanguageModel, SharedKeyComparer)
        {
        }

        private class KeyComparer : IEqualityComparer<ILanguageModel>
        {
            public bool Equals(ILanguageModel x, ILanguageModel y)
            {
                return x.Equals(y);
            }

            public int GetHashCode(ILanguageModel obj)
            {
                return obj.GetHashCode();
            }
        }
    }

    /************************************************************************/

    public static IEnumerable<string> SplitText(this IEnumerable<SentenceToken> sentences)
    {
        // CONCEPTUALLY: WriteWord(sentence, ...) is the same as for each ((token, next) in sentence.Bigrams())
        //                                          WriteWord(sentence.LanguageModel, token, next, ...)
        // BUT TECHNICALLY, we need to check for null on next word token so we can do a left+right whitespace, vs left whitespace

        SentenceToken currentSentenceToken = null;
        SentenceToken nextSentenceToken = null;
        // The Bigrams callbacks write each pair into these captured locals, which the loop bodies
        // read; the loop variables themselves go unused.
        Func<SentenceToken, SentenceToken, object> consumeSentenceBiGramCallback = (a, b) => { currentSentenceToken = a; nextSentenceToken = b; return null; };
        IWordToken currentWordToken = null;
        IWordToken nextWordToken = null;
        Func<IWordToken, IWordToken, object> wordBiGramCallback = (a, b) => { currentWordToken = a; nextWordToken = b; return null; };

        var text = string.Empty;
        foreach (var i in sentences.Bigrams(consumeSentenceBiGramCallback))
            foreach (var j in currentSentenceToken.Bigrams(wordBiGramCallback))
            {
                // Each word adds its leading whitespace, its text, then its trailing whitespace.
                text += currentWordToken.GetWhitespace(WhitespaceEdge.Leading).Select(w => w.Value).Combine(string.Empty);
                text += currentWordToken.Text;
                text += currentWordToken.GetWhitespace(WhitespaceEdge.Trailing).Select(w => w.Value).Combine(string.Empty);
                if (nextWordToken != null)
                {
                    // A chunk ends after a word that is not bound to the next one, with the
                    // model's unbound separator appended.
                    if (!currentSentenceToken.LanguageModel.AreBound(currentWordToken, nextWordToken))
                    {
                        text += currentSentenceToken.LanguageModel.UnboundTokenSeparator;
                        yield return text;
                        text = string.Empty;
                    }
                } else
                {
                    // A chunk always ends at a sentence's last word, with a space added only when
                    // another sentence follows. For example, sentences "Hi." and "Bye" give "Hi. "
                    // and then "Bye".
                    if (nextSentenceToken != null)
                        text += " ";
                    yield return text;
                    text = string.Empty;
                }
            }
    }

    public static BritezaRange<int> GetRangeInTextIncludingWhitespaceForTokenAtIndex(this WordTokenSequence sentence, int tokenIndex)
    {
        // The token's range is widened left by its leading whitespace and right by its trailing
        // whitespace, both counted in code points. For example, range (4,3) with one leading and
        // two trailing single-point whitespaces gives (3,6).
        var r1 = sentence.GetRangeInTextForTokenAtIndex(tokenIndex);
        var ws = sentence[tokenIndex].GetWhitespace(WhitespaceEdge.Leading).Sum(w => w.Value.GetCodePointLength());
        var ws2 = sentence[tokenIndex].GetWhitespace(WhitespaceEdge.Trailing).Sum(w => w.Value.GetCodePointLength());
        return new BritezaRange<int>(r1.Location - ws, r1.Length + ws + ws2);
    }

    /// <summary>
    /// The whitespace attached to the words, in text order: each word's leading whitespace, then
    /// its trailing whitespace.
    /// </summary>
    public static List<IWhitespace> GetWhitespaces(this IEnumerable<IWordToken> wordTokens)
    {
        return wordTokens
            .SelectMany(w => w.GetWhitespace(WhitespaceEdge.Leading).Concat(w.GetWhitespace(WhitespaceEdge.Trailing)))
            .ToList();
    }
}
}
