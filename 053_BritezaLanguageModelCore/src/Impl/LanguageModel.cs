/*
 * Provides the shared machinery of a language model: it wraps a tokenizer, lexicon, POS tagger and
 * contraction model behind WordToken objects and builds inflection, grammar-rewriting and
 * symbol-lookup services on top of them. A subclass supplies tag and category tables and calls
 * Init, which must run before any other member and which builds the POS-class table and the
 * inflector groups. WordToken is the mutable unit passed between every part; inflectors change its
 * Text either in place or on a copy made by GetWordToken. Grammar processors each return a map
 * from tokens to replacement lists, which CoalesceGrammarProcessors chains across a sentence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Briteza.DataStructures;

namespace Briteza.LanguageModel.Core.Impl
{
    /// <summary>
    /// Subclasses provide TagMap, SymbolSearchPosCategoryNames and LanguageTagName, may fill
    /// _inflectorStrings and override the virtual hooks, and must call Init before the model is
    /// used, since nearly every member reads Lexicon, Tokenizer or TokenNormalizer.
    /// </summary>
    public abstract class LanguageModel : ILanguageModel
    {
        /// <summary>
        /// Tag category prefixes combined with LanguageTagName into the exclusion regexes below;
        /// the symbol providers receive those regexes as their excludeTagsRegex argument.
        /// </summary>
        private static readonly string LanguageSymbolTagCategory = "Language";
        private static readonly string AlphabetSymbolTagCategory = "Alphabet";
        /// <summary>
        /// Holds one DictionaryInflector per POS subclass of the lexicon, keyed by subclass name
        /// and class name; LoadInflectors fills it only when SupportsInflection is true, and
        /// DeepInflectionPredictor reads it to map model labels to inflectors.
        /// </summary>
        protected readonly DictionaryInflectorCollection _dictionaryInflectorCollection = new DictionaryInflectorCollection();
        private readonly InflectorCollectionImpl _inflectorCollection = new InflectorCollectionImpl();
        /// <summary>
        /// Maps a language name to that language's key-to-string table. GetLocalizedInflectorString
        /// falls back to the table stored under Name, so a subclass that uses it must add an entry
        /// under its own Name.
        /// </summary>
        protected readonly Dictionary<string, Dictionary<string, string>> _inflectorStrings = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Lazily built caches for the two tag-filter regex strings; each is built on first read
        /// and never reset.
        /// </summary>
        private string _multiCharacterTagFilter;
        private string _singleCharacterTagFilter;
        private GrammarProcessor _timeGrammarProcessor;

        /// <summary>
        /// Maps a tag written by the POS tagger onto the lexicon's POS class name, so a tagged
        /// morpheme's senses in that class can be looked up first.
        /// </summary>
        protected abstract IReadOnlyDictionary<string, string> TagMap { get; }
        /// <summary>
        /// Ordered list of lexicon categories that make a word worth searching on its own. The
        /// first category a word belongs to is the one recorded for it, and single-word results are
        /// emitted in this list's order.
        /// </summary>
        protected abstract IReadOnlyList<string> SymbolSearchPosCategoryNames { get; }
        protected abstract IReadOnlyDictionary<string, string> PosTaggerPosClassNameMap { get; }
        /// <summary>
        /// Inserted into a negative lookahead, so language tags naming this language are kept out
        /// of the exclusion while tags naming any other language fall inside it.
        /// </summary>
        protected abstract string LanguageTagName { get; }

        protected ILexicon Lexicon { get; private set; }
        protected IPosTagger PosTagger { get; private set; }
        protected IContractionModel ContractionModel { get; private set; }
        protected ITokenizer Tokenizer { get; private set; }
        protected ITokenNormalizer TokenNormalizer { get; private set; }

        /// <summary>
        /// Regex that matches a Language tag whose value does not start with LanguageTagName, or
        /// any Alphabet tag. For example, if LanguageTagName were Spanish, Language:French and
        /// Alphabet:Greek would both match while Language:Spanish would not. Used for text longer
        /// than one character.
        /// </summary>
        private string MultiCharacterTagFilter => _multiCharacterTagFilter ?? (_multiCharacterTagFilter = "(?:(" + LanguageSymbolTagCategory + ":(?!" + LanguageTagName + "))|(" + AlphabetSymbolTagCategory + ":.*))");
        /// <summary>
        /// Regex that matches only the foreign-language tags and leaves Alphabet tags unmatched;
        /// chosen for one-character text, so Alphabet tags are not part of the exclusion for a
        /// single character.
        /// </summary>
        private string SingleCharacterTagFilter => _singleCharacterTagFilter ?? (_singleCharacterTagFilter = LanguageSymbolTagCategory + ":(?!" + LanguageTagName + ")");

        /// <summary>
        /// When true, CoalesceGrammarProcessors lets a processor re-examine the tokens it has just
        /// inserted; when false it skips past them.
        /// </summary>
        protected virtual bool RecurseGrammarProcessors => false;

        protected GrammarProcessor TimeGrammarProcessor
        {
            // Built on first read from CultureInfo and then cached, so it must not be read before
            // Init has set CultureInfo.
            get { return _timeGrammarProcessor ?? (_timeGrammarProcessor = MakeTimeGrammarProcessor(CultureInfo)); }
        }

        public virtual string Name { get; private set; }
        public CultureInfo CultureInfo { get; private set; }
        public IWordPredictor WordPredictor { get; private set; }
        public IKeyboardKeyModifier KeyboardKeyModifier { get; private set; }
        /// <summary>
        /// Snapshot made by LoadPosClasses during Init: each lexicon POS class mapped to a list of
        /// its subclasses.
        /// </summary>
        public IReadOnlyDictionary<IPosClass, IReadOnlyList<IPosSubclass>> PosClasses { get; private set; }

        public IInflectorCollection InflectorCollection => _inflectorCollection;

        /// <summary>
        /// Builds an inflector whose choices depend on the preceding context. Cast throws when the
        /// sequence is null or holds anything other than this class's WordToken type; that
        /// exception is caught and a null context is passed on, so the default PredictiveInflector
        /// then has no inner inflectors and every TryInflect returns null.
        /// </summary>
        public IInflector GetPredictiveInflector(IEnumerable<IWordToken> precedingContextTokens, int modelKey = 0)
        {
            List<WordToken> precedingContextWordTokens;
            try
            {
                precedingContextWordTokens = precedingContextTokens.Cast<WordToken>().ToList();
            }
            catch (Exception)
            {
                precedingContextWordTokens = null;
            }

            return FactoryPredictiveInflector(precedingContextWordTokens, modelKey);
        }

        /// <summary>
        /// Default for languages without null-subject support, matching
        /// SupportsNullSubjectInflection being false: both outputs are null and the result is
        /// false.
        /// </summary>
        public virtual bool GetNullSubjectInflector(string subject, out IInflector inflector, out Func<IReadOnlyList<IWordToken>, int, bool> validateFunc)
        {
            inflector = null;
            validateFunc = null;
            return false;
        }

        /// <summary>
        /// Capitalizes a sentence-initial token in place. Only this class's WordToken is changed;
        /// any other IWordToken, or a token with null or empty text, is left alone. Setting Text
        /// clears the token's cached normalized text and morphemes, so tags must be recomputed
        /// afterwards.
        /// </summary>
        public virtual void InflectWordTokenForStartOfSentence(IWordToken startWordToken)
        {
            var wordToken = startWordToken as WordToken;
            var text = wordToken?.Text;
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // Internet addresses are lowercased character by character with the model's culture
            // instead of being capitalized, and the method returns without touching the first
            // character separately.
            if (Utils.IsInternetAddress(wordToken.Text))
            {
                wordToken.Text = BasicTokenizer.ConcatStrings(BasicTokenizer.GetCharacters(wordToken.Text).Select(c => c.ToLower(CultureInfo)));
                return;
            }

            // GetCharacters yields strings, so the culture-aware string ToUpper applies; only the
            // first element is uppercased and the remaining elements are passed unchanged to
            // ConcatStrings to rebuild the text.
            var firstCharacterUpper = BasicTokenizer.GetCharacters(text).FirstOrDefault().ToUpper(CultureInfo);
            wordToken.Text = BasicTokenizer.ConcatStrings(BasicTokenizer.GetCharacters(text).Skip(1), firstCharacterUpper);
        }

        public string GetLocalizedInflectorString(string language, string key)
        {
            Dictionary<string, string> currentStrings;
            if (!_inflectorStrings.TryGetValue(language, out currentStrings))
            {
                // An unknown language falls back to the model's own table; if no table is stored
                // under Name either, the indexer throws KeyNotFoundException.
                currentStrings = _inflectorStrings[Name];
            }

            string value;
            // A missing key yields null rather than an exception.
            if (!currentStrings.TryGetValue(key, out value))
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// Runs every grammar processor over the sentence and returns a lookup from an input token
        /// to its replacement, or null when no processor changed anything. The lookup returns null
        /// for an untouched token, an empty list for a token that should be removed, and one or
        /// more tokens for a replacement.
        /// </summary>
        public Func<IWordToken, IReadOnlyList<IWordToken>> GetGrammarUpdater(IReadOnlyList<IWordToken> sentence)
        {
            // No copy is made, so tokens owned by this model keep their identity and the returned
            // lookup finds them by reference; a token from another model or another IWordToken
            // type is wrapped in a new object, and the lookup matches only that new object.
            var wordTokenSentence = sentence.Select(t => GetWordToken(t, false)).ToList();
            var processorDict = CoalesceGrammarProcessors(GetGrammarProcessors(), wordTokenSentence, RecurseGrammarProcessors);
            return processorDict == null ? null : new Func<IWordToken, IReadOnlyList<IWordToken>>(token =>
            {
                IReadOnlyList<IWordToken> replacement;
                return processorDict.TryGetValue(token, out replacement) ? replacement : null;
            });
        }

        public IEnumerable<IEnumerable<IWordToken>> SentenceTokenize(string text)
        {
            // Each sentence is materialized into a list of WordToken objects owned by this model,
            // while the outer sequence stays lazy.
            return Tokenizer.SentenceTokenize(text).Select(sentence => sentence.Select(t => new WordToken(t, this)).ToList());
        }

        public IEnumerable<IWordToken> WordTokenize(string text)
        {
            return Tokenizer.WordTokenize(text).Select(t => new WordToken(t, this));
        }

        public string UnboundTokenSeparator => Tokenizer.UnboundTokenSeparator;

        public IWordToken FactoryWordToken(string text)
        {
            return new WordToken(text, this);
        }

        public IWordToken FactoryWordToken(IWordToken wordToken)
        {
            // Always returns a WordToken of this model; a token it already owns is copied with the
            // copy constructor, so changes to the result leave the argument untouched.
            return GetWordToken(wordToken, true);
        }

        public string Join(IEnumerable<IWordToken> wordTokens)
        {
            return Tokenizer.Join(wordTokens.Select(wt => wt.Text));
        }

        public TokenBinding GetBinding(IWordToken token1, IWordToken token2)
        {
            // Null tokens are passed on as null text and handled by the tokenizer.
            return Tokenizer.GetBinding(token1?.Text, token2?.Text);
        }

        public string GetSeparator(IWordToken token1, IWordToken token2)
        {
            return Tokenizer.GetSeparator(token1?.Text, token2?.Text);
        }

        public bool IsCompleteSentence(IEnumerable<IWordToken> tokens, IWordToken nextToken)
        {
            // The next token may be null and is forwarded as null text.
            return Tokenizer.IsCompleteSentence(tokens.Select(t => t.Text), nextToken?.Text);
        }

        public bool IsInterwordPunctuation(string character)
        {
            return Tokenizer.IsInterwordPunctuation(character);
        }

        public bool IsOnlyInterwordPunctuation(string character)
        {
            return Tokenizer.IsOnlyInterwordPunctuation(character);
        }

        public IEnumerable<string> GetMorphemes(IEnumerable<IWordToken> wordTokens)
        {
            // Each token's morphemes come from WordToken.TaggedMorphemes, which splits text with
            // the contraction model on first use; a token the model cannot split contributes its
            // whole text as one morpheme.
            return wordTokens.Select(wt => GetWordToken(wt, false)).SelectMany(m => m.TaggedMorphemes).Select(m => m.Text);
        }

        /// <summary>
        /// Splits text into words, each paired with the separator text that precedes it, and
        /// returns whatever follows the last word in trailingWhitespace. The tokenizer reports word
        /// spans and separator spans separately; they are merged by start index and separator text
        /// is accumulated until the next word.
        /// </summary>
        public IReadOnlyList<(string Separator, IWordToken WordToken)> WordParse(string text, out string trailingWhitespace)
        {
            var wordParse = new List<(string Separator, IWordToken WordToken)>();
            var (wordIndices, separatorIndices) = Tokenizer.WordParse(text);

            var wordPairs = wordIndices.Select(w => (WordIndex: w.Item1, Length: w.Item2, IsWord: true));
            var separatorPairs = separatorIndices.Select(w => (WordIndex: w.Item1, Length: w.Item2, IsWord: false));
            var sbSeparator = "";
            // OrderBy is a stable sort, so if a word span and a separator span start at the same
            // index the word, which comes first in the concatenation, is handled first.
            foreach (var (WordIndex, Length, IsWord) in wordPairs.Concat(separatorPairs).OrderBy(w => w.WordIndex))
            {
                var tokenText = text.Substring(WordIndex, Length);
                if (IsWord)
                {
                    var wordToken = new WordToken(tokenText, this);
                    // Separator text before the first word is kept whole; only between two words
                    // is the tokenizer's own separator removed.
                    if (wordParse.Count > 0)
                    {
                        var previousWordToken = wordParse[wordParse.Count - 1].WordToken;
                        // The separator the tokenizer would itself put between the two words is
                        // removed once, at its first occurrence, so joining later restores it. For
                        // example, if that separator is a single space and the text had two spaces
                        // between the words, the stored separator becomes one space.
                        var previousSeparation = GetSeparator(previousWordToken, wordToken);
                        if (previousSeparation.Length > 0)
                        {
                            var matchIndex = sbSeparator.IndexOf(previousSeparation);
                            if (matchIndex >= 0)
                            {
                                sbSeparator = sbSeparator.Remove(matchIndex, previousSeparation.Length);
                            }
                        }
                    }

                    wordParse.Add((Separator: sbSeparator, WordToken: wordToken));
                    sbSeparator = "";
                }
                else
                {
                    sbSeparator += tokenText;
                }
            }

            // Separators after the last word are never attached to a word, so they are returned
            // here; for text with no words this is all of the separator text.
            trailingWhitespace = sbSeparator;
            return wordParse;
        }

        public virtual ITransliteration DefaultKeyboardTransliteration { get; } = null;

        public IEnumerable<string> GetLemmas(string word)
        {
            // Lemmatize yields pairs whose first item is a lemma and whose second is a POS class
            // name, as GetAllForms and GetLexemes use them.
            return Lexicon.Lemmatize(word).Select(t => t.Item1);
        }

        public IEnumerable<string> GetPosClasses(string word)
        {
            return Lexicon.Lemmatize(word).Select(t => t.Item2);
        }

        public int GetRawLexemeFrequency(string word)
        {
            return Lexicon.GetRawLexemeFrequency(word);
        }

        public IEnumerable<string> GetAllForms(string word)
        {
            // Every form of every lemma reading of the word, with duplicates across readings
            // removed.
            return Lexicon.Lemmatize(word).SelectMany(t => Lexicon.GetAllWordForms(t.Item1, t.Item2)).Distinct();
        }

        public IEnumerable<ILexeme> GetLexemes(string word)
        {
            // A new token is made so that its per-token lexeme cache is used; each lexeme is
            // looked up by the class of one lemmatization reading.
            var wordToken = new WordToken(word, this);
            return Lexicon.Lemmatize(wordToken.Text).Select(t => wordToken.GetLexeme(t.Item2));
        }

        public virtual string GetPredictedPartOfSpeechForTokenAtIndex(IReadOnlyList<IWordToken> sentenceTokens, int index)
        {
            // For this model's tokens KeyText is used, so an inflected token is still classified
            // by the word it was created from. The base ignores the rest of the sentence and
            // returns the class of the first lemmatization reading, or an empty string when the
            // lexicon has none.
            var wordTokenText = (sentenceTokens[index] as WordToken)?.KeyText ?? sentenceTokens[index].Text;
            return Lexicon.Lemmatize(wordTokenText).FirstOrDefault()?.Item2 ?? string.Empty;
        }


        public virtual IWordSet GetWordSet(string name)
        {
            return Lexicon.GetWordSet(name);
        }

        public IWordToken TryGetContraction(IWordToken firstWordToken, IWordToken secondWordToken, out ContractionUsage usage, out bool resymbolate)
        {
            // The contraction model works on the surface text of both tokens and sets usage and
            // resymbolate even when it returns null.
            var contraction = ContractionModel.GetContraction(firstWordToken.Text, secondWordToken.Text, out usage, out resymbolate);
            // No copies are made, so a token already owned by this model becomes a part of the
            // contraction object itself, and the contraction constructor replaces its morphemes
            // with untagged copies.
            return contraction == null ? null : new WordToken(contraction, GetWordToken(firstWordToken, false), GetWordToken(secondWordToken, false), this);
        }

        /// <summary>
        /// Yields symbols for free text in stages: the whole trimmed text, then adjacent word
        /// pairs, then single words grouped by category, then phrases containing each such word. A
        /// symbol id is yielded at most once per enumeration. Words count only if the lexicon
        /// places them in one of SymbolSearchPosCategoryNames; if none does, only whole-text
        /// results are produced.
        /// </summary>
        public virtual IEnumerable<TSymbol> SymbolSearch<TSymbol>(
            string text,
            Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider,
            Func<int, string, TSymbol> symbolFromSymbolIdProvider,
            Func<InflectionSenseFlags, bool> flagsPredicate = null,
            Func<string, IEnumerable<int>> fallbackSymbolIdFromTextProvider = null,
            int maxSymbolSearchTokens = 0
        ) where TSymbol : class
        {
            // The seen-id set lives inside the iterator, so each enumeration of the result starts
            // with an empty set. An id is recorded before the provider runs, so an id whose
            // provider call returns null under one tag filter is not retried under another.
            var seenSymbolIds = new HashSet<int>();
            Func<int, string, TSymbol> uniqueSymbolFromSymbolIdProvider = (symboldId, excludeTagsRegex) =>
            {
                if (!seenSymbolIds.Add(symboldId))
                {
                    return null;
                }

                return symbolFromSymbolIdProvider(symboldId, excludeTagsRegex);
            };

            // Trim throws on null text, but since this is an iterator the exception appears only
            // on the first MoveNext.
            text = text.Trim();
            foreach (var symbol in GetSymbolsForText(text, symbolIdsFromSenseIdProvider, uniqueSymbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider))
            {
                yield return symbol;
            }

            // A maxSymbolSearchTokens of zero or less means no cap; a positive value keeps only
            // that many leading tokens.
            var wordTokens = maxSymbolSearchTokens <= 0 ? Tokenizer.WordTokenize(text).ToList() : Tokenizer.WordTokenize(text).Take(maxSymbolSearchTokens).ToList();
            var interestingWords = new List<(string, string)>();
            foreach (var word in wordTokens)
            {
                var firstMatchedPartOfSpeech = SymbolSearchPosCategoryNames.FirstOrDefault(posCategoryName => Lexicon.IsMemberOf(word, posCategoryName));
                if (firstMatchedPartOfSpeech != null)
                {
                    interestingWords.Add((word, firstMatchedPartOfSpeech));
                }
            }

            if (interestingWords.Count == 0)
            {
                yield break;
            }

            // Pairs need at least two tokens; a one-token text goes straight to the phrase search
            // below.
            if (wordTokens.Count > 1)
            {
                List<TSymbol> pairSymbols = new List<TSymbol>();
                Dictionary<string, List<TSymbol>> splitPairSymbols = new Dictionary<string, List<TSymbol>>();
                // previousWord is updated for every token, so a pair joins the immediately
                // preceding token, whether or not that token belongs to a category, with the
                // current categorized word.
                string previousWord = null;
                foreach (var word in wordTokens)
                {
                    var firstMatchedPartOfSpeech = SymbolSearchPosCategoryNames.FirstOrDefault(posCategoryName => Lexicon.IsMemberOf(word, posCategoryName));
                    if (firstMatchedPartOfSpeech != null)
                    {
                        if (previousWord != null)
                        {
                            // The pair text is rebuilt with the tokenizer's own join, so it
                            // carries whatever separator the tokenizer places between the two
                            // words.
                            var wordText = Tokenizer.Join(new[] { previousWord, word });
                            foreach (var symId in GetSymbolsForText(wordText, symbolIdsFromSenseIdProvider, uniqueSymbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider))
                            {
                                if (symId != null)
                                {
                                    pairSymbols.Add(symId);
                                }
                            }
                        }

                        // Single-word symbols are buffered under the word's first matched category
                        // and released only after all pair symbols, so pair matches always come
                        // first.
                        foreach (var symId in GetSymbolsForText(word, symbolIdsFromSenseIdProvider, uniqueSymbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider))
                        {
                            if (symId != null)
                            {
                                List<TSymbol> list;
                                if (!splitPairSymbols.TryGetValue(firstMatchedPartOfSpeech, out list))
                                {
                                    list = new List<TSymbol>();
                                    splitPairSymbols[firstMatchedPartOfSpeech] = list;
                                }

                                list.Add(symId);
                            }
                        }
                    }

                    previousWord = word;
                }

                foreach (var symbol in pairSymbols)
                {
                    yield return symbol;
                }

                // Grouped single-word symbols are emitted in the order of
                // SymbolSearchPosCategoryNames, not in word order; if the category list were verbs
                // then nouns, a verb at the end of the text would be yielded before a noun at the
                // start.
                foreach (var posClass in SymbolSearchPosCategoryNames)
                {
                    if (splitPairSymbols.TryGetValue(posClass, out var symbols))
                    {
                        foreach (var symbol in symbols)
                        {
                            yield return symbol;
                        }
                    }
                }
            }

            // Last stage: senses of lexicon phrases containing each categorized word; the tag
            // filter is chosen per word by its length, not by the length of the whole text.
            foreach (var (interestingWord, posClassName) in interestingWords)
            {
                var matchingSenseIds = Lexicon.GetSenseIdsForPhrasesContainingWord(interestingWord);
                var tagFilter = interestingWord.Length == 1 ? SingleCharacterTagFilter : MultiCharacterTagFilter;
                IEnumerable<TSymbol> symbols = matchingSenseIds.SelectMany(symbolIdsFromSenseIdProvider).Select(symId => uniqueSymbolFromSymbolIdProvider(symId, tagFilter));
                foreach (var symbol in symbols)
                {
                    if (symbol != null)
                    {
                        yield return symbol;
                    }
                }
            }
        }

        /// <summary>
        /// Same staged search as SymbolSearch, but ids and symbols travel with a display label.
        /// Deduplication is by the integer id alone, so when one id arrives with several labels
        /// only the first label seen is kept.
        /// </summary>
        public virtual IEnumerable<Tuple<TSymbol, string>> SymbolSearchWithLabels<TSymbol>(
            string text,
            Func<int, IEnumerable<int>> relatedSenseIdsFromSenseIdProvider,
            Func<Tuple<int, string>, IEnumerable<Tuple<int, string>>> symbolIdsFromSenseIdProvider,
            Func<Tuple<int, string>, string, Tuple<TSymbol, string>> symbolFromSymbolIdProvider,
            Func<InflectionSenseFlags, bool> flagsPredicate = null,
            Func<string, IEnumerable<Tuple<int, string>>> fallbackSymbolIdFromTextProvider = null,
            int maxSymbolSearchTokens = 0
        ) where TSymbol : class
        {
            var seenSymbolIds = new HashSet<int>();
            Func<Tuple<int, string>, string, Tuple<TSymbol, string>> uniqueSymbolFromSymbolIdProvider = (symbolId, excludeTagsRegex) =>
            {
                if (!seenSymbolIds.Add(symbolId.Item1))
                {
                    return null;
                }

                return symbolFromSymbolIdProvider(symbolId, excludeTagsRegex);
            };

            text = text.Trim();
            foreach (var symbol in GetSymbolsWithLabelsForText(text, relatedSenseIdsFromSenseIdProvider, symbolIdsFromSenseIdProvider, uniqueSymbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider))
            {
                yield return symbol;
            }

            var wordTokens = maxSymbolSearchTokens <= 0 ? Tokenizer.WordTokenize(text).ToList() : Tokenizer.WordTokenize(text).Take(maxSymbolSearchTokens).ToList();
            var interestingWords = new List<(string, string)>();
            foreach (var word in wordTokens)
            {
                var firstMatchedPartOfSpeech = SymbolSearchPosCategoryNames.FirstOrDefault(posCategoryName => Lexicon.IsMemberOf(word, posCategoryName));
                if (firstMatchedPartOfSpeech != null)
                {
                    interestingWords.Add((word, firstMatchedPartOfSpeech));
                }
            }

            if (interestingWords.Count == 0)
            {
                yield break;
            }

            if (wordTokens.Count > 1)
            {
                List<Tuple<TSymbol, string>> pairSymbols = new List<Tuple<TSymbol, string>>();
                Dictionary<string, List<Tuple<TSymbol, string>>> splitPairSymbols = new Dictionary<string, List<Tuple<TSymbol, string>>>();
                string previousWord = null;
                foreach (var word in wordTokens)
                {
                    var firstMatchedPartOfSpeech = SymbolSearchPosCategoryNames.FirstOrDefault(posCategoryName => Lexicon.IsMemberOf(word, posCategoryName));
                    if (firstMatchedPartOfSpeech != null)
                    {
                        if (previousWord != null)
                        {
                            var wordText = Tokenizer.Join(new[] { previousWord, word });
                            foreach (var symId in GetSymbolsWithLabelsForText(wordText, relatedSenseIdsFromSenseIdProvider, symbolIdsFromSenseIdProvider, uniqueSymbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider))
                            {
                                if (symId != null)
                                {
                                    pairSymbols.Add(symId);
                                }
                            }
                        }

                        foreach (var symId in GetSymbolsWithLabelsForText(word, relatedSenseIdsFromSenseIdProvider, symbolIdsFromSenseIdProvider, uniqueSymbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider))
                        {
                            if (symId != null)
                            {
                                List<Tuple<TSymbol, string>> list;
                                if (!splitPairSymbols.TryGetValue(firstMatchedPartOfSpeech, out list))
                                {
                                    list = new List<Tuple<TSymbol, string>>();
                                    splitPairSymbols[firstMatchedPartOfSpeech] = list;
                                }

                                list.Add(symId);
                            }
                        }
                    }

                    previousWord = word;
                }

                foreach (var symbol in pairSymbols)
                {
                    yield return symbol;
                }

                foreach (var posClass in SymbolSearchPosCategoryNames)
                {
                    if (splitPairSymbols.TryGetValue(posClass, out var symbols))
                    {
                        foreach (var symbol in symbols)
                        {
                            yield return symbol;
                        }
                    }
                }
            }

            foreach (var (interestingWord, posClassName) in interestingWords)
            {
                // Each phrase sense is labelled with the lexicon's best display label for it in
                // terms of this word, or with the word itself when the lexicon has none.
                var matchingSenseSymbolIds = Lexicon.GetSenseIdsForPhrasesContainingWord(interestingWord).Select(s =>
                {
                    var parentLabel = Lexicon.GetBestDisplayLabelForSenseId(s, interestingWord);
                    return new Tuple<int, string>(s, parentLabel ?? interestingWord);
                });
                var tagFilter = interestingWord.Length == 1 ? SingleCharacterTagFilter : MultiCharacterTagFilter;
                IEnumerable<Tuple<TSymbol, string>> symbols = matchingSenseSymbolIds.SelectMany(symbolIdsFromSenseIdProvider).Select(symId => uniqueSymbolFromSymbolIdProvider(symId, tagFilter));
                foreach (var symbol in symbols)
                {
                    if (symbol != null)
                    {
                        yield return symbol;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the lexicon's sense search with the given match options and pairs each new symbol
        /// with the label of the sense it came from. One tag filter, chosen from the trimmed term's
        /// length, applies to all senses, and a symbol reached through several senses is returned
        /// only under the first.
        /// </summary>
        public IEnumerable<Tuple<TSymbol, string>> BoardmakerSymbolSearch<TSymbol>(
            string searchTerm,
            MatchOptions matchOptions,
            Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider,
            Func<int, string, TSymbol> symbolFromSymbolIdProvider) where TSymbol : class
        {
            var seenSymbolIds = new HashSet<int>();
            Func<int, string, TSymbol> uniqueSymbolFromSymbolIdProvider = (symboldId, excludeTagsRegex) =>
            {
                if (!seenSymbolIds.Add(symboldId))
                {
                    return null;
                }

                return symbolFromSymbolIdProvider(symboldId, excludeTagsRegex);
            };

            searchTerm = searchTerm.Trim();
            var tagFilter = searchTerm.Length == 1 ? SingleCharacterTagFilter : MultiCharacterTagFilter;
            // Sense results arrive as pairs of id and label; their order decides which label a
            // shared symbol gets.
            foreach (var sense in Lexicon.SenseSearch(searchTerm, matchOptions))
            {
                var senseId = sense.Item1;
                var senseLabel = sense.Item2;
                var symbols = symbolIdsFromSenseIdProvider(senseId).Select(symbolId => uniqueSymbolFromSymbolIdProvider(symbolId, tagFilter)).Where(symbol => symbol != null);
                foreach (var symbol in symbols)
                {
                    yield return new Tuple<TSymbol, string>(symbol, senseLabel);
                }
            }
        }

        /// <summary>
        /// Returns, for each word the lexicon's pattern search matches, that word with a lazy
        /// sequence of its symbols. The tag filter comes from the requested wordLength rather than
        /// from each word.
        /// </summary>
        public IEnumerable<Tuple<string, IEnumerable<TSymbol>>> BoardmakerPatternSymbolSearch<TSymbol>(
            int wordLength,
            string regexPattern,
            Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider,
            Func<int, string, TSymbol> symbolFromSymbolIdProvider) where TSymbol : class
        {
            var tagFilter = wordLength == 1 ? SingleCharacterTagFilter : MultiCharacterTagFilter;
            foreach (var match in Lexicon.PatternSenseSearch(wordLength, regexPattern))
            {
                var word = match.Item1;
                var senseIds = match.Item2;
                // A fresh seen-id set per word lets the same symbol appear under different words
                // but only once under each. The set is captured by the lazy inner sequence, so
                // only its first enumeration yields symbols; a second pass finds every id already
                // seen.
                var seenSymbolIds = new HashSet<int>();
                Func<int, string, TSymbol> uniqueSymbolFromSymbolIdProvider = (symboldId, excludeTagsRegex) =>
                {
                    if (!seenSymbolIds.Add(symboldId))
                    {
                        return null;
                    }

                    return symbolFromSymbolIdProvider(symboldId, excludeTagsRegex);
                };

                var symbols = senseIds.SelectMany(symbolIdsFromSenseIdProvider).Select(symbolId => uniqueSymbolFromSymbolIdProvider(symbolId, tagFilter)).Where(symbol => symbol != null);
                yield return new Tuple<string, IEnumerable<TSymbol>>(word, symbols);
            }
        }

        /// <summary>
        /// Finds labelled symbols for exact text. Text of the form #n#, with n an integer, is first
        /// tried as a direct symbol id with a null label and no tag filter; if that yields null the
        /// text is looked up as ordinary words.
        /// </summary>
        public IEnumerable<Tuple<TSymbol, string>> GetSymbolsWithLabelsForText<TSymbol>(
            string text,
            Func<int, IEnumerable<int>> relatedSenseIdsFromSenseIdProvider,
            Func<Tuple<int, string>, IEnumerable<Tuple<int, string>>> symbolIdsFromSenseIdProvider,
            Func<Tuple<int, string>, string, Tuple<TSymbol, string>> symbolFromSymbolIdProvider,
            Func<InflectionSenseFlags, bool> flagsPredicate = null,
            Func<string, IEnumerable<Tuple<int, string>>> fallbackSymbolIdFromTextProvider = null) where TSymbol : class
        {
            // A length above 2 ensures at least one character between the two hash signs; #12#
            // gives id 12, while ## or a non-integer body such as #ab# goes to the lexicon path.
            if (text.Length > 2 && text[0] == '#' && text[text.Length - 1] == '#')
            {
                int textAsSymbolId;
                if (int.TryParse(text.Substring(1, text.Length - 2), out textAsSymbolId))
                {
                    var symbol = symbolFromSymbolIdProvider(new Tuple<int, string>(textAsSymbolId, null), null);
                    if (symbol != null)
                    {
                        return new[] { symbol };
                    }
                }
            }

            // Each matching sense contributes itself with its best display label, followed by its
            // related senses from the caller; a related sense without its own label inherits the
            // parent's, which may itself be null.
            var allSenseIds = Lexicon.GetAllSenseIds(text, flagsPredicate)
                .SelectMany(s =>
                {
                    var parentLabel = Lexicon.GetBestDisplayLabelForSenseId(s, text);
                    var childSenseIds = relatedSenseIdsFromSenseIdProvider(s);
                    return new List<Tuple<int, string>> { new Tuple<int, string>(s, parentLabel) }.Concat(childSenseIds.Select(r =>
                    {
                        var label = Lexicon.GetBestDisplayLabelForSenseId(r, text);
                        if (label == null)
                        {
                            label = parentLabel;
                        }

                        return new Tuple<int, string>(r, label);
                    }));
                });

            IEnumerable<Tuple<int, string>> symbolIds;
            if (fallbackSymbolIdFromTextProvider != null)
            {
                // Fallback ids are appended after sense-derived ids. Distinct on tuples compares
                // id and label together, so one id under two labels survives here and is reduced
                // only by an id-based check in the caller's provider, such as the one
                // SymbolSearchWithLabels wraps around it.
                symbolIds = allSenseIds.SelectMany(symbolIdsFromSenseIdProvider).Concat(fallbackSymbolIdFromTextProvider(text)).Distinct();
            }
            else
            {
                symbolIds = allSenseIds.SelectMany(symbolIdsFromSenseIdProvider).Distinct();
            }

            var tagFilter = text.Length == 1 ? SingleCharacterTagFilter : MultiCharacterTagFilter;
            // The result is lazy: the lexicon and providers run only as it is enumerated, and null
            // provider results are dropped.
            return symbolIds.Select(sym => symbolFromSymbolIdProvider(sym, tagFilter)).Where(s => s != null);
        }

        /// <summary>
        /// Unlabelled form of the exact-text lookup: an #n# direct id first, otherwise every sense
        /// the lexicon finds for the exact text that passes flagsPredicate, then fallback ids,
        /// deduplicated with the first occurrence kept.
        /// </summary>
        public IEnumerable<TSymbol> GetSymbolsForText<TSymbol>(string text, Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider, Func<int, string, TSymbol> symbolFromSymbolIdProvider, Func<InflectionSenseFlags, bool> flagsPredicate = null, Func<string, IEnumerable<int>> fallbackSymbolIdFromTextProvider = null) where TSymbol : class
        {
            // Same direct-id shortcut as in the labelled lookup; the direct lookup passes no tag
            // filter.
            if (text.Length > 2 && text[0] == '#' && text[text.Length - 1] == '#')
            {
                int textAsSymbolId;
                if (int.TryParse(text.Substring(1, text.Length - 2), out textAsSymbolId))
                {
                    var symbol = symbolFromSymbolIdProvider(textAsSymbolId, null);
                    if (symbol != null)
                    {
                        return new[] { symbol };
                    }
                }
            }

            var allSenseIds = Lexicon.GetAllSenseIds(text, flagsPredicate);
            IEnumerable<int> symbolIds;
            if (fallbackSymbolIdFromTextProvider != null)
            {
                symbolIds = allSenseIds.SelectMany(symbolIdsFromSenseIdProvider).Concat(fallbackSymbolIdFromTextProvider(text)).Distinct();
            }
            else
            {
                symbolIds = allSenseIds.SelectMany(symbolIdsFromSenseIdProvider).Distinct();
            }

            // One-character text uses the language-only filter, so a single letter is not excluded
            // by its Alphabet tag.
            var tagFilter = text.Length == 1 ? SingleCharacterTagFilter : MultiCharacterTagFilter;
            return symbolIds.Select(symId => symbolFromSymbolIdProvider(symId, tagFilter)).Where(s => s != null);
        }

        /// <summary>
        /// Looks up one symbol for a word in sentence context. The word is tokenized and tagged
        /// after the context; a word that splits into several tokens is looked up as joined text
        /// without using tags. The word must yield at least one token, or First throws.
        /// </summary>
        public TSymbol GetSymbolForWord<TSymbol>(string word, IReadOnlyList<IWordToken> precedingContextTokens, Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider, Func<int, string, TSymbol> symbolFromSymbolIdProvider, Func<InflectionSenseFlags, bool> flagsPredicate = null, Func<string, IEnumerable<int>> fallbackSymbolIdFromTextProvider = null) where TSymbol : class
        {
            // Tagging also writes tags into the morphemes of context tokens owned by this model,
            // since they are used without copying.
            var wordTokenList = TagTokensForSymbolate(precedingContextTokens, WordTokenize(word));
            if (wordTokenList.Count > 1)
            {
                var wordTokenString = Join(wordTokenList);
                return GetSymbolsForText(wordTokenString, symbolIdsFromSenseIdProvider, symbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider).FirstOrDefault();
            }

            // Get the first WordToken since word is one token string.
            var firstTaggedWordToken = wordTokenList.First();
            return GetSymbolForTaggedWordToken(firstTaggedWordToken, symbolIdsFromSenseIdProvider, symbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider);
        }

        /// <summary>
        /// Resolves symbols for many keyed words against one shared context, yielding the keys in
        /// input order. Unlike GetSymbolForWord, the context tokens are cast, not converted, so
        /// each must be this class's WordToken type or an InvalidCastException is thrown when
        /// enumeration begins. Each word is tagged on its own after the same context; earlier words
        /// do not become context for later ones.
        /// </summary>
        public IEnumerable<KeyValuePair<TKey, TSymbol>> GetSymbolsForWords<TKey, TSymbol>(
                IEnumerable<KeyValuePair<TKey, string>> keyedWords,
                IReadOnlyList<IWordToken> precedingContextTokens,
                Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider,
                Func<int, string, TSymbol> symbolFromSymbolIdProvider,
                Func<InflectionSenseFlags, bool> flagsPredicate = null,
                Func<string, IEnumerable<int>> fallbackSymbolIdFromTextProvider = null)
            where TSymbol : class
        {
            // Create the morpheme list of precedingContextTokens used as context for tagging each word.
            var precedingContextMorphemesList = precedingContextTokens.Cast<WordToken>().SelectMany(wordToken => wordToken.TaggedMorphemes).ToList();

            // Loop through every element of keyedWords...
            foreach (var keyedWord in keyedWords)
            {
                var key = keyedWord.Key;
                var word = keyedWord.Value;

                // If word is null or empty, spool out null for the symbol and skip the rest.
                if (string.IsNullOrEmpty(word))
                {
                    // A null symbol under the key keeps the output aligned with the input.
                    yield return new KeyValuePair<TKey, TSymbol>(key, null);
                    continue;
                }

                // Convert the word to its WordToken-based equivalent.
                var wordTokenList = WordTokenize(word).Select(token => GetWordToken(token, false)).ToList();

                // If wordTokenList contains more than one element, it's a phrase and we don't need to take the precedingContextMorphemesList into account.
                if (wordTokenList.Count > 1)
                {
                    // Since there is more than one element, there is at least one element to join.
                    var wordTokenString = Join(wordTokenList);
                    // Multi-token phrases are looked up as joined text, taking the first symbol
                    // found.
                    var symbol = GetSymbolsForText(wordTokenString, symbolIdsFromSenseIdProvider, symbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider).FirstOrDefault();
                    yield return new KeyValuePair<TKey, TSymbol>(key, symbol);
                    continue;
                }

                // Tag this word's morphemes in the context of the preceding context morphemes.
                TagTokensForSymbolate(precedingContextMorphemesList, wordTokenList);
                // The list holds exactly one token here, whose morphemes were just tagged; its
                // tags steer which POS class is searched first.
                var symbol_ = GetSymbolForTaggedWordToken(wordTokenList.First(), symbolIdsFromSenseIdProvider, symbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider);
                yield return new KeyValuePair<TKey, TSymbol>(key, symbol_);
            }
        }

        /// <summary>
        /// Splits the tokens into the longest runs that have a symbol, after tagging them in
        /// context. Each result pairs a run of tokens with its symbol; a single token with no
        /// symbol is returned with a null symbol, so every token appears in exactly one result, in
        /// order.
        /// </summary>
        public IEnumerable<Tuple<IReadOnlyList<IWordToken>, TSymbol>> SymbolateTokens<TSymbol>(
            IEnumerable<IWordToken> precedingContextTokens,
            IEnumerable<IWordToken> tokensToSymbolate,
            Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider,
            Func<int, string, TSymbol> symbolFromSymbolIdProvider,
            Func<InflectionSenseFlags, bool> flagsPredicate = null,
            Func<string, IEnumerable<int>> fallbackSymbolIdFromTextProvider = null) where TSymbol : class
        {
            // Get the WordToken list.
            var wordTokenList = TagTokensForSymbolate(precedingContextTokens, tokensToSymbolate);

            // Symbolate the WordTokens of wordTokenList and return the result.
            return SymbolateTaggedTokensLargest(wordTokenList, symbolIdsFromSenseIdProvider, symbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider);
        }

        /// <summary>
        /// Picks the first symbol for one tagged token. A token with several morphemes is looked up
        /// by its whole text; otherwise the single morpheme's senses are gathered, those in the POS
        /// class its tag maps to first, then every sense of the morpheme regardless of class.
        /// </summary>
        private TSymbol GetSymbolForTaggedWordToken<TSymbol>(WordToken taggedWordToken, Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider, Func<int, string, TSymbol> symbolFromSymbolIdProvider, Func<InflectionSenseFlags, bool> flagsPredicate = null, Func<string, IEnumerable<int>> fallbackSymbolIdFromTextProvider = null) where TSymbol : class
        {
            if (taggedWordToken.TaggedMorphemes.Length > 1)
            {
                return GetSymbolsForText(taggedWordToken.Text, symbolIdsFromSenseIdProvider, symbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider).FirstOrDefault();
            }

            var morpheme = taggedWordToken.TaggedMorphemes.First();
            string posClassName = null;
            var tag = morpheme.Tag;
            var untaggedSenseIds = Lexicon.GetSenseIds(morpheme.Text, TokenNormalizer, null, flagsPredicate);
            IEnumerable<int> senseIds;
            // A null tag, or one TagMap does not list, falls back to the class-free senses alone.
            if (tag != null && TagMap.TryGetValue(tag, out posClassName))
            {
                // Concatenating and then applying Distinct keeps class-matched senses ahead of the
                // others while dropping the repeats that also appear in the untagged list.
                senseIds = Lexicon.GetSenseIds(morpheme.Text, TokenNormalizer, posClassName, flagsPredicate).Concat(untaggedSenseIds).Distinct();
            }
            else
            {
                senseIds = untaggedSenseIds;
            }

            var symbolIds = senseIds.SelectMany(symbolIdsFromSenseIdProvider);
            if (fallbackSymbolIdFromTextProvider != null)
            {
                symbolIds = symbolIds.Concat(fallbackSymbolIdFromTextProvider(morpheme.Text));
            }

            var tagFilter = morpheme.Text.Length == 1 ? SingleCharacterTagFilter : MultiCharacterTagFilter;
            // FirstOrDefault stops the lazy chain, so the provider is called only until the first
            // non-null symbol.
            return symbolIds.Distinct().Select(symId => symbolFromSymbolIdProvider(symId, tagFilter)).FirstOrDefault(sym => sym != null);
        }

        /// <summary>
        /// Tags the new morphemes in the context of the preceding ones. The tagger is first told to
        /// prepare the context morphemes, then tags the concatenated list; tags are stored in the
        /// morpheme objects themselves, so the caller's tokens are changed.
        /// </summary>
        private void TagTokensForSymbolate(IReadOnlyList<IMutableTaggedToken> precedingContextMorphemesList, IReadOnlyList<WordToken> tokensToSymbolateList)
        {
            PosTagger.PrepareForRetagging(precedingContextMorphemesList);
            var morphemes = precedingContextMorphemesList.Concat<IMutableTaggedToken>(tokensToSymbolateList.SelectMany(wordToken => wordToken.TaggedMorphemes)).ToList();
            PosTagger.Tag(morphemes, true);
        }

        /// <summary>
        /// Converts both sequences without copying, so tokens already owned by this model are
        /// tagged in place and the same objects are returned for symbolization.
        /// </summary>
        private IReadOnlyList<WordToken> TagTokensForSymbolate(IEnumerable<IWordToken> precedingContextTokens, IEnumerable<IWordToken> tokensToSymbolate)
        {
            var tokensToSymbolateList = tokensToSymbolate.Select(token => GetWordToken(token, false)).ToList();
            var precedingContextMorphemesList = precedingContextTokens.Select(token => GetWordToken(token, false)).SelectMany(wordToken => wordToken.TaggedMorphemes).ToList();
            TagTokensForSymbolate(precedingContextMorphemesList, tokensToSymbolateList);
            return tokensToSymbolateList;
        }

        /// <summary>
        /// Looks up one symbol for a run of tokens: joined text for several tokens, the tagged
        /// single-token path for one. The run must not be empty.
        /// </summary>
        private TSymbol GetSymbolForTaggedWordTokens<TSymbol>(IReadOnlyList<WordToken> wordTokens, Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider, Func<int, string, TSymbol> symbolFromSymbolIdProvider, Func<InflectionSenseFlags, bool> flagsPredicate = null, Func<string, IEnumerable<int>> fallbackSymbolIdFromTextProvider = null) where TSymbol : class
        {
            if (wordTokens.Count > 1)
            {
                return GetSymbolsForText(Join(wordTokens), symbolIdsFromSenseIdProvider, symbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider).FirstOrDefault();
            }

            return GetSymbolForTaggedWordToken(wordTokens.First(), symbolIdsFromSenseIdProvider, symbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider);
        }

        private IEnumerable<Tuple<IReadOnlyList<IWordToken>, TSymbol>> SymbolateTaggedTokensSmallest<TSymbol>(IEnumerable<WordToken> tokensToSymbolate, Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider, Func<int, string, TSymbol> symbolFromSymbolIdProvider, Func<InflectionSenseFlags, bool> flagsPredicate = null, Func<string, IEnumerable<int>> fallbackSymbolIdFromTextProvider = null) where TSymbol : class
        {
            var tokensToSymbolateList = tokensToSymbolate.ToList();
            var symbolateBuffer = new List<WordToken>();
            while (tokensToSymbolateList.Count > 0)
            {
                symbolateBuffer.Clear();
                TSymbol symbol = null;
                foreach (var wordToken in tokensToSymbolateList)
                {
                    symbolateBuffer.Add(wordToken);
                    symbol = GetSymbolForTaggedWordTokens(symbolateBuffer, symbolIdsFromSenseIdProvider, symbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider);
                    if (symbol != null)
                    {
                        break;
                    }
                }

                var symbolatedWordTokens = symbol == null ? tokensToSymbolateList.Take(1).ToList() : symbolateBuffer.ToList();
                yield return new Tuple<IReadOnlyList<IWordToken>, TSymbol>(symbolatedWordTokens, symbol);
                tokensToSymbolateList.RemoveRange(0, symbolatedWordTokens.Count);
            }
        }

        /// <summary>
        /// Greedy longest-match symbolization. The whole remaining list is tried; on failure the
        /// last token moves to the front of the remainder and the shorter list is tried again. For
        /// tokens A B C where only A B has a symbol: A B C fails, C moves aside, A B succeeds and
        /// is yielded, then C is tried alone. n unmatched tokens cost up to n(n+1)/2 lookups.
        /// </summary>
        private IEnumerable<Tuple<IReadOnlyList<IWordToken>, TSymbol>> SymbolateTaggedTokensLargest<TSymbol>(IEnumerable<WordToken> tokensToSymbolate, Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider, Func<int, string, TSymbol> symbolFromSymbolIdProvider, Func<InflectionSenseFlags, bool> flagsPredicate = null, Func<string, IEnumerable<int>> fallbackSymbolIdFromTextProvider = null) where TSymbol : class
        {
            var tokensToSymbolateList = tokensToSymbolate.ToList();
            var remainingTokensList = new List<WordToken>();
            while (tokensToSymbolateList.Count > 0)
            {
                var symbol = GetSymbolForTaggedWordTokens(tokensToSymbolateList, symbolIdsFromSenseIdProvider, symbolFromSymbolIdProvider, flagsPredicate, fallbackSymbolIdFromTextProvider);
                // A single token is yielded even without a symbol, so each iteration either
                // shortens the working list or consumes part of it, and the loop ends.
                if (symbol == null && tokensToSymbolateList.Count > 1)
                {
                    remainingTokensList.Insert(0, tokensToSymbolateList.Last());
                    tokensToSymbolateList.RemoveAt(tokensToSymbolateList.Count - 1);
                }
                else
                {
                    // A copy of the working list is yielded; the lists are then swapped so the
                    // remainder becomes the next working list, and the old working list is cleared
                    // for reuse as the new remainder.
                    yield return new Tuple<IReadOnlyList<IWordToken>, TSymbol>(tokensToSymbolateList.ToList(), symbol);
                    var swap = remainingTokensList;
                    remainingTokensList = tokensToSymbolateList;
                    tokensToSymbolateList = swap;
                    remainingTokensList.Clear();
                }
            }
        }

        /// <summary>
        /// Read during Init by LoadInflectors, so an override must not depend on state set after
        /// Init starts.
        /// </summary>
        public virtual bool SupportsInflection => true;

        public virtual bool SupportsNullSubjectInflection => false;

        /// <summary>
        /// Grammar processor that maps every contraction token holding subordinate tokens to its
        /// leaf tokens, flattening nested contractions. It returns null when the sentence has none,
        /// which callers treat as no change.
        /// </summary>
        protected static GrammarProcessor FlattenGrammarProcessor = sentence =>
        {
            // Initialize dict to null. If it stays null, this value will be returned so treating null as an empty dictionary.
            Dictionary<WordToken, IReadOnlyList<WordToken>> dict = null;

            // Go through sentence looking for wordTokens that are really phrases.
            foreach (var wordToken in sentence.Where(wt => wt.SubordinateContractionTokens != null))
            {
                // Initialize dict if necessary.
                if (dict == null)
                {
                    dict = new Dictionary<WordToken, IReadOnlyList<WordToken>>();
                }

                // Flatten out any subordinate contractions removing obsolete interior trees.
                dict[wordToken] = FlattenSubordinateContractions(wordToken).ToList();
            }

            return dict;
        };

        /// <summary>
        /// Depth-first walk over the contraction tree yielding leaves left to right; Item2 is
        /// pushed before Item1 so Item1 is popped first. For a contraction of A with a contraction
        /// of B and C, the output is A, B, C.
        /// </summary>
        private static IEnumerable<WordToken> FlattenSubordinateContractions(WordToken parentToken)
        {
            var tokens = new Stack<WordToken>();
            tokens.Push(parentToken.SubordinateContractionTokens.Item2);
            tokens.Push(parentToken.SubordinateContractionTokens.Item1);
            while (tokens.Count > 0)
            {
                var token = tokens.Pop();
                if (token.SubordinateContractionTokens == null)
                {
                    yield return token;
                }
                else
                {
                    tokens.Push(token.SubordinateContractionTokens.Item2);
                    tokens.Push(token.SubordinateContractionTokens.Item1);
                }
            }
        }

        /// <summary>
        /// Chooses inflectors with a vector model: a context vector from the preceding words and a
        /// lemma vector for the target word are scored against inflector labels. Vectors and lemmas
        /// are cached in ConditionalWeakTable instances, which compare keys by reference, so a
        /// cached string entry is reused only for that same string object.
        /// </summary>
        protected class DeepInflectionPredictor
        {
            private readonly Func<string, IInflector> _inflectorFactory;
            private readonly LanguageModel _languageModel;
            private readonly Func<WordToken, string> _lemmatizer;
            private readonly ConditionalWeakTable<WordToken, string> _lemmas = new ConditionalWeakTable<WordToken, string>();
            private readonly ConditionalWeakTable<string, float[]> _lemmaVectors = new ConditionalWeakTable<string, float[]>();
            private readonly IDeepInflectionPredictorModel _model;
            private readonly ConditionalWeakTable<string, float[]> _wordVectors = new ConditionalWeakTable<string, float[]>();

            public DeepInflectionPredictor(LanguageModel languageModel, IDeepInflectionPredictorModel model, Func<string, IInflector> inflectorFactory = null, Func<WordToken, string> lemmatizer = null)
            {
                _languageModel = languageModel;
                _model = model;
                if (inflectorFactory != null)
                {
                    _inflectorFactory = inflectorFactory;
                }
                else
                {
                    // Default label table: a model label equal to a POS subclass name maps to that
                    // subclass's dictionary inflector, and the label --- maps to the reset
                    // inflector. Without a supplied factory the predictor must therefore be built
                    // after Init, since the lexicon's classes and ResetInflector are read here.
                    var defaultInflectorFactoryTable = new Dictionary<string, IInflector>();
                    // Subclasses are keyed by Name alone, so subclass names must be unique across
                    // all classes or ToDictionary throws ArgumentException.
                    var posSubclassMap = languageModel.Lexicon.PosClasses.SelectMany(x => x)
                        .ToDictionary(posSubclass => posSubclass.Name, posSubclass => posSubclass);
                    foreach (var label in model.Labels)
                    {
                        if (posSubclassMap.TryGetValue(label, out var posSubclass) && languageModel._dictionaryInflectorCollection.TryGetValue(posSubclass, out var dictionaryInflector))
                        {
                            defaultInflectorFactoryTable[label] = dictionaryInflector;
                        }
                    }

                    defaultInflectorFactoryTable["---"] = languageModel.ResetInflector;

                    // Labels missing from the table yield null, which PredictiveInflector skips.
                    _inflectorFactory = label =>
                    {
                        IInflector inflector = null;
                        defaultInflectorFactoryTable.TryGetValue(label, out inflector);
                        return inflector;
                    };
                }

                if (lemmatizer != null)
                {
                    _lemmatizer = lemmatizer;
                }
                else
                {
                    // Default lemma: the first lemmatization reading of KeyText, or KeyText itself
                    // when the lexicon returns null or nothing.
                    _lemmatizer = wordToken => _languageModel.Lexicon.Lemmatize(wordToken.KeyText)?.FirstOrDefault()?.Item1 ?? wordToken.KeyText;
                }
            }

            /// <summary>
            /// The prediction scan stops at the first prediction scoring under this value;
            /// predictions after it are not examined.
            /// </summary>
            public float ConfidenceThreshold { get; set; } = 1.5f;

            private float[] GetWordVector(string word)
            {
                float[] vector;
                // Computed once per word string object and kept while that string is alive;
                // TryGetValue is checked first because ConditionalWeakTable.Add throws on a key
                // already present.
                if (!_wordVectors.TryGetValue(word, out vector))
                {
                    vector = _model.GetWordVector(word);
                    _wordVectors.Add(word, vector);
                }

                return vector;
            }

            private string GetLemma(WordToken wordToken)
            {
                string lemma;
                if (!_lemmas.TryGetValue(wordToken, out lemma))
                {
                    lemma = _lemmatizer(wordToken);
                    _lemmas.Add(wordToken, lemma);
                }

                return lemma;
            }

            /// <summary>
            /// Keyed by the token's KeyText string, while the lemma itself is cached per token
            /// object, so both caches hit only for the same objects.
            /// </summary>
            private float[] GetLemmaVector(WordToken wordToken)
            {
                float[] vector;
                if (!_lemmaVectors.TryGetValue(wordToken.KeyText, out vector))
                {
                    vector = _model.GetLemmaVector(GetLemma(wordToken));
                    _lemmaVectors.Add(wordToken.KeyText, vector);
                }

                return vector;
            }

            /// <summary>
            /// The context vector is computed once here from the preceding words and reused by
            /// every TryInflect call on the returned inflector; overrideInflector, if given, maps a
            /// lemma to an inflector label that is tried before the model.
            /// </summary>
            public IInflector FactoryPredictiveInflector(IEnumerable<string> precedingContextTokens, Func<string, string> overrideInflector = null)
            {
                var contextVector = _model.GetContextVector(precedingContextTokens.Select(wt => GetWordVector(wt)).ToList());
                return new PredictiveInflector(this, contextVector, overrideInflector);
            }

            private class PredictiveInflector : IInflector
            {
                /// <summary>
                /// One empty set shared by every instance; adding to it through PosClassNames would
                /// change it for all of them.
                /// </summary>
                private static HashSet<string> EmptyPosClassNames = new HashSet<string>();
                private readonly float[] _contextVector;
                private readonly Func<string, string> _overrideInflector;
                private readonly DeepInflectionPredictor _owner;

                public PredictiveInflector(DeepInflectionPredictor owner, float[] contextVector, Func<string, string> overrideInflector = null)
                {
                    _owner = owner;
                    _contextVector = contextVector;
                    _overrideInflector = overrideInflector;
                }

                public ILanguageModel LanguageModel => _owner._languageModel;

                public string Name => "ANONYMOUS";

                public string Description => "ANONYMOUS";

                public HashSet<string> PosClassNames => EmptyPosClassNames;

                /// <summary>
                /// Tries the override label first, then the model's labels in score order until one
                /// inflector succeeds. Each candidate is given the original token and the caller's
                /// noInPlace, so copying is decided per attempt; null means no candidate applied.
                /// </summary>
                public IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
                {
                    var newerWordToken = _owner._languageModel.GetWordToken(wordToken, noInPlace);
                    float[] lemmaVector;
                    if (_overrideInflector != null)
                    {
                        // The lemma comes from the token returned by GetWordToken, which for this
                        // model's tokens without noInPlace is the argument itself, so its
                        // per-token lemma cache is reused.
                        var predictedLemma = _owner.GetLemma(newerWordToken);
                        var predictedInflector = _overrideInflector(predictedLemma);
                        if (predictedInflector != null)
                        {
                            var inflector = _owner._inflectorFactory(predictedInflector);
                            if (inflector != null)
                            {
                                var inflected = inflector.TryInflect(wordToken, noInPlace);
                                if (inflected != null)
                                {
                                    return inflected;
                                }
                            }
                        }
                    }

                    // Reached when there is no override, the override names no known inflector, or
                    // that inflector fails.
                    lemmaVector = _owner.GetLemmaVector(newerWordToken);
                    foreach (var prediction in _owner._model.GetOrderedPredictions(_contextVector, lemmaVector))
                    {
                        var inflectorLabel = prediction.Item1;
                        if (prediction.Item2 < _owner.ConfidenceThreshold)
                        {
                            break;
                        }

                        var inflector = _owner._inflectorFactory(inflectorLabel);
                        if (inflector != null)
                        {
                            var inflected = inflector.TryInflect(wordToken, noInPlace);
                            if (inflected != null)
                            {
                                return inflected;
                            }
                        }
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Morpheme text is fixed at construction; the POS tagger writes Tag, and replacing a
        /// WordToken's Text discards these objects along with their tags.
        /// </summary>
        protected class MutableTaggedToken : IMutableTaggedToken
        {
            public MutableTaggedToken(string text)
            {
                Text = text;
            }

            public string Text { get; }
            public string Tag { get; set; }
        }

        protected class WordToken : IWordToken
        {
            /// <summary>
            /// KeyText is the text that generated the word token; it may be a phrase (i.e. a sequence of words without any intervening separation (whitespace
            /// or punctuation).
            /// </summary>
            public readonly string KeyText;

            /// <summary>
            /// The model whose normalizer, lexicon and contraction model serve this token's lazy
            /// properties; GetWordToken treats a token from any other model as foreign.
            /// </summary>
            public readonly LanguageModel OwnerLanguageModel;

            /// <summary>
            /// Caches for the normalized forms and morphemes; Text's setter clears the
            /// normalized-text and morpheme caches.
            /// </summary>
            private string _normalizedKeyText;
            private string _normalizedText;
            private MutableTaggedToken[] _taggedMorphemes;
            private string _text;

            /// <summary>
            /// Builds a token from known morphemes, concatenated without separators to form both
            /// KeyText and Text; the morphemes are set now and not recomputed until Text changes.
            /// </summary>
            public WordToken(IEnumerable<string> morphemes, LanguageModel ownerLanguageModel)
            {
                _taggedMorphemes = morphemes.Select(m => new MutableTaggedToken(m)).ToArray();
                KeyText = _text = string.Concat(TaggedMorphemes.Select(tm => tm.Text));
                Lexemes = new Dictionary<string, ILexeme>();
                OwnerLanguageModel = ownerLanguageModel;
            }

            /// <summary>
            /// KeyText and Text start equal; morphemes are computed on first access.
            /// </summary>
            public WordToken(string text, LanguageModel ownerLanguageModel)
            {
                KeyText = _text = text;
                Lexemes = new Dictionary<string, ILexeme>();
                OwnerLanguageModel = ownerLanguageModel;
            }

            /// <summary>
            /// Copy constructor: copies KeyText and current Text, copies morphemes without their
            /// tags, shares the same lexeme cache dictionary with the original, and recursively
            /// copies subordinate contraction tokens. If the original's morphemes were never
            /// computed, the copy computes its own on demand.
            /// </summary>
            public WordToken(WordToken original)
            {
                KeyText = original.KeyText;
                _text = original.Text;
                OwnerLanguageModel = original.OwnerLanguageModel;
                _taggedMorphemes = original.StrippedTaggedMorphemes();
                Lexemes = original.Lexemes;

                if (original.SubordinateContractionTokens != null)
                {
                    SubordinateContractionTokens = new Tuple<WordToken, WordToken>(new WordToken(original.SubordinateContractionTokens.Item1), new WordToken(original.SubordinateContractionTokens.Item2));
                }
            }

            /// <summary>
            /// Contraction constructor: the two component tokens are stored as they are, with their
            /// morphemes replaced by untagged copies. With tagMorphemes the contraction's morphemes
            /// are the components' morphemes, so tagging the contraction tags its parts; otherwise
            /// they come from the contraction model on first access.
            /// </summary>
            public WordToken(string contractionText, WordToken firstContractionWordToken, WordToken secondContractionWordToken, LanguageModel ownerLanguageModel, bool tagMorphemes = false) : this(contractionText, ownerLanguageModel)
            {
                firstContractionWordToken._taggedMorphemes = firstContractionWordToken.StrippedTaggedMorphemes();
                secondContractionWordToken._taggedMorphemes = secondContractionWordToken.StrippedTaggedMorphemes();
                SubordinateContractionTokens = new Tuple<WordToken, WordToken>(firstContractionWordToken, secondContractionWordToken);
                if (tagMorphemes)
                {
                    _taggedMorphemes = firstContractionWordToken.TaggedMorphemes.Concat(secondContractionWordToken.TaggedMorphemes).ToArray();
                }
            }

            /// <summary>
            /// KeyText never changes, so this cache is permanent; NormalizedText is cleared
            /// whenever Text is set.
            /// </summary>
            public string NormalizedKeyText => _normalizedKeyText ?? (_normalizedKeyText = OwnerLanguageModel.TokenNormalizer.Normalize(KeyText));

            public string NormalizedText => _normalizedText ?? (_normalizedText = OwnerLanguageModel.TokenNormalizer.Normalize(Text));

            public MutableTaggedToken[] TaggedMorphemes
            {
                get
                {
                    if (_taggedMorphemes == null)
                    {
                        // A null result from the contraction model means the text is one morpheme;
                        // HyphenContractionModel, for example, always returns null, so each of its
                        // tokens has exactly one morpheme.
                        var morphemes = OwnerLanguageModel.ContractionModel.GetMorphemes(Text);
                        _taggedMorphemes = morphemes == null ? new[] { new MutableTaggedToken(Text) } : morphemes.Select(m => new MutableTaggedToken(m)).ToArray();
                    }

                    return _taggedMorphemes;
                }
            }

            public Tuple<WordToken, WordToken> SubordinateContractionTokens { get; }

            private Dictionary<string, ILexeme> Lexemes { get; }

            public string Text
            {
                get { return _text; }
                // Changing the surface text drops the normalized form and the morphemes with their
                // tags, so the token must be retagged before its tags are used again. The lexeme
                // cache is kept because its keys include the word.
                set
                {
                    _text = value;
                    _normalizedText = null;
                    _taggedMorphemes = null;
                }
            }

            /// <summary>
            /// Copies morphemes with text only, so the copy can be retagged without touching the
            /// original; null when morphemes were never computed.
            /// </summary>
            private MutableTaggedToken[] StrippedTaggedMorphemes()
            {
                var tm = _taggedMorphemes;
                return tm?.Select(tm2 => new MutableTaggedToken(tm2.Text)).ToArray();
            }

            public override string ToString()
            {
                return Text;
            }

            /// <summary>
            /// Lexemes are cached under word:class. A null lexeme is cached too, so a word missing
            /// from the lexicon is not looked up again for that class.
            /// </summary>
            private ILexeme GetLexeme(string word, string posClassName)
            {
                ILexeme lexeme;
                var key = word + ":" + posClassName;
                if (Lexemes.TryGetValue(key, out lexeme))
                {
                    return lexeme;
                }

                lexeme = OwnerLanguageModel.Lexicon.GetLexeme(word, OwnerLanguageModel.TokenNormalizer, posClassName);
                Lexemes[key] = lexeme;
                return lexeme;
            }

            public ILexeme GetLexeme(string posClassName, bool useKeyText = true)
            {
                return GetLexeme(useKeyText ? KeyText : Text, posClassName);
            }

            /// <summary>
            /// True when the word, raw or normalized, equals the lemma of its lexeme in the given
            /// class; false when the lexicon has no such lexeme. KeyText is used by default, so an
            /// inflected token still answers for the word it came from.
            /// </summary>
            public bool IsLemmaForm(string posClassName, bool useKeyText = true)
            {
                var word = useKeyText ? KeyText : Text;
                var lexeme = GetLexeme(word, posClassName);
                if (lexeme == null)
                {
                    return false;
                }

                return word.Equals(lexeme.Lemma) || OwnerLanguageModel.TokenNormalizer.Normalize(word).Equals(lexeme.Lemma);
            }

            /// <summary>
            /// Replaces Text with the form the lexeme gives for the subclass. KeyText is the
            /// default source, so repeated inflections start from the original word: a token
            /// created as run and inflected to ran is looked up as run again. Text is left alone
            /// and false returned when there is no lexeme or no form.
            /// </summary>
            public bool DictionaryInflect(IPosSubclass posSubclass, bool useKeyText = true)
            {
                var word = GetLexeme(useKeyText ? KeyText : Text, posSubclass.ClassName)?[posSubclass];
                if (word == null)
                {
                    return false;
                }

                Text = word;
                return true;
            }
        }

        protected class HyphenContractionModel : IContractionModel
        {
            /// <summary>
            /// Joins two words around a hyphen: the first word loses one trailing hyphen, the
            /// second one leading hyphen, and the rest are concatenated. For example, well- plus
            /// known and well plus -known both give wellknown, while words without such hyphens
            /// return null. Usage and resymbolate are set before any early return.
            /// </summary>
            public virtual string GetContraction(string firstWord, string secondWord, out ContractionUsage usage, out bool resymbolate)
            {
                var foundHyphen = false;
                usage = ContractionUsage.Common;
                resymbolate = true;

                if (string.IsNullOrEmpty(firstWord))
                {
                    return null;
                }

                if (string.IsNullOrEmpty(secondWord))
                {
                    return null;
                }

                // A word made only of hyphens, such as - or ---, never takes part in a join.
                if (firstWord.StartsWith("-") && firstWord.Distinct().Count() == 1 || secondWord.StartsWith("-") && secondWord.Distinct().Count() == 1)
                {
                    return null;
                }

                if (firstWord.Length > 1 && firstWord.EndsWith("-"))
                {
                    firstWord = firstWord.Substring(0, firstWord.Length - 1);
                    foundHyphen = true;
                }

                if (secondWord.Length > 1 && secondWord.StartsWith("-"))
                {
                    secondWord = secondWord.Substring(1);
                    foundHyphen = true;
                }

                // When both sides still have a hyphen after trimming, one more is dropped from the
                // second word: a-- plus --b becomes a- and -b, then a-b.
                if (foundHyphen && firstWord.EndsWith("-") && secondWord.StartsWith("-"))
                {
                    secondWord = secondWord.Substring(1);
                }

                return foundHyphen ? firstWord + secondWord : null;
            }

            /// <summary>
            /// Returning null tells WordToken to treat the whole text as one morpheme.
            /// </summary>
            public IEnumerable<string> GetMorphemes(string word)
            {
                return null;
            }
        }

        /// <summary>
        /// Inflects into one POS subclass using the lexicon's stored forms. Its name is
        /// ClassName:Name of the subclass, which is also the key InflectorCollection uses for name
        /// lookup.
        /// </summary>
        protected class DictionaryInflector : IInflector
        {
            private readonly LanguageModel _languageModel;

            public DictionaryInflector(LanguageModel languageModel, IPosSubclass posSubclass)
            {
                PosSubclass = posSubclass;
                _languageModel = languageModel;
                Name = posSubclass.ClassName + ":" + posSubclass.Name;
                Description = posSubclass.ClassName + ":" + posSubclass.Name + ":INFLECTOR_DESCRIPTION";
                PosClassNames = new HashSet<string> { posSubclass.ClassName };
            }

            public IPosSubclass PosSubclass { get; }

            public ILanguageModel LanguageModel => _languageModel;

            public string Name { get; }

            public string Description { get; }

            public HashSet<string> PosClassNames { get; }

            /// <summary>
            /// Tries the form derived from KeyText first, then from the current Text. Without
            /// noInPlace a token owned by this model is changed and returned itself; on failure
            /// nothing is changed and null is returned.
            /// </summary>
            public IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
            {
                var newerWordToken = _languageModel.GetWordToken(wordToken, noInPlace);
                if (newerWordToken.DictionaryInflect(PosSubclass, true))
                {
                    return newerWordToken;
                }

                if (newerWordToken.DictionaryInflect(PosSubclass, false))
                {
                    return newerWordToken;
                }

                return null;
            }
        }

        /// <summary>
        /// Default inflector from GetPredictiveInflector: it tags the context, asks
        /// GetPredictedInflectors for candidates and tries them in order. With the base
        /// GetPredictedInflectors, or with no context, it has no candidates and always returns
        /// null.
        /// </summary>
        private class PredictiveInflector : IInflector
        {
            private readonly IReadOnlyList<IInflector> _inflectors;
            private readonly LanguageModel _languageModel;

            public PredictiveInflector(
                LanguageModel languageModel,
                IReadOnlyList<WordToken> precedingContextTokens,
                int modelKey = 0)
            {
                _languageModel = languageModel;
                // Name starts as null, so this sets it to :Predictive and Description to
                // :Predictive:Predictive Inflector.
                Name += ":Predictive";
                Description = Name + ":Predictive Inflector";
                // Without context, _inflectors and PosClassNames stay null.
                if (precedingContextTokens != null && precedingContextTokens.Count > 0)
                {
                    var precedingContextMorphemes = precedingContextTokens.SelectMany(wordToken => wordToken.TaggedMorphemes).ToList();
                    // Tags are written into the context tokens' morphemes, changing the caller's
                    // tokens.
                    languageModel.PosTagger.Tag(precedingContextMorphemes, true);
                    var inflectors = _languageModel.GetPredictedInflectors(precedingContextMorphemes, modelKey);
                    _inflectors = inflectors.ToList();
                    PosClassNames = new HashSet<string>(_inflectors.SelectMany(inf => inf.PosClassNames));
                }
            }

            public ILanguageModel LanguageModel => _languageModel;

            public string Name { get; }

            public string Description { get; }

            public HashSet<string> PosClassNames { get; private set; }

            /// <summary>
            /// The outer noInPlace decides whether a copy is made; each candidate is then called
            /// with its default noInPlace of false on that token, so a successful candidate changes
            /// it in place.
            /// </summary>
            public IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
            {
                var newerWordToken = _languageModel.GetWordToken(wordToken, noInPlace);
                if (_inflectors != null)
                {
                    foreach (var inflector in _inflectors)
                    {
                        var inflected = inflector.TryInflect(newerWordToken);
                        if (inflected != null)
                        {
                            return inflected;
                        }
                    }
                }

                return null;
            }
        }

        public class PosSubclassImpl : IPosSubclass
        {
            public PosSubclassImpl(string pos, string subclass)
            {
                ClassName = pos;
                Name = subclass;
            }

            public string Name { get; }
            public string ClassName { get; }
        }

        /// <summary>
        /// Keys inflectors by POS subclass through KeyComparer, which compares Name and ClassName,
        /// so any IPosSubclass implementation with the same two names finds the inflector.
        /// </summary>
        protected class DictionaryInflectorCollection : ConcreteKeyedCollection<IPosSubclass, DictionaryInflector>
        {
            public DictionaryInflectorCollection() : base(new KeyComparer(), inflector => inflector.PosSubclass)
            {
            }

            /// <summary>
            /// Builds a throwaway key from the two names, so no IPosSubclass instance from the
            /// lexicon is needed.
            /// </summary>
            public bool TryGet(string posClassName, string posSubclassName, out DictionaryInflector dictionaryInflector)
            {
                return Dictionary.TryGetValue(new PosSubclass(posClassName, posSubclassName), out dictionaryInflector);
            }

            /// <summary>
            /// Yields inflectors for the given subclasses in their order, skipping those without
            /// one.
            /// </summary>
            public IEnumerable<DictionaryInflector> GetInflectors(IEnumerable<IPosSubclass> posSubclasses)
            {
                foreach (var posSubclass in posSubclasses)
                {
                    DictionaryInflector inflector;
                    if (Dictionary.TryGetValue(posSubclass, out inflector))
                    {
                        yield return inflector;
                    }
                }
            }

            private class KeyComparer : IEqualityComparer<IPosSubclass>
            {
                public bool Equals(IPosSubclass x, IPosSubclass y)
                {
                    return x.Name == y.Name && x.ClassName == y.ClassName;
                }

                public int GetHashCode(IPosSubclass obj)
                {
                    // XOR of the two hashes; equal name pairs always hash alike, as Equals
                    // requires. Null names throw here.
                    return obj.Name.GetHashCode() ^ obj.ClassName.GetHashCode();
                }
            }

            private class PosSubclass : IPosSubclass
            {
                public PosSubclass(string posClassName, string posSubclassName)
                {
                    Name = posSubclassName;
                    ClassName = posClassName;
                }

                public string Name { get; }
                public string ClassName { get; }
            }
        }

        /// <summary>
        /// Factories an ResetInflector. This should be the only instance of ResetInflector since all instances should be identical.
        /// </summary>
        private class ResetInflectorImpl : IInflector
        {
            private readonly LanguageModel _languageModel;

            public ResetInflectorImpl(LanguageModel languageModel)
            {
                _languageModel = languageModel;
                PosClassNames = new HashSet<string>(languageModel.Lexicon.PosClasses.Select(posClass => posClass.Name));
                Name = "RESET:ResetInflector";
                Description = "RESET:ResetInflector:INFLECTOR_DESCRIPTION";
            }

            public ILanguageModel LanguageModel => _languageModel;

            /// <summary>
            /// Gets the simple but perhaps not unique identifier of this inflector (e.g. "Verb:Indicative:Present:FirstPerson").
            /// </summary>
            public string Name { get; }

            /// <summary>
            /// Gets the description of this inflector (e.g. "The Verb's present indicative conjugation: 'I <conj/> ...'").
            /// </summary>
            public string Description { get; }

            /// <summary>
            /// Gets the set of IPosClass.ClassName values of which this IInfector is aware and can, therefore, inflet.
            /// </summary>
            public HashSet<string> PosClassNames { get; }

            /// <summary>
            /// Restores the word to any language-specific default inflection.
            /// </summary>
            public IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
            {
                // Resets the surface text to KeyText and never returns null; without noInPlace it
                // changes this model's token in place, which also drops its morphemes and tags.
                var newerWordToken = _languageModel.GetWordToken(wordToken, noInPlace);
                newerWordToken.Text = newerWordToken.KeyText;
                return newerWordToken;
            }
        }

        /// <summary>
        /// Wraps a delegate as an inflector; the delegate receives the token from GetWordToken, a
        /// copy when noInPlace is set, and its return value is passed back unchanged.
        /// </summary>
        protected class InlineAnonymousInflector : AnonymousInflector
        {
            private readonly Func<WordToken, WordToken> _tryInflect;

            public InlineAnonymousInflector(LanguageModel languageModel, IEnumerable<string> posClassNames, Func<WordToken, WordToken> tryInflect) : base(languageModel, posClassNames)
            {
                _tryInflect = tryInflect;
            }

            protected override WordToken TryInflect(WordToken wordToken)
            {
                return _tryInflect(wordToken);
            }
        }

        /// <summary>
        /// Base for inflectors that only need a word-level transform. The public TryInflect
        /// resolves copying through GetWordToken, and subclasses implement the protected overload
        /// on the resulting WordToken. Every instance is named ANONYMOUS, so in InflectorCollection
        /// only the last one added is found by name.
        /// </summary>
        protected abstract class AnonymousInflector : IInflector
        {
            private readonly LanguageModel _languageModel;

            protected AnonymousInflector(LanguageModel languageModel, IEnumerable<string> posClassNames)
            {
                _languageModel = languageModel;
                PosClassNames = new HashSet<string>(posClassNames);
            }

            public ILanguageModel LanguageModel => _languageModel;

            public string Name => "ANONYMOUS";

            public string Description => "ANONYMOUS";

            public HashSet<string> PosClassNames { get; }

            protected abstract WordToken TryInflect(WordToken wordToken);

            public IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
            {
                var newWordToken = _languageModel.GetWordToken(wordToken, noInPlace);
                return TryInflect(newWordToken);
            }
        }

        /// <summary>
        /// Inflects into the first of several POS subclasses that yields a form. The source text is
        /// tried in two passes, KeyText then current Text, and in each pass subclasses whose class
        /// has the word in lemma form are tried first.
        /// </summary>
        protected class CompoundInflector : IInflector
        {
            private readonly LanguageModel _languageModel;
            private readonly IReadOnlyList<IPosSubclass> _posSubclasses;

            private CompoundInflector(LanguageModel languageModel, string name, string description, IReadOnlyList<IPosSubclass> posSubclasses)
            {
                Name = name;
                Description = description;
                PosClassNames = new HashSet<string>(posSubclasses.Select(posSubclass => posSubclass.ClassName));
                _languageModel = languageModel;
                _posSubclasses = posSubclasses;
            }

            public ILanguageModel LanguageModel => _languageModel;
            public string Name { get; }
            public string Description { get; }
            public HashSet<string> PosClassNames { get; }


            public IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
            {
                var newWordToken = _languageModel.GetWordToken(wordToken, noInPlace);
                // DictionaryInflect sets Text only on success, so a failed first pass leaves Text
                // unchanged for the second.
                foreach (var posSubclass in PreferLemmaClasses(_posSubclasses, newWordToken, true))
                {
                    if (newWordToken.DictionaryInflect(posSubclass, true))
                    {
                        return newWordToken;
                    }
                }

                foreach (var posSubclass in PreferLemmaClasses(_posSubclasses, newWordToken, false))
                {
                    if (newWordToken.DictionaryInflect(posSubclass, false))
                    {
                        return newWordToken;
                    }
                }

                return null;
            }

            /// <summary>
            /// Resolves each name against subclasses of every class by Name alone, taking the first
            /// match; if any name is unknown, no inflector is made and null is returned.
            /// </summary>
            public static IInflector Factory(LanguageModel languageModel, string name, string description, IEnumerable<string> posSubclassNames)
            {
                var posSubclasses = posSubclassNames.Select(posSubclassName => languageModel.Lexicon.PosClasses.SelectMany(x => x).FirstOrDefault(x => x.Name.Equals(posSubclassName))).ToList();
                if (posSubclasses.Any(x => x == null))
                {
                    return null;
                }

                return new CompoundInflector(languageModel, name, description, posSubclasses);
            }

            /// <summary>
            /// Stable reordering: subclasses where the word is in lemma form come first, the rest
            /// keep their order. For subclasses S1 of class V and S2 of class N, a word that is an
            /// N lemma but not a V lemma gives S2, S1. It is lazy, so lemma checks stop once a
            /// caller succeeds.
            /// </summary>
            private static IEnumerable<IPosSubclass> PreferLemmaClasses(IEnumerable<IPosSubclass> posSubclasses, WordToken wordToken, bool useKeyText)
            {
                var deferredPosSubclasses = new List<IPosSubclass>();
                foreach (var posSubclass in posSubclasses)
                {
                    if (wordToken.IsLemmaForm(posSubclass.ClassName, useKeyText))
                    {
                        yield return posSubclass;
                    }
                    else
                    {
                        deferredPosSubclasses.Add(posSubclass);
                    }
                }

                foreach (var posSubclass in deferredPosSubclasses)
                {
                    yield return posSubclass;
                }
            }
        }

        /// <summary>
        /// Maps a word from one POS subclass to another: the first ordered pair whose source
        /// subclass contains the current Text and whose target gives a form wins; otherwise the
        /// additional inflectors are tried in order. Results can be cached per input token object.
        /// </summary>
        protected class MappedInflector : IInflector
        {
            private static readonly IReadOnlyList<IInflector> AdditionalEmptyInflectors = new List<IInflector>();
            private readonly IReadOnlyList<IInflector> _additionalInflectors;
            /// <summary>
            /// Null unless caching was requested; keys are compared by reference, so only the same
            /// token object hits the cache.
            /// </summary>
            private readonly ConditionalWeakTable<IWordToken, string> _cachedInflections;
            private readonly LanguageModel _languageModel;
            private readonly IReadOnlyList<KeyValuePair<IPosSubclass, IPosSubclass>> _orderedMapping;

            public MappedInflector(LanguageModel lm, string name, string description, IEnumerable<KeyValuePair<string, string>> map, IEnumerable<IInflector> additionalInflectors = null,
                bool cacheInflections = false)
            {
                _languageModel = lm;
                Name = name;
                Description = description;
                var toList = additionalInflectors?.ToList();
                _additionalInflectors = toList ?? AdditionalEmptyInflectors;

                if (cacheInflections)
                {
                    _cachedInflections = new ConditionalWeakTable<IWordToken, string>();
                }

                // Subclasses are keyed by Name alone: duplicate names across classes throw
                // ArgumentException, and a map entry naming an unknown subclass throws
                // KeyNotFoundException.
                var posSubclassMap = lm.Lexicon.PosClasses.SelectMany(x => x).ToDictionary(posSubclass => posSubclass.Name, posSubclass => posSubclass);
                _orderedMapping = map.Select(kvp => new KeyValuePair<IPosSubclass, IPosSubclass>(posSubclassMap[kvp.Key], posSubclassMap[kvp.Value])).ToList();
                // Covers the target classes of the mapping and every class the additional
                // inflectors cover.
                PosClassNames = new HashSet<string>(_orderedMapping.Select(kvp => kvp.Value.ClassName).Concat(_additionalInflectors.SelectMany(i => i.PosClassNames)));
            }

            public ILanguageModel LanguageModel => _languageModel;

            public string Name { get; }

            public string Description { get; }

            public HashSet<string> PosClassNames { get; }

            public IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
            {
                var newWordToken = _languageModel.GetWordToken(wordToken, noInPlace);
                string cachedText;
                // The cache is keyed by the caller's token, not by the possibly copied token, and
                // holds only the text, which is applied to the token from GetWordToken.
                if (_cachedInflections != null && _cachedInflections.TryGetValue(wordToken, out cachedText))
                {
                    newWordToken.Text = cachedText;
                    return newWordToken;
                }

                foreach (var posSubclassMapping in _orderedMapping)
                {
                    var fromPosSubclass = posSubclassMapping.Key;
                    var toPosSubclass = posSubclassMapping.Value;

                    // Membership is tested on the current Text, but the form is taken from
                    // KeyText.
                    if (_languageModel.Lexicon.IsMemberOf(newWordToken.Text, fromPosSubclass.Name) && newWordToken.DictionaryInflect(toPosSubclass, true))
                    {
                        if (_cachedInflections != null)
                        {
                            _cachedInflections.Add(wordToken, newWordToken.Text);
                        }

                        return newWordToken;
                    }
                }

                // The additional inflectors get the caller's original token and noInPlace, each
                // deciding on copying itself; the first non-null result is returned.
                return _additionalInflectors.Select(i => i.TryInflect(wordToken, noInPlace)).FirstOrDefault(wt => wt != null);
            }
        }

        /// <summary>
        /// Inflects by looking the word up in a word map. The key is the normalized Text unless
        /// normalizeKey is false; a null map entry means no inflection.
        /// </summary>
        protected class WordMapInflector : IInflector
        {
            protected readonly bool _normalizeKey;
            protected readonly bool _replaceKey;
            protected readonly LanguageModel _languageModel;
            protected readonly IWordMap _wordMap;

            public WordMapInflector(LanguageModel languageModel, IWordMap wordMap, string name, string description, IEnumerable<string> posClassNames, bool normalizeKey = true, bool replaceKey = false)
            {
                _normalizeKey = normalizeKey;
                _replaceKey = replaceKey;
                _languageModel = languageModel;
                _wordMap = wordMap;
                Name = name;
                Description = description;
                PosClassNames = new HashSet<string>(posClassNames ?? Enumerable.Empty<string>());
            }

            public ILanguageModel LanguageModel => _languageModel;

            public string Name { get; }

            public string Description { get; }

            public HashSet<string> PosClassNames { get; }

            public virtual IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
            {
                var key = _normalizeKey ? _languageModel.TokenNormalizer.Normalize(wordToken.Text) : wordToken.Text;
                var inflected = _wordMap[key];
                if (inflected == null)
                {
                    return null;
                }

                WordToken newWordToken;
                // With _replaceKey the result is a new token whose KeyText is the mapped word, so
                // later resets and dictionary lookups start from it, and the input is never
                // changed. Otherwise only Text changes, keeping the original KeyText.
                if (_replaceKey)
                {
                    newWordToken = new WordToken(inflected, _languageModel);
                }
                else
                {
                    newWordToken = _languageModel.GetWordToken(wordToken, noInPlace);
                    newWordToken.Text = inflected;
                }

                return newWordToken;
            }
        }

        /// <summary>
        /// Shared state for word processors that swap a word for its paired form. _stash records,
        /// for each replacement token, the exact text it replaced, so converting that replacement
        /// back restores the original spelling instead of the stored normalized form.
        /// </summary>
        protected abstract class PredicateWordProcessorBase
        {
            protected readonly ConditionalWeakTable<WordToken, string> _stash = new ConditionalWeakTable<WordToken, string>();

            public PredicateWordProcessorBase(LanguageModel languageModel)
            {
                LanguageModel = languageModel;
            }

            public LanguageModel LanguageModel { get; }

            /// <summary>
            /// Receives the normalized text of the neighbouring word that decides whether a swap
            /// applies.
            /// </summary>
            public delegate bool NormalizedWordRule(string normalizedWord);
        }

        /// <summary>
        /// Pairs of normalized forms with a rule on a neighbouring word: a word is swapped for its
        /// partner when the rule holds for the neighbour.
        /// </summary>
        protected class PredicateWordProcessor : PredicateWordProcessorBase, IEnumerable<string>
        {
            private readonly Dictionary<string, Tuple<NormalizedWordRule, string>> _dict = new Dictionary<string, Tuple<NormalizedWordRule, string>>();

            public PredicateWordProcessor(LanguageModel languageModel) : base(languageModel)
            {
            }

            public IEnumerator<string> GetEnumerator()
            {
                return _dict.Keys.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// On a match, the result is a copy of the token, keeping KeyText, whose Text is the
            /// partner form, or the text stashed when this token itself came from an earlier swap,
            /// with first-character case matched by the tokenizer to the original text. The
            /// original text is stashed under the new token.
            /// </summary>
            public bool TryConvert(WordToken wordToken, WordToken predicateWordToken, out WordToken replacementWordToken)
            {
                Tuple<NormalizedWordRule, string> tuple;
                if (_dict.TryGetValue(wordToken.NormalizedText, out tuple) && tuple.Item1(predicateWordToken.NormalizedText))
                {
                    replacementWordToken = new WordToken(wordToken);
                    string mockContraction;
                    if (!_stash.TryGetValue(wordToken, out mockContraction))
                    {
                        mockContraction = tuple.Item2;
                    }

                    mockContraction = LanguageModel.Tokenizer.MatchFirstCharUpper(mockContraction, wordToken.Text);
                    replacementWordToken.Text = mockContraction;
                    _stash.Add(replacementWordToken, wordToken.Text);
                    return true;
                }

                replacementWordToken = null;
                return false;
            }

            /// <summary>
            /// Registers form1 to become form2 when the rule holds and, with reverseToo, form2 to
            /// become form1 when it does not. Both forms are normalized, and an existing entry for
            /// a form is never overwritten, so the first registration wins.
            /// </summary>
            public void Add(string form1, string form2, NormalizedWordRule rule, bool reverseToo = true)
            {
                form1 = LanguageModel.TokenNormalizer.Normalize(form1);
                form2 = LanguageModel.TokenNormalizer.Normalize(form2);
                if (!_dict.ContainsKey(form1))
                {
                    _dict[form1] = new Tuple<NormalizedWordRule, string>(rule, form2);
                }

                if (reverseToo && !_dict.ContainsKey(form2))
                {
                    _dict[form2] = new Tuple<NormalizedWordRule, string>(w => !rule(w), form1);
                }
            }

            /// <summary>
            /// Expects already normalized text, since keys are stored normalized.
            /// </summary>
            public bool Contains(string text)
            {
                return _dict.ContainsKey(text);
            }
        }

        /// <summary>
        /// Swaps a word based on the word after it: in each bigram the first token is the candidate
        /// and the second is the predicate word.
        /// </summary>
        protected class PrecedingWordProcessor : PredicateWordProcessor
        {
            private readonly WordToken _paddingWordToken;

            public PrecedingWordProcessor(LanguageModel languageModel) : base(languageModel)
            {
                _paddingWordToken = new WordToken(string.Empty, languageModel);
            }

            /// <summary>
            /// Returns null when nothing is swapped; otherwise each swapped token maps to a
            /// one-element list with its replacement.
            /// </summary>
            public IReadOnlyDictionary<WordToken, IReadOnlyList<WordToken>> GrammarProcessor(IReadOnlyList<WordToken> sentence)
            {
                Dictionary<WordToken, IReadOnlyList<WordToken>> dict = null;
                foreach (var tokens in LanguageUtilities.NGrams(sentence, 2, null, i => _paddingWordToken))
                {
                    var firstToken = tokens[0];
                    var secondToken = tokens[1];
                    WordToken replacementToken;
                    if (TryConvert(firstToken, secondToken, out replacementToken))
                    {
                        if (dict == null)
                        {
                            dict = new Dictionary<WordToken, IReadOnlyList<WordToken>>();
                        }

                        dict[firstToken] = new List<WordToken> { replacementToken };
                    }
                }

                return dict;
            }
        }

        /// <summary>
        /// Mirror of PrecedingWordProcessor: in each bigram the second token is the candidate,
        /// swapped based on the first.
        /// </summary>
        protected class FollowingWordProcessor : PredicateWordProcessor
        {
            private readonly WordToken _paddingWordToken;

            public FollowingWordProcessor(LanguageModel languageModel) : base(languageModel)
            {
                _paddingWordToken = new WordToken(string.Empty, languageModel);
            }

            public IReadOnlyDictionary<WordToken, IReadOnlyList<WordToken>> GrammarProcessor(IReadOnlyList<WordToken> sentence)
            {
                Dictionary<WordToken, IReadOnlyList<WordToken>> dict = null;
                foreach (var tokens in LanguageUtilities.NGrams(sentence, 2, i => _paddingWordToken, null))
                {
                    var firstToken = tokens[0];
                    var secondToken = tokens[1];
                    WordToken replacementToken;
                    if (TryConvert(secondToken, firstToken, out replacementToken))
                    {
                        if (dict == null)
                        {
                            dict = new Dictionary<WordToken, IReadOnlyList<WordToken>>();
                        }

                        dict[secondToken] = new List<WordToken> { replacementToken };
                    }
                }

                return dict;
            }
        }

        /// <summary>
        /// Like PredicateWordProcessor, but the decision uses two neighbouring words. Each entry
        /// holds two rules, the outcome that triggers a swap and the partner form.
        /// </summary>
        protected class PredicatePairWordProcessor : PredicateWordProcessorBase, IEnumerable<string>
        {
            protected readonly WordToken _paddingWordToken;
            private readonly Dictionary<string, Tuple<NormalizedWordRule, NormalizedWordRule, bool, string>> _dict = new Dictionary<string, Tuple<NormalizedWordRule, NormalizedWordRule, bool, string>>();

            public PredicatePairWordProcessor(LanguageModel languageModel) : base(languageModel)
            {
                _paddingWordToken = new WordToken(string.Empty, languageModel);
            }

            public IEnumerator<string> GetEnumerator()
            {
                return _dict.Keys.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// The forward entry swaps when both rules hold; the reverse entry reuses the same
            /// rules but swaps when they do not both hold, which is what the stored false outcome
            /// means.
            /// </summary>
            public void Add(string form1, string form2, NormalizedWordRule rule1, NormalizedWordRule rule2, bool reverseToo = true)
            {
                form1 = LanguageModel.TokenNormalizer.Normalize(form1);
                form2 = LanguageModel.TokenNormalizer.Normalize(form2);
                if (!_dict.ContainsKey(form1))
                {
                    _dict[form1] = new Tuple<NormalizedWordRule, NormalizedWordRule, bool, string>(rule1, rule2, true, form2);
                }

                if (reverseToo && !_dict.ContainsKey(form2))
                {
                    _dict[form2] = new Tuple<NormalizedWordRule, NormalizedWordRule, bool, string>(w => rule1(w), w => rule2(w), false, form1);
                }
            }

            public bool TryConvert(WordToken wordToken, WordToken predicateWordToken1, WordToken predicateWordToken2, out WordToken replacementWordToken)
            {
                Tuple<NormalizedWordRule, NormalizedWordRule, bool, string> pair;
                if (_dict.TryGetValue(wordToken.NormalizedText, out pair))
                {
                    var rule1 = pair.Item1;
                    var rule2 = pair.Item2;
                    // The swap happens when the combined result equals the stored outcome, true
                    // for forward entries and false for reverse ones.
                    if (pair.Item3 == (rule1(predicateWordToken1.NormalizedText) && rule2(predicateWordToken2.NormalizedText)))
                    {
                        replacementWordToken = new WordToken(wordToken);
                        string mockContraction;
                        if (!_stash.TryGetValue(wordToken, out mockContraction))
                        {
                            mockContraction = pair.Item4;
                        }

                        mockContraction = LanguageModel.Tokenizer.MatchFirstCharUpper(mockContraction, wordToken.Text);
                        replacementWordToken.Text = mockContraction;
                        _stash.Add(replacementWordToken, wordToken.Text);
                        return true;
                    }
                }

                replacementWordToken = null;
                return false;
            }
        }

        /// <summary>
        /// Swaps the middle word of each trigram based on the words on both sides, with padding
        /// factories given for both ends.
        /// </summary>
        protected class BracketedWordProcessor : PredicatePairWordProcessor
        {
            public BracketedWordProcessor(LanguageModel languageModel) : base(languageModel)
            {
            }

            public IReadOnlyDictionary<WordToken, IReadOnlyList<WordToken>> GrammarProcessor(IReadOnlyList<WordToken> sentence)
            {
                Dictionary<WordToken, IReadOnlyList<WordToken>> dict = null;
                foreach (var tokens in LanguageUtilities.NGrams(sentence, 3, i => _paddingWordToken, i => _paddingWordToken))
                {
                    var firstToken = tokens[0];
                    var secondToken = tokens[1];
                    var thirdToken = tokens[2];
                    WordToken replacementToken;
                    if (TryConvert(secondToken, firstToken, thirdToken, out replacementToken))
                    {
                        if (dict == null)
                        {
                            dict = new Dictionary<WordToken, IReadOnlyList<WordToken>>();
                        }

                        dict[secondToken] = new List<WordToken> { replacementToken };
                    }
                }

                return dict;
            }
        }

        /// <summary>
        /// Base for processors whose rule sees a whole context window instead of one neighbour;
        /// entries and the stash work as in the predicate processors.
        /// </summary>
        protected abstract class ContextWordProcessorBase : IEnumerable<string>
        {
            public delegate bool ContextPredicate(WordToken[] context);

            protected readonly Dictionary<string, Tuple<ContextPredicate, string>> _dict = new Dictionary<string, Tuple<ContextPredicate, string>>();
            protected readonly ConditionalWeakTable<WordToken, string> _stash = new ConditionalWeakTable<WordToken, string>();

            public ContextWordProcessorBase(LanguageModel languageModel)
            {
                LanguageModel = languageModel;
            }

            public LanguageModel LanguageModel { get; }

            public IEnumerator<string> GetEnumerator()
            {
                return _dict.Keys.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Reverse entries negate the predicate; the first registration for a normalized form
            /// wins.
            /// </summary>
            public void Add(string form1, string form2, ContextPredicate contextPredicate, bool reverseToo = true)
            {
                form1 = LanguageModel.TokenNormalizer.Normalize(form1);
                form2 = LanguageModel.TokenNormalizer.Normalize(form2);
                if (!_dict.ContainsKey(form1))
                {
                    _dict[form1] = new Tuple<ContextPredicate, string>(contextPredicate, form2);
                }

                if (reverseToo && !_dict.ContainsKey(form2))
                {
                    _dict[form2] = new Tuple<ContextPredicate, string>(w => !contextPredicate(w), form1);
                }
            }

            public bool Contains(string text)
            {
                return _dict.ContainsKey(text);
            }
        }

        /// <summary>
        /// Slides a window of nPrecedingWordTokens + 1 + nTrailingWordTokens tokens over the
        /// sentence; the token at index nPrecedingWordTokens is the candidate and the rest form the
        /// context passed to the predicate. With 2 preceding and 1 trailing, 4-token windows are
        /// used and the candidate sits at index 2.
        /// </summary>
        protected class ContextWordProcessor : ContextWordProcessorBase
        {
            private readonly Func<int, WordToken> _factoryHeadPadding;
            private readonly Func<int, WordToken> _factoryTailPadding;
            private readonly int _nGramLength;
            private readonly int _nPrecedingWordTokens;
            private readonly int _nTrailingWordTokens;

            public ContextWordProcessor(LanguageModel languageModel, int nPrecedingWordTokens, int nTrailingWordTokens) : base(languageModel)
            {
                _nPrecedingWordTokens = nPrecedingWordTokens;
                _nTrailingWordTokens = nTrailingWordTokens;
                _nGramLength = nPrecedingWordTokens + 1 + nTrailingWordTokens;
                var paddingWordToken = new WordToken(string.Empty, languageModel);
                // Padding factories exist only for sides with context; a side with zero context
                // tokens passes a null factory to NGrams.
                if (_nPrecedingWordTokens != 0)
                {
                    _factoryHeadPadding = i => paddingWordToken;
                }

                if (_nTrailingWordTokens != 0)
                {
                    _factoryTailPadding = i => paddingWordToken;
                }
            }

            /// <summary>
            /// Yields the window's tokens except the candidate: indices 0 to p-1, then p+1 to p+t,
            /// where p and t are the preceding and trailing counts.
            /// </summary>
            private IEnumerable<WordToken> EnumerateContext(IReadOnlyList<WordToken> ngram)
            {
                int i = 0;
                for (var j = 0; j < _nPrecedingWordTokens;)
                {
                    yield return ngram[i++];
                    ++j;
                }

                ++i;
                for (var j = 0; j < _nTrailingWordTokens;)
                {
                    yield return ngram[i++];
                    ++j;
                }
            }

            /// <summary>
            /// Builds the predicate's context, substituting tokens already replaced earlier in the
            /// same pass, so a rule sees the sentence to its left as already rewritten.
            /// </summary>
            private IEnumerable<WordToken> BuildContext(IReadOnlyList<WordToken> ngram, Dictionary<WordToken, IReadOnlyList<WordToken>> dict)
            {
                var wordTokens = EnumerateContext(ngram);
                if (dict == null)
                {
                    foreach (var wordToken in wordTokens)
                    {
                        yield return wordToken;
                    }
                }
                else
                {
                    foreach (var wordToken in wordTokens)
                    {
                        var newWordToken = wordToken;
                        for (;;)
                        {
                            IReadOnlyList<WordToken> processedWordTokenList;
                            if (!dict.TryGetValue(newWordToken, out processedWordTokenList))
                            {
                                break;
                            }

                            // Single throws unless a replacement list has exactly one element;
                            // every list this class writes has one.
                            newWordToken = processedWordTokenList.Single();
                        }

                        yield return newWordToken;
                    }
                }
            }

            public IReadOnlyDictionary<WordToken, IReadOnlyList<WordToken>> GrammarProcessor(IReadOnlyList<WordToken> sentence)
            {
                Dictionary<WordToken, IReadOnlyList<WordToken>> dict = null;
                foreach (var ngram in LanguageUtilities.NGrams(sentence, _nGramLength, _factoryHeadPadding, _factoryTailPadding))
                {
                    var targetToken = ngram[_nPrecedingWordTokens];
                    Tuple<ContextPredicate, string> tuple;
                    if (_dict.TryGetValue(targetToken.NormalizedText, out tuple))
                    {
                        var predicate = tuple.Item1;
                        var context = BuildContext(ngram, dict).ToArray();
                        if (predicate(context))
                        {
                            string mockContraction;
                            if (!_stash.TryGetValue(targetToken, out mockContraction))
                            {
                                mockContraction = tuple.Item2;
                            }

                            mockContraction = LanguageModel.Tokenizer.MatchFirstCharUpper(mockContraction, targetToken.Text);
                            // Unlike the predicate processors, the replacement is a new token, so
                            // its KeyText is the new form.
                            var replacementToken = new WordToken(mockContraction, LanguageModel);
                            _stash.Add(replacementToken, targetToken.Text);
                            if (dict == null)
                            {
                                dict = new Dictionary<WordToken, IReadOnlyList<WordToken>>();
                            }

                            dict[targetToken] = new List<WordToken> { replacementToken };
                        }
                    }
                }

                return dict;
            }
        }

        /// <summary>
        /// Joins adjacent word pairs into contraction tokens and splits contraction words into
        /// their parts, keeping the parts as subordinate tokens. Both maps are keyed by normalized
        /// text.
        /// </summary>
        protected class SubordinateContractionProcessor : IEnumerable<string>
        {
            private readonly Dictionary<string, Dictionary<string, string>> _joinDict = new Dictionary<string, Dictionary<string, string>>();
            private readonly Dictionary<string, Tuple<string, string>> _splitDict = new Dictionary<string, Tuple<string, string>>();
            private readonly bool _tagMorphemes;

            public SubordinateContractionProcessor(LanguageModel languageModel, bool tagMorphemes = false)
            {
                LanguageModel = languageModel;
                _tagMorphemes = tagMorphemes;
            }

            public LanguageModel LanguageModel { get; }

            public IEnumerator<string> GetEnumerator()
            {
                return _splitDict.Keys.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// All three words are normalized. The first mapping registered for a word pair and for
            /// a contraction wins; later duplicates are ignored.
            /// </summary>
            public void Add(string firstWord, string secondWord, string contractionWord)
            {
                firstWord = LanguageModel.TokenNormalizer.Normalize(firstWord);
                secondWord = LanguageModel.TokenNormalizer.Normalize(secondWord);
                contractionWord = LanguageModel.TokenNormalizer.Normalize(contractionWord);

                Dictionary<string, string> secondDict;
                if (!_joinDict.TryGetValue(firstWord, out secondDict))
                {
                    secondDict = new Dictionary<string, string>();
                    _joinDict[firstWord] = secondDict;
                    secondDict[secondWord] = contractionWord;
                }
                else if (!secondDict.ContainsKey(secondWord))
                {
                    secondDict[secondWord] = contractionWord;
                }

                if (!_splitDict.ContainsKey(contractionWord))
                {
                    _splitDict[contractionWord] = new Tuple<string, string>(firstWord, secondWord);
                }
            }

            public bool TryJoin(WordToken firstWordToken, WordToken secondWordToken, out WordToken replacementWordToken)
            {
                Dictionary<string, string> secondDict;
                string contraction;
                if (_joinDict.TryGetValue(firstWordToken.NormalizedText, out secondDict) && secondDict.TryGetValue(secondWordToken.NormalizedText, out contraction))
                {
                    // The contraction's first-character case follows the first word's text.
                    var mockContraction = LanguageModel.Tokenizer.MatchFirstCharUpper(contraction, firstWordToken.Text);
                    replacementWordToken = new WordToken(mockContraction, firstWordToken, secondWordToken, LanguageModel, _tagMorphemes);
                    return true;
                }

                replacementWordToken = null;
                return false;
            }

            /// <summary>
            /// Splits a contraction recursively, so a part that is itself a registered contraction
            /// is split too; nesting is capped at ten levels. Returns false when the token is not a
            /// registered contraction.
            /// </summary>
            public bool TrySplit(WordToken wordToken, out WordToken replacementWordToken)
            {
                var recurseDepth = 0;

                WordToken RecursiveSplit(WordToken wt)
                {
                    Tuple<string, string> quartet;
                    if (++recurseDepth > 10)
                    {
                        // inifinite loop breaker
                        return wt;
                    }

                    if (_splitDict.TryGetValue(wt.NormalizedText, out quartet))
                    {
                        // Parts are new tokens built from the stored normalized forms, not from
                        // the original spelling; the contraction keeps its own text.
                        var firstWordToken = RecursiveSplit(new WordToken(quartet.Item1, LanguageModel));
                        var secondWordToken = RecursiveSplit(new WordToken(quartet.Item2, LanguageModel));
                        wt = new WordToken(wt.Text, firstWordToken, secondWordToken, LanguageModel, _tagMorphemes);
                    }

                    --recurseDepth;
                    return wt;
                }

                var replacment = RecursiveSplit(wordToken);
                if (wordToken == replacment)
                {
                    replacementWordToken = null;
                    return false;
                }

                replacementWordToken = replacment;
                return true;
            }

            /// <summary>
            /// Walks the sentence once, splitting each token where possible and then trying to join
            /// the previous token, possibly already split or merged, with the current one. A join
            /// maps the earlier token to an empty list and the later to the merged token, which
            /// then becomes the left side of the next pair, so runs of three or more can merge in
            /// turn. Returns null when nothing changed.
            /// </summary>
            public IReadOnlyDictionary<WordToken, IReadOnlyList<WordToken>> GrammarProcessor(IReadOnlyList<WordToken> sentence)
            {
                Dictionary<WordToken, IReadOnlyList<WordToken>> dict = null;
                using (var enumerator = sentence.GetEnumerator())
                {
                    if (!enumerator.MoveNext())
                    {
                        return dict;
                    }

                    var firstWordToken = enumerator.Current;
                    WordToken splitToken;
                    if (TrySplit(firstWordToken, out splitToken))
                    {
                        if (dict == null)
                        {
                            dict = new Dictionary<WordToken, IReadOnlyList<WordToken>>();
                        }

                        dict[firstWordToken] = new List<WordToken> { splitToken };
                        firstWordToken = splitToken;
                    }

                    while (enumerator.MoveNext())
                    {
                        var nextWordToken = enumerator.Current;
                        WordToken splitNextWordToken;
                        if (TrySplit(nextWordToken, out splitNextWordToken))
                        {
                            if (dict == null)
                            {
                                dict = new Dictionary<WordToken, IReadOnlyList<WordToken>>();
                            }

                            dict[nextWordToken] = new List<WordToken> { splitNextWordToken };
                            nextWordToken = splitNextWordToken;
                        }

                        WordToken mergeWordToken;
                        if (TryJoin(firstWordToken, nextWordToken, out mergeWordToken))
                        {
                            if (dict == null)
                            {
                                dict = new Dictionary<WordToken, IReadOnlyList<WordToken>>();
                            }

                            // The earlier key may be a token created in this pass by a split or
                            // merge rather than one in the sentence.
                            dict[firstWordToken] = new List<WordToken>();
                            dict[nextWordToken] = new List<WordToken> { mergeWordToken };
                            firstWordToken = mergeWordToken;
                        }
                        else
                        {
                            firstWordToken = nextWordToken;
                        }
                    }
                }

                return dict;
            }
        }

        /// <summary>
        /// Contract for grammar processors: return null for no change, otherwise map each changed
        /// token to its replacement list, where an empty list removes the token.
        /// </summary>
        protected delegate IReadOnlyDictionary<WordToken, IReadOnlyList<WordToken>> GrammarProcessor(IReadOnlyList<WordToken> sentence);

        /// <summary>
        /// Returns a WordToken owned by this model. A token already owned is returned as is, or
        /// copied when copy is true; a WordToken of another model is rebuilt with its KeyText and
        /// current Text so its caches use this model; any other IWordToken becomes a new token from
        /// its Text, which then also serves as KeyText.
        /// </summary>
        protected WordToken GetWordToken(IWordToken wordToken, bool copy)
        {
            var wt = wordToken as WordToken;
            if (wt != null)
            {
                if (wt.OwnerLanguageModel == this)
                {
                    return copy ? new WordToken(wt) : wt;
                }

                // The initializer sets Text after the constructor, so the new token keeps the
                // original KeyText while its surface text is the inflected one.
                return new WordToken(wt.KeyText, this)
                {
                    Text = wt.Text
                };
            }

            return new WordToken(wordToken.Text, this);
        }

        /// <summary>
        /// The base model predicts no inflectors; subclasses override to supply them from the
        /// tagged context and modelKey.
        /// </summary>
        protected virtual IEnumerable<IInflector> GetPredictedInflectors(IReadOnlyList<ITaggedToken> precedingContextMorphemes, int modelKey = 0)
        {
            return Enumerable.Empty<IInflector>();
        }

        protected virtual IInflector FactoryPredictiveInflector(IReadOnlyList<WordToken> precedingContextWordTokens, int modelKey)
        {
            return new PredictiveInflector(this, precedingContextWordTokens, modelKey);
        }

        /// <summary>
        /// Order matters: CoalesceGrammarProcessors feeds each processor the sentence as rewritten
        /// by the earlier ones.
        /// </summary>
        protected virtual IEnumerable<GrammarProcessor> GetGrammarProcessors()
        {
            yield return TimeGrammarProcessor;
        }

        /// <summary>
        /// Chains processors over a sentence. For each original token it keeps the list of tokens
        /// now standing for it; each processor sees all those lists flattened in order and rewrites
        /// matching tokens inside them. Example: for A B, if one processor maps A to nothing and B
        /// to T, the result is A to an empty list and B to T, and the next processor sees only T.
        /// Returns null if no processor changed anything.
        /// </summary>
        protected static IReadOnlyDictionary<IWordToken, IReadOnlyList<IWordToken>> CoalesceGrammarProcessors(IEnumerable<GrammarProcessor> processors, IReadOnlyList<WordToken> sentence, bool recurse)
        {
            IReadOnlyList<Tuple<WordToken, List<WordToken>>> dict = null;
            foreach (var processor in processors)
            {
                // The current sentence is rebuilt from the lists, so removed tokens vanish and
                // inserted ones appear in place.
                var processed = dict == null ? null : dict.Where(t => t.Item2.Count > 0).SelectMany(t => t.Item2).ToList();
                var processorSentence = processed ?? sentence;
                var processorDict = processor(processorSentence);
                if (processorDict == null)
                {
                    continue;
                }

                if (dict == null)
                {
                    // Created only when a processor first returns changes, starting with each
                    // token standing for itself.
                    dict = sentence.Select(wt => new Tuple<WordToken, List<WordToken>>(wt, new List<WordToken> {wt})).ToList();
                }

                foreach (var tuple in dict)
                {
                    var argTokenList = tuple.Item2;
                    var i = 0;
                    while (i < argTokenList.Count)
                    {
                        var argToken = argTokenList[i];
                        IReadOnlyList<WordToken> processedWordTokenList;
                        if (!processorDict.TryGetValue(argToken, out processedWordTokenList))
                        {
                            ++i;
                            continue;
                        }

                        // Replacement tokens are spliced in where the matched token was. Without
                        // recurse the index skips past them; with recurse they are examined again
                        // by the same processor.
                        argTokenList.RemoveAt(i);
                        argTokenList.InsertRange(i, processedWordTokenList);
                        if (!recurse)
                        {
                            i += processedWordTokenList.Count;
                        }
                    }
                }
            }

            if (dict == null)
            {
                return null;
            }

            var newDict = new Dictionary<IWordToken, IReadOnlyList<IWordToken>>();
            foreach (var tuple in dict)
            {
                // Entries still holding just their own token are left out, so the result lists
                // only changed tokens.
                if (tuple.Item2.Count == 1 && tuple.Item1 == tuple.Item2[0])
                {
                    continue;
                }

                newDict[tuple.Item1] = tuple.Item2;
            }

            return newDict;
        }

        /// <summary>
        /// Processor that merges a time split across the last tokens of the sentence: two tokens
        /// joined at a colon, such as 10: and 30, or three tokens with a lone colon, such as 10, :
        /// and 30. The joined text must parse as a TimeSpan with the given culture; the earlier
        /// tokens are removed and the last is replaced by one token holding the time.
        /// </summary>
        private GrammarProcessor MakeTimeGrammarProcessor(IFormatProvider formatProvider)
        {
            return sentence =>
            {
                var lastWordIndex = sentence.Count - 1;
                if (lastWordIndex > 0)
                {
                    // Only the final two tokens are tested; a colon must end the first or start
                    // the second. If parsing fails, the three-token form is still tried.
                    if (sentence[lastWordIndex - 1].Text.EndsWith(":") || sentence[lastWordIndex].Text.StartsWith(":"))
                    {
                        var timeExpression = sentence[lastWordIndex - 1].Text + sentence[lastWordIndex].Text;
                        TimeSpan time;
                        // TimeSpan.TryParse reads 10:30 as ten hours and thirty minutes; text that
                        // does not parse leaves the sentence unchanged.
                        if (TimeSpan.TryParse(timeExpression, formatProvider, out time))
                        {
                            return new Dictionary<WordToken, IReadOnlyList<WordToken>>
                            {
                                { sentence[lastWordIndex - 1], new List<WordToken>() },
                                { sentence[lastWordIndex], new List<WordToken> { new WordToken(timeExpression, this) } }
                            };
                        }
                    }
                }

                if (lastWordIndex > 1 && sentence[lastWordIndex - 1].Text.Equals(":"))
                {
                    var timeExpression = sentence[lastWordIndex - 2].Text + sentence[lastWordIndex - 1].Text + sentence[lastWordIndex].Text;
                    TimeSpan time;
                    if (TimeSpan.TryParse(timeExpression, formatProvider, out time))
                    {
                        return new Dictionary<WordToken, IReadOnlyList<WordToken>>
                        {
                            { sentence[lastWordIndex - 2], new List<WordToken>() },
                            { sentence[lastWordIndex - 1], new List<WordToken>() },
                            { sentence[lastWordIndex], new List<WordToken> { new WordToken(timeExpression, this) } }
                        };
                    }
                }

                return null;
            };
        }

        /// <summary>
        /// Must be called by the subclass before the model is used. Lexicon is set before
        /// LoadPosClasses and LoadInflectors read it, but ContractionModel, Tokenizer and PosTagger
        /// are assigned afterwards, so SupportsInflection and LoadSpecialInflectorGroups overrides
        /// run while those three are still unset.
        /// </summary>
        protected void Init(
            string name,
            CultureInfo cultureInfo,
            IKeyboardKeyModifier keyboardKeyModifier,
            ITokenNormalizer tokenNormalizer,
            ILexicon lexicon,
            IContractionModel contractionModel,
            ITokenizer tokenizer,
            IPosTagger posTagger,
            IWordPredictor wordPredictor,
            DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory
        )
        {
            Name = name;
            CultureInfo = cultureInfo;
            WordPredictor = wordPredictor;
            KeyboardKeyModifier = keyboardKeyModifier;
            TokenNormalizer = tokenNormalizer;
            Lexicon = lexicon;
            LoadPosClasses();
            LoadInflectors();
            ContractionModel = contractionModel;
            Tokenizer = tokenizer;
            PosTagger = posTagger;
        }

        /// <summary>
        /// Load and deserialize the JSON file at jsonPath in as a Dictionary<string, string> used for stringable inflecting commands for names of inflections.
        /// </summary>
        /// <returns>The deserialized Dictionary<string, string> if the file exists or null if the file does not exist.</returns>
        protected static Dictionary<string, string> LoadInflectorStrings(string jsonPath)
        {
            // Reads a JSON object of string keys and string values; a missing file gives null,
            // while a malformed file lets the serializer's exception propagate.
            if (File.Exists(jsonPath))
            {
                using (var fs = File.OpenRead(jsonPath))
                {
                    if (fs != null)
                    {
                        using (var sr = new StreamReader(fs))
                        {
                            using (var jsonReader = new JsonTextReader(sr))
                            {
                                var jsonSerializer = new JsonSerializer();
                                return jsonSerializer.Deserialize<Dictionary<string, string>>(jsonReader);
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Each class's subclasses are copied into a list once, so later reads of PosClasses do not
        /// enumerate the lexicon again.
        /// </summary>
        private void LoadPosClasses()
        {
            var posClasses = new Dictionary<IPosClass, IReadOnlyList<IPosSubclass>>();
            foreach (var posClass in Lexicon.PosClasses)
            {
                posClasses[posClass] = posClass.ToList();
            }

            PosClasses = posClasses;
        }

        /// <summary>
        /// Builds the inflector collection: one DictionaryInflector per subclass, then groups in
        /// this order: RESET first, then the subclass's special groups, then one group per POS
        /// class named by the class. When SupportsInflection is false only the RESET group exists.
        /// </summary>
        private void LoadInflectors()
        {
            if (SupportsInflection)
            {
                foreach (var posSubclass in Lexicon.PosClasses.SelectMany(posClass => posClass))
                {
                    var dictionaryInflector = new DictionaryInflector(this, posSubclass);
                    _dictionaryInflectorCollection.Add(dictionaryInflector);
                }
            }

            // The reset inflector is created even without inflection support, so ResetInflector is
            // always set after Init.
            ResetInflector = new ResetInflectorImpl(this);
            _inflectorCollection.AddGroup("RESET", new[] { ResetInflector });

            if (SupportsInflection)
            {
                foreach (var inflectorInfo in LoadSpecialInflectorGroups())
                {
                    _inflectorCollection.AddGroup(inflectorInfo.Key, inflectorInfo.Value);
                }

                foreach (var inflectorInfo in GroupedDictionaryInflectors())
                {
                    _inflectorCollection.AddGroup(inflectorInfo.Key, inflectorInfo.Value);
                }
            }
        }

        public IInflector ResetInflector { get; private set; }

        /// <summary>
        /// Yields one group per POS class with at least one subclass, taking each inflector from
        /// the dictionary collection filled by LoadInflectors; classes without subclasses get no
        /// group.
        /// </summary>
        private IEnumerable<KeyValuePair<string, IEnumerable<IInflector>>> GroupedDictionaryInflectors()
        {
            foreach (var posClassInfo in PosClasses)
            {
                var posSubclasses = posClassInfo.Value;
                if (posSubclasses.Count != 0)
                {
                    var className = posClassInfo.Key.Name;
                    IEnumerable<DictionaryInflector> inflectors = posSubclasses.Select(posSubclass => _dictionaryInflectorCollection[posSubclass]);
                    yield return new KeyValuePair<string, IEnumerable<IInflector>>(className, inflectors);
                }
            }
        }

        /// <summary>
        /// Override to add language-specific inflector groups, placed after RESET and before the
        /// per-class groups; the base adds none.
        /// </summary>
        protected virtual IEnumerable<KeyValuePair<string, IEnumerable<IInflector>>> LoadSpecialInflectorGroups()
        {
            yield break;
        }

        /// <summary>
        /// Stores inflector groups in the order added, plus two indexes, from inflector to group
        /// and from name to inflector.
        /// </summary>
        private class InflectorCollectionImpl : IInflectorCollection
        {
            private readonly Dictionary<IInflector, IInflectorGroup> _groupForInflector = new Dictionary<IInflector, IInflectorGroup>();
            private readonly Dictionary<string, IInflector> _inflectorForName = new Dictionary<string, IInflector>();
            private readonly List<InflectorGroup> _inflectorGroups = new List<InflectorGroup>();

            public IReadOnlyDictionary<IInflector, IInflectorGroup> GroupForInflector => _groupForInflector;

            public IReadOnlyDictionary<string, IInflector> InflectorForName => _inflectorForName;

            /// <summary>
            /// All inflectors across groups, in group order and then by position within each group.
            /// </summary>
            public IEnumerable<IInflector> Inflectors => _inflectorGroups.SelectMany(inflectorGroup => inflectorGroup);

            public IEnumerator<IInflectorGroup> GetEnumerator()
            {
                return _inflectorGroups.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public int Count => _inflectorGroups.Count;

            public IInflectorGroup this[int index] => _inflectorGroups[index];

            /// <summary>
            /// The group copies the inflectors, and both indexes are overwritten by later
            /// additions, so an inflector in two groups maps to the last one and a repeated name
            /// resolves to the last inflector added.
            /// </summary>
            public void AddGroup(string name, IEnumerable<IInflector> inflectors)
            {
                var group = new InflectorGroup(name, inflectors);
                _inflectorGroups.Add(group);
                foreach (var inflector in group)
                {
                    _groupForInflector[inflector] = group;
                    _inflectorForName[inflector.Name] = inflector;
                }
            }

            private class InflectorGroup : IInflectorGroup
            {
                private readonly List<IInflector> _items;

                public InflectorGroup(string name, IEnumerable<IInflector> inflectors)
                {
                    Name = name;
                    _items = new List<IInflector>(inflectors);
                }

                public string Name { get; }

                public IEnumerator<IInflector> GetEnumerator()
                {
                    return _items.GetEnumerator();
                }

                IEnumerator IEnumerable.GetEnumerator()
                {
                    return GetEnumerator();
                }

                public int Count => _items.Count;

                public IInflector this[int index] => _items[index];
            }
        }
    }
}
