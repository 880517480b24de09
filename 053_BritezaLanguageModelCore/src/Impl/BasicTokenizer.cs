using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Briteza.LanguageModel.Core.Impl
{
    // ReSharper disable StringIndexOfIsCultureSpecific.2
    /// <summary>
    /// An abstract English-style tokenizer.
    /// Includes methods for estimating whether a word should be capitalized
    /// (e.g., for personal names).
    /// </summary>
    public abstract class BasicTokenizer : ITokenizer
    {
        protected BasicTokenizer(CultureInfo cultureInfo)
        {
            CultureInfo = cultureInfo;
            // CultureInfo must be assigned first, because the comparer keeps the value it is given
            // here.
            NoCaseEqualityComparer = new IgnoreCaseEqualityComparer(CultureInfo);
        }

        /// <summary>
        /// Abbreviations as keys, and boolean values which indicate whether the abbreviation ends sentences.
        /// </summary>
        protected abstract Dictionary<string, bool> Abbreviations { get; }

        /// <summary>
        /// Punctuation tokens which can only appear _inside_ tokens, with
        /// two booleans indicating whether they're allowed as internal delimiters (i.e., on
        /// the left side of the boolean pair), or external delimiters (i.e., on the right
        /// side of the boolean pair).
        /// </summary>
        protected virtual Dictionary<string, bool[]> InterwordPunctuations { get; } = new Dictionary<string, bool[]>
        {
            {".", new[] {true, false}},
            {"!", new[] {true, false}},
            {"?", new[] {true, false}},
            {",", new[] {true, false}},
            {":", new[] {true, false}},
            {";", new[] {true, false}},
            {")", new[] {true, false}},
            {"(", new[] {false, true}},
            {"\"", new[] {true, true}}
        };

        protected virtual HashSet<string> OnlyInterwordPunctuationChars { get; } = new HashSet<string>
        {
            "!", "?", ";", ")", "(", "\""
        };

        /// <summary>
        /// A key listed here is split only when all of its delegates return true; punctuation
        /// without an entry always splits.
        /// </summary>
        protected virtual Dictionary<string, TokenSplitDelegate[]> InterwordPunctuationSplitDelegates { get; } =
            new Dictionary<string, TokenSplitDelegate[]>
            {
                {".", new TokenSplitDelegate[] {DoNotSplitNumbersDelegate, DoNotSplitInternetAddressDelegate}},
                {",", new TokenSplitDelegate[] {DoNotSplitNumbersDelegate}},
                {":", new TokenSplitDelegate[] {DoNotSplitTimeDelegate, DoNotSplitInternetAddressDelegate}}
            };

        protected virtual HashSet<string> SentenceTerminators { get; } = new HashSet<string> {".", "!", "?"};

        protected static string Ellipses = "...";
        /// <summary>
        /// Static field initializers run in textual order, so Ellipses must stay declared above
        /// this line. The list is built once, holds three "." strings, and does not follow later
        /// assignments to Ellipses.
        /// </summary>
        protected static IReadOnlyList<string> EllipsesCharacters = GetCharacters(Ellipses).ToList();

        protected readonly CultureInfo CultureInfo;
        protected readonly IgnoreCaseEqualityComparer NoCaseEqualityComparer;

        protected delegate bool TokenSplitDelegate(CultureInfo cultureInfo, string token, int prefixLen, int suffixLen);

        /// <summary>
        /// Vetoes the split when the whole token parses as a number. NumberStyles.Any also accepts
        /// group separators, currency symbols and exponents, so "1,000" stays whole under an
        /// English culture.
        /// </summary>
        protected static readonly TokenSplitDelegate DoNotSplitNumbersDelegate =
            (cultureInfo, token, prefixLen, suffixLen) =>
                !decimal.TryParse(token, NumberStyles.Any, cultureInfo, out _);

        /// <summary>
        /// Vetoes the split when the token parses as a TimeSpan, keeping "10:30" whole.
        /// </summary>
        protected static readonly TokenSplitDelegate DoNotSplitTimeDelegate =
            (cultureInfo, token, prefixLen, suffixLen) =>
                !TimeSpan.TryParse(token, cultureInfo, out _);

        /// <summary>
        /// Vetoes the split when the token parses as a date in the given culture.
        /// </summary>
        protected static readonly TokenSplitDelegate DoNotSplitDateDelegate =
            (cultureInfo, token, prefixLen, suffixLen) =>
                !DateTime.TryParse(token, cultureInfo, DateTimeStyles.None, out _);

        /// <summary>
        /// Vetoes the split when Utils.IsInternetAddress accepts the whole token.
        /// </summary>
        protected static readonly TokenSplitDelegate DoNotSplitInternetAddressDelegate =
            (cultureInfo, token, prefixLen, suffixLen) =>
                !Utils.IsInternetAddress(token);

        /// <summary>
        /// Is the initial letter of a word uppercase, invoking language-specific case rules?
        /// </summary>
        /// <param name="word">Input word</param>
        /// <returns></returns>
        public bool IsCapitalized(string word)
        {
            if (string.IsNullOrEmpty(word))
                return false;
            // Only the first UTF-16 char is checked, and caseless characters give false: "Élan" is
            // true, "3rd" false.
            var initialLower = CultureInfo.TextInfo.ToLower(word[0]);
            return word[0] != initialLower;
        }

        /// <summary>
        /// Return <paramref name="word"/>, with initial letter capitalized to match the
        /// case of the first letter in <paramref name="referenceWord"/>, invoking language-specific
        /// case rules.
        /// </summary>
        /// <param name="word">Input word</param>
        /// <param name="referenceWord">Reference word</param>
        /// <returns><paramref name="word"/> with first letter matching case of first letter of
        /// <paramref name="referenceWord"/>, or <paramref name="word"/> unmodified.</returns>
        public string MatchFirstCharUpper(string word, string referenceWord)
        {
            if (string.IsNullOrEmpty(word))
                return word;
            if (string.IsNullOrEmpty(referenceWord))
                return word;
            // Works on the first code point rather than the first char, so supplementary letters
            // are cased whole.
            var referenceInitial = GetCharacters(referenceWord).First();
            var referenceInitialLower = CultureInfo.TextInfo.ToLower(referenceInitial);
            if (referenceInitial == referenceInitialLower)
                return word;
            var inputInitial = GetCharacters(word).First();
            var inputInitialLower = CultureInfo.TextInfo.ToLower(inputInitial);
            // The case is only ever raised: a lowercase reference leaves word unchanged, and an
            // uppercase initial is kept. ("smith", "Jones") gives "Smith".
            if (inputInitial != inputInitialLower)
                return word; // already upcased
            return ConcatStrings(GetCharacters(word).Skip(1),
                CultureInfo.TextInfo.ToUpper(inputInitial));
        }

        /// <summary>
        /// Tokenizes text, applying punctuation- and abbreviation-based rules to flatten the
        /// result.
        /// </summary>
        /// <param name="text">Text to tokenize.</param>
        /// <returns>Enumerable of tokens.</returns>
        /// <remarks>Default implementation tokenizes on whitespace into a
        /// candidate list of tokens, then splits out punctuation. Individual punctuation tokens
        /// are yielded; longer candidate tokens are passed back onto the stack with
        /// the punctuation to the right of the last punctuation character removed</remarks>
        public virtual IEnumerable<string> WordTokenize(string text)
        {
            // An empty separator array makes Split break on any char.IsWhiteSpace character, and
            // RemoveEmptyEntries drops the empty pieces that runs of whitespace would leave.
            return text
                .Split(new char[0], StringSplitOptions.RemoveEmptyEntries)
                .SelectMany(SeparatePunctuation);
        }
        /// <summary>
        /// Computes start positions and lengths for words and whitespace in <paramref name="text"/>.
        /// </summary>
        /// <param name="text">Text to analyze.</param>
        /// <returns>Length two tuple, with the first item representing regions in <paramref name="text"/>
        /// containing word text, and the second item representing regions in <paramref name="text"/>
        /// containing whitespaces.  In each tuple, the regions are listed sequentially, and the first region
        /// typically starts at index 0.</returns>
        public virtual (IReadOnlyList<(int startIndex, int length)> words,
            IReadOnlyList<(int startIndex, int length)> whitespace) WordParse(string text)
        {
            var words = new List<(int startIndex, int length)>();
            var whitespace = new List<(int startindex, int length)>();
            // Index 0 tracks the open word run and index 1 the open whitespace run, as (start,
            // length) with start -1 meaning none is open. Array elements are variables, so their
            // tuple fields can be assigned in place.
            var ranges = new[] {(-1, 0), (-1, 0)};
            void TryAddWords()
            {
                if (ranges[0].Item1 >= 0)
                {
                    var wordStart = ranges[0].Item1;
                    var wordsText = text.Substring(ranges[0].Item1, ranges[0].Item2);
                    // Token starts are assigned back to back, which holds only because
                    // SeparatePunctuation yields pieces that concatenate to the run. Example: "Hi,
                    // there" gives words (0,2), (2,1), (4,5) and whitespace (3,1).
                    var tokens = new[] {wordsText}.SelectMany(SeparatePunctuation);
                    foreach (var token in tokens)
                    {
                        words.Add((wordStart, token.Length));
                        wordStart += token.Length;
                    }
                    ranges[0] = (-1, 0);
                }
            }
            void TryAddWhitespace()
            {
                if (ranges[1].Item1 >= 0)
                {
                    whitespace.Add(ranges[1]);
                    ranges[1] = (-1, 0);
                }
            }
            for (var idx = 0; idx < text.Length; idx++)
            {
                if (char.IsWhiteSpace(text[idx]))
                {
                    // Closing the other kind of run before extending this one keeps both lists in
                    // text order and non-overlapping.
                    TryAddWords();
                    if (ranges[1].Item1 < 0)
                        ranges[1].Item1 = idx;
                    ranges[1].Item2++;
                }
                else
                {
                    TryAddWhitespace();
                    if (ranges[0].Item1 < 0)
                        ranges[0].Item1 = idx;
                    ranges[0].Item2++;
                }
            }
            // At most one run is still open here, so the order of these two calls does not matter.
            // Empty text returns two empty lists.
            TryAddWhitespace();
            TryAddWords();
            return (words, whitespace);
        }
        /// <summary>
        /// Split text into a sequence of sentences.
        /// </summary>
        /// <param name="text">Text to be split into sentences.</param>
        /// <returns>Enumerable of sentences, where each sentence is an enumerable of tokens.</returns>
        /// <remarks>
        /// Default implementation tokenizes first, and determines sentence endings afterwards.
        /// </remarks>
        public IEnumerable<IEnumerable<string>> SentenceTokenize(string text)
        {
            var sentence = new List<string>();
            foreach (var token in WordTokenize(text))
            {
                // The test runs before the token is added, so a boundary makes this token the
                // first of the next sentence. The first check sees an empty sentence and returns
                // false, so no yielded sentence is ever empty.
                if (IsCompleteSentence(sentence, token))
                {
                    yield return sentence;
                    sentence = new List<string>();
                }
                sentence.Add(token);
            }
            if (sentence.Count > 0)
                yield return sentence;
        }

        /// <summary>
        /// Default separator for "regular" objects, in pg-join() semantics.
        /// </summary>
        /// <remarks>The Penn Treebank 3 version, for example, uses a single space.</remarks>
        public virtual string UnboundTokenSeparator => @" ";

        /// <summary>
        /// Computes default separator of adjacent tokens in BRITEZA pg-join() semantics.
        /// </summary>
        /// <param name="token1">Previous token.</param>
        /// <param name="token2">Next token.</param>
        /// <returns>Default separator between the previous and next tokens.</returns>
        public string GetSeparator(string token1, string token2)
        {
            // A null or empty token on either side gets no separator.
            if (string.IsNullOrEmpty(token1) || string.IsNullOrEmpty(token2))
                return "";
            var binding = GetBinding(token1, token2);
            if (binding != TokenBinding.None)
                return string.Empty;
            return UnboundTokenSeparator;
        }
        /// <summary>
        /// Joins a sequence of string tokens by default separators in BRITEZA pg-join() semantics.
        /// </summary>
        /// <param name="tokens">Sequence of tokens to join.</param>
        /// <returns>Joined tokens.</returns>
        public string Join(IEnumerable<string> tokens)
        {
            // Null on the first pass makes GetSeparator return "", so the output never starts with
            // a separator.
            string prevToken = null;
            var builder = new StringBuilder();
            foreach (var token in tokens)
            {
                builder.Append(GetSeparator(prevToken, token));
                builder.Append(token);
                prevToken = token;
            }
            return builder.ToString();
        }

        /// <summary>
        /// Computes default BRITEZA pg-join() token binding type.
        /// </summary>
        /// <param name="token1">First adjacent token.</param>
        /// <param name="token2">Second adjacent token.</param>
        /// <returns>Default binding type.</returns>
        /// <remarks>
        /// Any <see cref="InterwordPunctuations"/> that are in both tokens are marked as
        /// <see cref="TokenBinding.InterWordPunctuation"/>.<br></br>
        /// </remarks>
        public virtual TokenBinding GetBinding(string token1, string token2)
        {
            if (string.IsNullOrEmpty(token1))
                return TokenBinding.None;
            if (string.IsNullOrEmpty(token2))
                return TokenBinding.None;
            // After ".", "!" or "?" a separator always follows, even before a closing mark such as
            // ")".
            if (IsSentenceTerminator(token1))
                return TokenBinding.None;
            // Only tokens of one UTF-16 char count as punctuation here; "..." is handled
            // separately below.
            string token1Punct = token1.Length == 1 && InterwordPunctuations.ContainsKey(token1) ? token1 : string.Empty;
            string token2Punct = token2.Length == 1 && InterwordPunctuations.ContainsKey(token2) ? token2 : string.Empty;
            // Ellipses should not split unless it's inside of a sequence
            if (token2.Equals(Ellipses, StringComparison.Ordinal))
            {
                // An ellipsis attaches to a preceding word ("wait...") but is spaced after
                // punctuation or another ellipsis.
                if (token1Punct != string.Empty || token1.Equals(Ellipses, StringComparison.Ordinal))
                    return TokenBinding.None;
                return TokenBinding.InterWordPunctuation;
            }
            // prevent splitting on either side
            if (token2Punct != string.Empty)
            {
                // Index 0 of the pair attaches the mark to the token before it, and index 1 to the
                // token after it. When token2 is punctuation, token1's flag is not consulted.
                // Example: "said", ",", "(", "hi", ")" join as "said, (hi)".
                if (InterwordPunctuations[token2Punct][0])
                    return TokenBinding.InterWordPunctuation;
            }
            else if (token1Punct != string.Empty && InterwordPunctuations[token1Punct][1])
                return TokenBinding.InterWordPunctuation;
            return TokenBinding.None;
        }

        /// <summary>
        /// Does the next token start a new sentence, in the context of the current token?
        /// </summary>
        /// <param name="sentence">Sequence of tokens that form the current sentence-in-progress.</param>
        /// <param name="nextToken">The next token that will be processed.  It might actually
        /// belong to a new sentence, in which case <see cref="IsCompleteSentence"/> should
        /// return true.</param>
        /// <returns>True if the supplied <paramref name="sentence"/> is a complete sentence;
        /// false if it needs the supplied <paramref name="nextToken"/> to be complete, in
        /// which case <paramref name="nextToken"/> is the last token in the sentence.</returns>
        /// <remarks>The <see cref="InterwordPunctuations"/> expects any sequence of
        /// of more than one of its tokens to be yielded as a single string.</remarks>
        public bool IsCompleteSentence(IEnumerable<string> sentence, string nextToken) =>
            CrossesSentenceBoundary(sentence?.LastOrDefault(), nextToken);

        public bool IsInterwordPunctuation(string character) =>
            InterwordPunctuations.ContainsKey(character);
        public bool IsOnlyInterwordPunctuation(string character) =>
            OnlyInterwordPunctuationChars.Contains(character);

        protected bool IsSentenceTerminator(string token) =>
            token?.Length == 1 && SentenceTerminators.Contains(token);

        /// <summary>
        /// Does the next token start a new sentence, in the context of the last token?
        /// </summary>
        /// <param name="token1">Last token of the current sentence-in-progress.</param>
        /// <param name="token2">The next token that will be processed.  It might actually
        /// belong to a new sentence, in which case <see cref="CrossesSentenceBoundary"/> should
        /// return true.</param>
        /// <returns>True if <paramref name="token1"/> is a complete sentence;
        /// false if it needs the supplied <paramref name="token2"/> to be complete, in
        /// which case <paramref name="token2"/> is the last token in the sentence.</returns>
        protected virtual bool CrossesSentenceBoundary(string token1, string token2)
        {
            // Null means the sentence is still empty, and nothing can end before its first token.
            if (token1 == null)
                return false;
            // A sentence terminator ends the sentence whatever follows.
            if (IsSentenceTerminator(token1))
                return true;
            // char.IsUpper checks only the first UTF-16 char by Unicode category, not CultureInfo.
            // A next token starting with a digit, quote or lowercase letter never opens a sentence
            // after an abbreviation or ellipsis.
            if (string.IsNullOrEmpty(token2) || !char.IsUpper(token2[0]))
                return false;
            // The lookup lowercases with the current culture, so keys must be stored lowercase to
            // match. A key mapped to false starts a new sentence at a capitalized next token; a
            // key mapped to true does not.
            if (Abbreviations.TryGetValue(token1.ToLower(), out var crosses))
                return !crosses;
            return token1.Equals(Ellipses, StringComparison.Ordinal);
        }

        /// <summary>
        /// Splits punctuation into its own tokens.
        /// </summary>
        /// <param name="text">Input token to be split.</param>
        /// <returns>Enumerable of tokens.</returns>
        /// <remarks>Individual punctuation tokens are yielded; longer candidate
        /// tokens are passed back onto the stack with the punctuation to the right
        /// of the last punctuation character removed</remarks>
        protected virtual IEnumerable<string> SeparatePunctuation(string text)
        {
            // Pieces are processed last-in-first-out, so every split pushes the right-hand piece
            // before the left-hand one to keep yielded tokens in reading order. Every yielded
            // piece is a run of the input's own code points, so the pieces concatenate back to the
            // input, which WordParse relies on.
            Stack<IReadOnlyList<string>> stack = new Stack<IReadOnlyList<string>>();
            stack.Push(GetCharacters(text).ToList());
            while (stack.Count > 0)
            {
                var tokenCharacters = stack.Pop();
                if (tokenCharacters.Count == 1)
                {
                    // A single code point is yielded as is, so one-character tokens skip the
                    // abbreviation and punctuation rules.
                    yield return tokenCharacters.Single();
                }
                else if (tokenCharacters.Count > EllipsesCharacters.Count
                    && EndsWith(tokenCharacters, EllipsesCharacters))
                {
                    stack.Push(EllipsesCharacters);
                    stack.Push(tokenCharacters.Take(tokenCharacters.Count - EllipsesCharacters.Count).ToList());
                }
                else
                {
                    // A match past the start splits at the ellipsis: "a...b" yields "a", then
                    // "..." and "b" on later passes.
                    var idx = IndexOf(tokenCharacters, EllipsesCharacters);
                    if (idx == 0)
                    {
                        yield return Ellipses;
                        if (tokenCharacters.Count > EllipsesCharacters.Count)
                            stack.Push(tokenCharacters.Skip(EllipsesCharacters.Count).ToList());
                    }
                    else if (idx > 0)
                    {
                        stack.Push(tokenCharacters.Skip(idx).ToList());
                        stack.Push(tokenCharacters.Take(idx).ToList());
                    }
                    else
                    {
                        string firstToken = tokenCharacters.First();
                        // A leading mark comes off first: "(hi" gives "(", then "hi" is processed
                        // again.
                        if (InterwordPunctuations.ContainsKey(firstToken))
                        {
                            yield return firstToken;
                            stack.Push(tokenCharacters.Skip(1).ToList());
                        }
                        else
                        {
                            // Abbreviations match as case-insensitive code-point prefixes, and the
                            // first key found in enumeration wins. This runs before trailing
                            // punctuation is split, so a token matching a key that ends in "."
                            // keeps its period.
                            var foundAbbr = false;
                            foreach (var abbr in Abbreviations.Keys)
                            {
                                var abbrChars = GetCharacters(abbr);
                                if (StartsWith(tokenCharacters, abbrChars, NoCaseEqualityComparer))
                                {
                                    var abbreviationLen = abbrChars.Count();
                                    yield return ConcatStrings(tokenCharacters.Take(abbreviationLen));
                                    if (tokenCharacters.Count > abbreviationLen)
                                        stack.Push(tokenCharacters.Skip(abbreviationLen).ToList());
                                    foundAbbr = true;
                                    break;
                                }
                            }
                            if (!foundAbbr)
                            {
                                var lastToken = tokenCharacters.Last();
                                // Trailing punctuation comes off next: "word," yields "word", then
                                // ",".
                                if (InterwordPunctuations.ContainsKey(lastToken))
                                {
                                    stack.Push(new List<string>{lastToken});
                                    stack.Push(tokenCharacters.Take(tokenCharacters.Count-1).ToList());
                                }
                                else
                                {
                                    // Here the first and last code points are known not to be
                                    // interword punctuation, so only an inner mark can match; only
                                    // the first one is handled, and the remainder after it is
                                    // pushed back for another pass.
                                    var foundInterwordPunctuation = false;
                                    for (var index=0; index<tokenCharacters.Count; ++index)
                                    {
                                        var token = tokenCharacters.ElementAt(index);
                                        if (InterwordPunctuations.ContainsKey(token))
                                        {
                                            foundInterwordPunctuation = true;
                                            var prefixLen = index;
                                            var suffixLen = tokenCharacters.Count - prefixLen - 1;
                                            var punct = token;
                                            var push = true;
                                            // Each delegate gets the whole token and returns true
                                            // to allow the split; a single false keeps the token
                                            // whole. Under a culture with "." as decimal
                                            // separator, "3.14" parses as a number and stays one
                                            // token, and any later marks in a kept token are not
                                            // examined.
                                            if (InterwordPunctuationSplitDelegates.TryGetValue(punct,
                                                out var splitDelegates))
                                            {
                                                var tok = ConcatStrings(tokenCharacters);
                                                push = splitDelegates
                                                    .All(splitDelegate => splitDelegate(CultureInfo,
                                                        tok, prefixLen, suffixLen));
                                            }
                                            if (push)
                                            {
                                                if (prefixLen > 0)
                                                    yield return ConcatStrings(
                                                        tokenCharacters.Take(prefixLen));
                                                yield return punct;
                                                if (suffixLen > 0)
                                                {
                                                    stack.Push(tokenCharacters.Skip(tokenCharacters.Count - suffixLen)
                                                        .ToList());
                                                }
                                            }
                                            else
                                            {
                                                yield return ConcatStrings(tokenCharacters);
                                            }
                                            break;
                                        }
                                    }
                                    if (!foundInterwordPunctuation)
                                        yield return ConcatStrings(tokenCharacters);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enumerates Unicode code points in a string.
        /// </summary>
        /// <param name="text">Text to be split into code points.</param>
        /// <returns>Enumerable of Unicode code points.</returns>
        public static IEnumerable<int> GetCodePoints(string text)
        {
            for (var i = 0; i < text.Length; i++)
            {
                // ConvertToUtf32 throws on an unpaired surrogate. For a supplementary code point
                // the low surrogate is skipped, so a letter followed by one emoji gives two code
                // points from three chars.
                int unicodeCodePoint = char.ConvertToUtf32(text, i);
                if (unicodeCodePoint > 0xFFFF)
                    i++;
                yield return unicodeCodePoint;
            }
        }

        /// <summary>
        /// Enumerates Unicode code points in a string in reverse order.
        /// </summary>
        /// <param name="text">Text to be split into code points.</param>
        /// <returns>Enumerable of Unicode code points.</returns>
        public static IEnumerable<int> GetCodePointsReverse(string text)
        {
            for (var i = text.Length - 1; i >= 0; i--)
            {
                // Low surrogates are skipped and each high surrogate is combined with the char
                // after it, so pairs come out whole. A lone low surrogate is dropped, and a lone
                // high one throws.
                if (!char.IsLowSurrogate(text, i))
                    yield return char.ConvertToUtf32(text, i);
            }
        }

        /// <summary>
        /// Splits text into Unicode extended grapheme clusters, containing
        /// code points with diacritical marks.
        /// </summary>
        /// <param name="text">Text to be split into characters.</param>
        /// <returns>Enumerable of Unicode extended grapheme clusters.</returns>
        public static IEnumerable<string> GetCharacters(string text) =>
            GetCodePoints(text).Select(char.ConvertFromUtf32);

        /// <summary>
        /// Splits text into Unicode extended grapheme clusters in reverse order, containing
        /// code points with diacritical marks.
        /// </summary>
        /// <param name="text">Text to be split into characters.</param>
        /// <returns>Enumerable of Unicode extended grapheme clusters.</returns>
        public static IEnumerable<string> GetCharactersReverse(string text) =>
            GetCodePointsReverse(text).Select(char.ConvertFromUtf32);

        public static int CodePointLength(string text) => GetCodePoints(text).Count();

        public static string ConcatStrings(IEnumerable<string> strings, string prefix=null)
        {
            StringBuilder builder = new StringBuilder();
            if (prefix != null)
                builder.Append(prefix);
            foreach (var str in strings)
                builder.Append(str);
            return builder.ToString();
        }

        public static string ConcatCodePoints(IEnumerable<int> codePoints, string prefix = null)
        {
            StringBuilder builder = new StringBuilder();
            if (prefix != null)
                builder.Append(prefix);
            foreach (var cp in codePoints)
                builder.Append(char.ConvertFromUtf32(cp));
            return builder.ToString();
        }

        /// <summary>
        /// Returns the first n code points; an n past the end returns the whole text.
        /// </summary>
        public static string PrefixString(string text, int n) =>
            ConcatStrings(GetCharacters(text).Take(n));

        /// <summary>
        /// Skips the first n code points and returns the rest: ("hello", 2) gives "llo".
        /// </summary>
        public static string SuffixString(string text, int n) =>
            ConcatStrings(GetCharacters(text).Skip(n));

        public static int IndexOf<T>(IReadOnlyList<T> sequence, IReadOnlyCollection<T> subSequence,
            IEqualityComparer<T> equalityComparer = null)
        {
            // An empty subsequence returns -1, not 0. A subsequence longer than the sequence skips
            // the loop and also returns -1.
            if (subSequence.Count == 0)
                return -1;
            if (equalityComparer == null)
                equalityComparer = EqualityComparer<T>.Default;
            for (var i = 0; i <= sequence.Count - subSequence.Count; i++)
            {
                if (subSequence.SequenceEqual(GetSubSequence(sequence, i), equalityComparer))
                    return i;
            }
            return -1;

            IEnumerable<T> GetSubSequence(IReadOnlyList<T> seq, int startIndex)
            {
                for (var i = 0; i < subSequence.Count; i++)
                    yield return seq[startIndex + i];
            }
        }

        /// <summary>
        /// An empty prefix always matches, and a sequence shorter than the prefix never does. Only
        /// as many items of the sequence are read as the prefix has.
        /// </summary>
        public static bool StartsWith<T>(IEnumerable<T> sequence, IEnumerable<T> prefix, IEqualityComparer<T> equalityComparer=null)
        {
            if (equalityComparer == null)
                equalityComparer = EqualityComparer<T>.Default;
            using (var en = sequence.GetEnumerator())
            using (var prfx = prefix.GetEnumerator())
            {
                while (prfx.MoveNext())
                {
                    if (!en.MoveNext())
                        return false;
                    if (!equalityComparer.Equals(prfx.Current, en.Current))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// An empty suffix matches; a suffix longer than the sequence does not.
        /// </summary>
        public static bool EndsWith<T>(IReadOnlyList<T> sequence, IReadOnlyCollection<T> suffix, IEqualityComparer<T> equalityComparer=null)
        {
            if (equalityComparer == null)
                equalityComparer = EqualityComparer<T>.Default;
            var sequenceOffset = sequence.Count - suffix.Count;
            if (sequenceOffset < 0)
                return false;
            foreach (var item in suffix)
            {
                if (!equalityComparer.Equals(item, sequence[sequenceOffset]))
                    return false;
                sequenceOffset++;
            }
            return true;
        }

        public abstract class AffixFinder : IEnumerable<string>
        {
            protected readonly Trie<int> _affixes = new Trie<int>();

            public AffixFinder()
            {
            }

            /// <summary>
            /// Add calls the abstract EnumerateCodePoints before a derived constructor body runs,
            /// so overrides must not depend on state set there.
            /// </summary>
            public AffixFinder(IEnumerable<string> affixes)
            {
                foreach (var affix in affixes)
                    Add(affix);
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
            public abstract IEnumerator<string> GetEnumerator();

            protected abstract IEnumerable<int> EnumerateCodePoints(string text);

            public void Add(string affix)
            {
                _affixes.Add(EnumerateCodePoints(affix));
            }

            /// <summary>
            /// Lengths are in code points, and 0 is read as no match.
            /// </summary>
            public bool Find(string text, out int length)
            {
                length = FindAll(text).FirstOrDefault();
                return length != 0;
            }

            public bool FindLongest(string text, out int length)
            {
                length = FindAll(text).LastOrDefault();
                return length != 0;
            }

            public IEnumerable<int> FindAll(string text)
            {
                return _affixes.PathPrefixes(EnumerateCodePoints(text))
                    .Select(pfx => pfx.Count);
            }
        }

        public class PrefixFinder : AffixFinder
        {
            public PrefixFinder()
            {
            }

            public PrefixFinder(IEnumerable<string> prefixes)
                : base(prefixes)
            {
            }

            protected override IEnumerable<int> EnumerateCodePoints(string text) =>
                GetCodePoints(text);

            public override IEnumerator<string> GetEnumerator() =>
                _affixes.Select(cp => ConcatCodePoints(cp)).GetEnumerator();
        }

        public class SuffixFinder : AffixFinder
        {
            public SuffixFinder()
            {
            }

            public SuffixFinder(IEnumerable<string> suffixes)
                : base(suffixes)
            {
            }

            /// <summary>
            /// Suffixes are stored and searched back to front, so "ing" is stored as g, n, i and
            /// text is read from its end.
            /// </summary>
            protected override IEnumerable<int> EnumerateCodePoints(string text) =>
                GetCodePointsReverse(text);

            /// <summary>
            /// Reverses each stored sequence back, so "ing" is enumerated as "ing".
            /// </summary>
            public override IEnumerator<string> GetEnumerator() =>
                _affixes.Select(cp => ConcatCodePoints(cp.Reverse()))
                    .GetEnumerator();
        }

        public class IgnoreCaseEqualityComparer : IEqualityComparer<string>
        {
            public IgnoreCaseEqualityComparer(CultureInfo cultureInfo)
            {
                CultureInfo = cultureInfo;
            }

            public CultureInfo CultureInfo { get; }

            public bool Equals(string x, string y) =>
                CultureInfo.CompareInfo.Compare(x, y, CompareOptions.IgnoreCase) == 0;

            /// <summary>
            /// Hashes the culture's lowercase form so that strings differing only in case hash
            /// alike.
            /// </summary>
            public int GetHashCode(string obj) =>
                CultureInfo.TextInfo.ToLower(obj).GetHashCode();
        }
    }
}
