/*
 * German tokenizer that sets up the punctuation tables and abbreviation list for BasicTokenizer,
 * plus static helpers that split compound words. TrySeparateCompoundedWords runs two parsers: one
 * strips known adjective suffixes from the end, the other strips known verb prefixes from the
 * front. It returns each parse that found at least one affix as a ParsedCompound holding the
 * remaining root and the removed affixes. All of these helpers are lazy iterators, so the parsing
 * reruns each time a result is enumerated.
 */
namespace Briteza.LanguageModel.German {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Globalization;
    using Briteza.LanguageModel.Core;
    using Briteza.LanguageModel.Core.Impl;
    using Briteza.LanguageModel.Core.EntityModel;

    public class GermanTokenizer : BasicTokenizer {
        public static readonly IWordSet NounToAdjSuffixes = new WordSet() { "bar", "isch", "lich", "los", "arm", "reich", "frei", "sam", "ig", "haft" };
        public static readonly IWordSet VerbPrefixes = new WordSet() { "auf", "ab", "an", "aus", "hinter", "über", "um", "unter", "vor", "vorbei", "vorher", "zurück", "be", "ent", "ver", "zer", "los", "rein", "raus", "hin", "her", "mit" };
        /// <summary>
        /// The static fields are initialized in textual order, so the word sets above must stay
        /// declared before these finders that are built from them.
        /// </summary>
        protected static SuffixFinder NounToAdjSuffixFinder = new SuffixFinder(NounToAdjSuffixes);
        protected static PrefixFinder VerbPrefixFinder = new PrefixFinder(VerbPrefixes);
        /// <summary>
        /// "(" is the only mark whose two flags are reversed relative to the others.
        /// </summary>
        protected override Dictionary<string, bool[]> InterwordPunctuations { get; } = new Dictionary<string, bool[]>() { { ".", new bool[] { true, false } }, { "!", new bool[] { true, false } }, { "?", new bool[] { true, false } }, { ",", new bool[] { true, false } }, { ":", new bool[] { true, false } }, { ";", new bool[] { true, false } }, { ")", new bool[] { true, false } }, { "(", new bool[] { false, true } } };
        protected override HashSet<string> OnlyInterwordPunctuationChars { get; } = new HashSet<string>() { "!", "?", ";", ")", "(" };
        protected override Dictionary<string, TokenSplitDelegate[]> InterwordPunctuationSplitDelegates { get; } = new Dictionary<string, TokenSplitDelegate[]>() { { ".", new TokenSplitDelegate[] { DoNotSplitNumbersDelegate, DoNotSplitInternetAddressDelegate, DoNotSplitDateDelegate } }, { ",", new TokenSplitDelegate[] { DoNotSplitNumbersDelegate } }, { ":", new TokenSplitDelegate[] { DoNotSplitTimeDelegate, DoNotSplitInternetAddressDelegate } } };
        protected override Dictionary<string, bool> Abbreviations { get; } = new Dictionary<string, bool>() { { "Fr.", true }, { "Hr.", true }, { "Dr.", true }, { "Sek.", false }, { "z.B.", false }, { "bspw.", false }, { "bzw.", false }, { "usw.", false } };
        public GermanTokenizer(CultureInfo cultureInfo)
        : base(cultureInfo) { }

        /// <summary>
        /// The first token is the root and the rest are affixes. An empty token sequence leaves
        /// Root null and Affixes empty, and Affixes stays a lazy Skip over the caller's sequence.
        /// </summary>
        public struct ParsedCompound {
            public string POS { get; }
            public string Root { get; }
            public IEnumerable<string> Affixes { get; }
            public ParsedCompound(string pos, IEnumerable<string> tokens) {
                POS = pos;
                this.Root = tokens.FirstOrDefault();
                this.Affixes = tokens.Skip(1);
            }
        }

        /// <summary>
        /// The ADJ parse is added before the VERB parse. Each one is kept only when it yields more
        /// than one part, which means at least one affix was removed.
        /// </summary>
        public static IEnumerable<ParsedCompound> TrySeparateCompoundedWords(string word) {
            var orderedWords = new List<ParsedCompound>();
            ParsedCompound nounToAdj;
            var amountdAffixes = TryParseNounToAdj(word);
            if (amountdAffixes.Count() > 1) {
                nounToAdj = new ParsedCompound("ADJ", amountdAffixes);
                orderedWords.Add(nounToAdj);
            }
            ParsedCompound VerbPrefix;
            var verbAffixes = TryParseVerb(word);
            if (verbAffixes.Count() > 1) {
                VerbPrefix = new ParsedCompound("VERB", verbAffixes);
                orderedWords.Add(VerbPrefix);
            }
            foreach (var word2 in orderedWords)
                yield return word2;
        }
        /// <summary>
        /// Repeatedly cuts a matched suffix off the end, working on a German-lowercased copy for
        /// matching. Both the original and the copy are cut at the same code-point length so they
        /// stay aligned. If the finder matches "los" in "ehrlos", the length goes from 6 to 3, and
        /// the parser yields "ehr" then "los".
        /// </summary>
        protected static IEnumerable<string> TryParseNounToAdj(string word) {
            var uniCharsLength = BasicTokenizer.CodePointLength(word);
            var wordLength = uniCharsLength;
            var stringbuilder = new CultureInfo("de").TextInfo.ToLower(word);
            var amountOfCompoundingAffixesStack = new Stack<string>();
            var affixLength = 0;
            while (GermanTokenizer.NounToAdjSuffixFinder.FindLongest(stringbuilder, out affixLength)) {
                wordLength -= affixLength;
                // Suffixes keep their original casing. Because a stack enumerates the last push
                // first, the affix nearest the root comes out first.
                amountOfCompoundingAffixesStack.Push(BasicTokenizer.SuffixString(word, wordLength));
                word = BasicTokenizer.PrefixString(word, wordLength);
                stringbuilder = BasicTokenizer.PrefixString(stringbuilder, wordLength);
            }
            // When affixes consume the whole word, no root is yielded, and ParsedCompound then
            // takes the first affix as Root.
            if (wordLength != 0) { yield return word; }
            foreach (var str in amountOfCompoundingAffixesStack) { yield return str; }
        }
        /// <summary>
        /// Mirror of the suffix parse that strips prefixes from the front. The pushed prefixes are
        /// lowercased, and the remaining word keeps its casing.
        /// </summary>
        protected static IEnumerable<string> TryParseVerb(string word) {
            var uniCharsLength = BasicTokenizer.CodePointLength(word);
            var wordLength = uniCharsLength;
            var stringbuilder = new CultureInfo("de").TextInfo.ToLower(word);
            var amountOfCompoundingAffixesStack = new Stack<string>();
            var affixLength = 0;
            while (GermanTokenizer.VerbPrefixFinder.FindLongest(stringbuilder, out affixLength)) {
                wordLength -= affixLength;
                amountOfCompoundingAffixesStack.Push(BasicTokenizer.PrefixString(word, affixLength).ToLower());
                word = BasicTokenizer.SuffixString(word, affixLength);
                stringbuilder = BasicTokenizer.SuffixString(stringbuilder, affixLength);
            }
            if (wordLength != 0) { yield return word; }
            foreach (var str in amountOfCompoundingAffixesStack) { yield return str; }
        }
    }
}
