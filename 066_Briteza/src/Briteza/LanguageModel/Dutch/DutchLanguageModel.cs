/*
 * Assembles a Dutch language model on the shared base class and adds Dutch rules for predictive
 * inflection. The constructor loads the lexicon, inflector strings, part-of-speech tagger and
 * tokenizer from resource paths under the root and hands them to Init. It can then also build a
 * deep inflection predictor. When that predictor exists, FactoryPredictiveInflector routes through
 * it and adds an override function that TryFactoryOverrideInflector picks from the preceding words
 * (pronouns, numbers, forms of "zijn", "hebben" or modal verbs); otherwise the base inflector is
 * used. LoadSpecialInflectorGroups adds a possessive inflector and two tag-swapping mapped
 * inflectors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using static Briteza.LanguageModel.Core.Impl.LanguageModel;


namespace Briteza.LanguageModel.Dutch
{
    /// <inheritdoc />
    /// <summary>
    /// Provides a Dutch (nl) language model.
    /// </summary>
    public class DutchLanguageModel : Core.Impl.LanguageModel
    {
        /// <summary>
        /// Stays null unless the constructor's factory yields a model; FactoryPredictiveInflector
        /// checks it to choose between the deep predictor path and the base path.
        /// </summary>
        private DeepInflectionPredictor _deepInflectionPredictor;


        /// <summary>
        /// Gets the tag map.
        /// </summary>
        /// <value>The tag map.</value>
        protected override IReadOnlyDictionary<string, string> TagMap { get; } = new Dictionary<string, string>
        {
            { "AUX", "VERB" },
            { "VERB", "VERB" },
            { "NOUN", "NOUN" },
            { "ADJ", "ADJ" },
            { "ADP", "OTHER" },
            { "ADV", "OTHER" },
            { "CCONJ", "OTHER" },
            { "DET", "OTHER" },
            { "INTJ", "OTHER" },
            { "NUM", "OTHER" },
            { "PRON", "OTHER" },
            { "PROPN", "OTHER" },
            { "PUNCT", "OTHER" },
            { "SCONJ", "OTHER" },
            { "SYM", "OTHER" },
            { "X", "OTHER" }
        };


        /// <summary>
        /// Gets the names of the symbol search part changes.
        /// </summary>
        /// <value>The names of the symbol search part changes.</value>
        protected override IReadOnlyList<string> SymbolSearchPosCategoryNames { get; } = new List<string>
        {
            "ADJ",
            "VERB",
            "NOUN",
            "OTHER"
        };


        /// <summary>
        /// Gets the part of speech tagger part of speech class name map.
        /// </summary>
        /// <value>The part of speech tagger part of speech class name map.</value>
        protected override IReadOnlyDictionary<string, string> PosTaggerPosClassNameMap { get; } =
            new Dictionary<string, string>
            {
                { "AUX", "VERB" },
                { "VERB", "VERB" },
                { "NOUN", "NOUN" },
                { "ADJ", "ADJ" },
                { "ADP", "OTHER" },
                { "ADV", "OTHER" },
                { "CCONJ", "OTHER" },
                { "DET", "OTHER" },
                { "INTJ", "OTHER" },
                { "NUM", "OTHER" },
                { "PRON", "OTHER" },
                { "PROPN", "OTHER" },
                { "PUNCT", "OTHER" },
                { "SCONJ", "OTHER" },
                { "SYM", "OTHER" },
                { "X", "OTHER" }
            };


        /// <summary>
        /// Initializes a new instance of the <see cref="DutchLanguageModel"/> class.
        /// </summary>
        /// <param name="rootPath">The root path that contains all language resources.</param>
        /// <param name="wordPredictor">The word predictor to use.</param>
        /// <param name="sqlitePlatform">The SQLite platform interface.</param>
        /// <param name="sqliteUnicode">The SQLite Unicode interface.</param>
        /// <param name="deepInflectionPredictorModelFactory">An optional factory function to build a deep language model to augment language predictions.</param>
        /// <param name="name">The name of the language model.  Defaults to "nl".</param>
        public DutchLanguageModel(string rootPath, IWordPredictor wordPredictor, SQLite.Net.Interop.ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode, DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name = "nl")
        {
            // Resource folders are always read from "nl", whatever the name argument; name only
            // drives the culture, Init and the inflector-strings key.
            const string langTag = "nl";
            const string posTaggerLangTag = "nl";
            const string deepInflectionFolderLangTag = "nl";
            var cultureInfo = new CultureInfo(name.ConformToDotNet());
            // The first delegate lowercases with the culture built from name, so normalization
            // follows Dutch casing rules.
            var tokenNormalizer = new ConcreteTokenNormalizer(word => cultureInfo.TextInfo.ToLower(word), word => word.Equals(CultureInfo.TextInfo.ToLower(word)));
            var lexiconPath = LanguageUtilities.GetStaticLanguageResourcePath(rootPath, langTag, "Lexicon.db3");
            // The lexicon database is opened with a callback that enables Unicode case-insensitive
            // collation for this culture's name.
            var lexicon = new Core.Impl.Lexicon(sqlitePlatform, lexiconPath, db => sqliteUnicode.EnableUnicodeNoCaseCollation(db, cultureInfo.Name));
            // Inflector strings are stored under the model name, so models with different names
            // keep separate entries.
            _inflectorStrings[name] = LoadInflectorStrings(LanguageUtilities.GetStaticLanguageResourcePath(rootPath, langTag, $"InflectorStrings-{langTag}.json"));
            var contractionModel = new Core.Impl.ContractionModelCollection(new[] { lexicon });
            var keyboardKeyModifier = new Core.Impl.KeyboardKeyModifier(cultureInfo: cultureInfo);
            var tokenizer = new DutchTokenizer(cultureInfo);
            var posTaggerPath = LanguageUtilities.GetStaticLanguageResourcePath(rootPath, posTaggerLangTag, "PosTagger.db3");
            var posTagger = new Core.Impl.PosTagger(posTaggerPath, sqlitePlatform);
            // Init receives every component before the optional predictor is built; the predictor
            // is then handed this model and a lemmatizer that reads Lexicon.
            Init(name, cultureInfo, keyboardKeyModifier, tokenNormalizer, lexicon, contractionModel, tokenizer, posTagger, wordPredictor, deepInflectionPredictorModelFactory);
            // A null factory gives a null modelPath through ?., and a factory that returns null
            // does too; either way no predictor is built and inflection falls back to the base
            // class.
            var modelPath = deepInflectionPredictorModelFactory?.Invoke(LanguageUtilities.GetStaticLanguageResourcePath(rootPath, deepInflectionFolderLangTag, "DeepInflection"));
            if (modelPath != null) InitInflectionPredictor(modelPath);
        }


		/// <summary>
		/// Gets the language tag name.
		/// </summary>
		/// <value>The language tag name.</value>
		protected override string LanguageTagName => "Dutch";


        /// <summary>
        /// Initializes the inflection predictor.
        /// </summary>
        /// <param name="deepInflectionPredictorModel">The deep inflection predictor model.</param>
        private void InitInflectionPredictor(IDeepInflectionPredictorModel deepInflectionPredictorModel)
		{
            // The lemmatizer is built once here and captured by the predictor.
            var lemmatizer = BuildLemmatizer();
            _deepInflectionPredictor = new DeepInflectionPredictor(this, deepInflectionPredictorModel, null, lemmatizer);
            _deepInflectionPredictor.ConfidenceThreshold = 1f;
		}


        /// <summary>
        /// Builds the lemmatizer.
        /// </summary>
        /// <returns>Func&lt;WordToken, System.String&gt;.</returns>
        private Func<WordToken, string> BuildLemmatizer()
        {
            // The lemma map is fetched once and captured. Each call looks up the token's
            // NormalizedKeyText, and a null lookup returns the key text itself, so an unmapped
            // word serves as its own lemma.
            var lemmaMap = Lexicon.GetWordMap("LemmaMap");
            return wordToken =>
            {
                var normalizedKeyText = wordToken.NormalizedKeyText;
                return lemmaMap[normalizedKeyText] ?? normalizedKeyText;
            };
        }


        /// <summary>
        /// Factories the predictive inflector.
        /// </summary>
        /// <param name="precedingContextWordTokens">The preceding context word tokens.</param>
        /// <param name="modelKey">The model key.</param>
        /// <returns>IInflector.</returns>
        protected override IInflector FactoryPredictiveInflector(IReadOnlyList<WordToken> precedingContextWordTokens, int modelKey)
		{
            if (_deepInflectionPredictor != null)
			{
                // On this path modelKey is ignored. The override function may be null when no
                // Dutch context rule matched.
                return _deepInflectionPredictor.FactoryPredictiveInflector(GetMorphemes(precedingContextWordTokens), TryFactoryOverrideInflector(precedingContextWordTokens));
			}
            return base.FactoryPredictiveInflector(precedingContextWordTokens, modelKey);
        }


        /// <summary>
        /// Tries the factory override inflector.
        /// </summary>
        /// <param name="flatContext">The flat context.</param>
        /// <returns>Func&lt;System.String, System.String&gt;.</returns>
        private Func<string, string> TryFactoryOverrideInflector(IReadOnlyList<WordToken> flatContext)
        {
            // Because && binds tighter than ||, this means (parses as a number other than 1) or
            // (is a listed number word). For example "3" gives 3 - 1 = 2 and is true, "1" is
            // false, and "twee" is true through the word set.
            bool IsPossiblyNum(string word) => double.TryParse(word, out var num) && num - 1 != 0 || DutchNumbersExceptOne.Contains(word);
            // An empty context returns null, so no override is applied.
            if (flatContext.Count > 0)
            {
                // word is the last context token and pronoun is the first; with a single token
                // both are the same word. pronoun may be any word, since the rule further down
                // also accepts a noun here.
                var word = flatContext.Last().NormalizedText;
                var pronoun = flatContext[0].NormalizedText;
                // Single-token context: each subject pronoun maps a lemma whose first lexicon
                // entry is a VERB to its own tag. For every pronoun except "ik", listed noun/verb
                // homonyms also get "VPT". Any other single word falls through to the rules below.
                if (flatContext.Count == 1)
                {
                    if (pronoun == "ik")
                        return lemma => "VERB".Equals(Lexicon.Lemmatize(lemma).FirstOrDefault()?.Item2) ? "VP0" : null;
                    if (pronoun == "jij")
                        return lemma => "VERB".Equals(Lexicon.Lemmatize(lemma).FirstOrDefault()?.Item2) ? "VPT" : DutchNounVerbHomonyms.Contains(lemma) ? "VPT" : null;
                    if ((pronoun == "hij") || (pronoun == "zij"))
                        return lemma => "VERB".Equals(Lexicon.Lemmatize(lemma).FirstOrDefault()?.Item2) ? "VS0" : DutchNounVerbHomonyms.Contains(lemma) ? "VPT" : null;
                    if ((pronoun == "wij") || (pronoun == "jullie"))
                        return lemma => "VERB".Equals(Lexicon.Lemmatize(lemma).FirstOrDefault()?.Item2) ? "VV0" : DutchNounVerbHomonyms.Contains(lemma) ? "VPT" : null;
                }
                // This holds for every non-empty context. Rules are tried in order and the first
                // match wins, so a number as the last word is handled before any "zijn" rule.
                if (flatContext.Count >= 1)
                {
                    // After a number such as "drie", noun lemmas get "NNP" and adjective lemmas
                    // get "C-M-N", judged by the first lexicon lemmatization's class (Item2).
                    if (IsPossiblyNum(word))
                        return lemma => "NOUN".Equals(Lexicon.Lemmatize(lemma).FirstOrDefault()?.Item2) ? "NNP" : "ADJ".Equals(Lexicon.Lemmatize(lemma).FirstOrDefault()?.Item2) ? "C-M-N" : null;
                    // When the last word's first lemma (Item1) is "zijn": adjectives get
                    // "B-K-X-AB", the literal lemmas "middel" and "prima" get "NNS", and verbs get
                    // "VPP" only when the word before the last is a listed pronoun.
                    if ("zijn".Equals(Lexicon.Lemmatize(word).FirstOrDefault()?.Item1))
                        return lemma => "ADJ".Equals(Lexicon.Lemmatize(lemma).FirstOrDefault()?.Item2) ? "B-K-X-AB" : (lemma == "middel" || lemma == "prima") ? "NNS" : ("VERB".Equals(Lexicon.Lemmatize(lemma).FirstOrDefault()?.Item2) && flatContext.Count >= 2 && DutchPronouns.Contains(flatContext[flatContext.Count - 2].NormalizedText)) ? "VPP" : null;
                }
                if (flatContext.Count >= 2)
                {
                    // A form of "hebben" or "zijn" right after a listed pronoun makes verb lemmas
                    // "VPP".
                    if (("hebben".Equals(Lexicon.Lemmatize(word).FirstOrDefault()?.Item1)) || ("zijn".Equals(Lexicon.Lemmatize(word).FirstOrDefault()?.Item1)))
                        if (DutchPronouns.Contains(flatContext[flatContext.Count - 2].NormalizedText))
                            return lemma => "VERB".Equals(Lexicon.Lemmatize(lemma).FirstOrDefault()?.Item2) ? "VPP" : null;

                    // An adjective that follows a possible number, as in "drie grote", makes noun
                    // lemmas "NNP".
                    if ("ADJ".Equals(Lexicon.Lemmatize(word).FirstOrDefault()?.Item2) && IsPossiblyNum(flatContext[flatContext.Count - 2].NormalizedText))
                        return lemma => "NOUN".Equals(Lexicon.Lemmatize(lemma).FirstOrDefault()?.Item2) ? "NNP" : null;
                }
                // This needs at least three tokens: a pronoun, then a word whose first lemma is
                // "zijn", then "niet". Adjectives, and the lemmas "verbazen" and "uitputten", then
                // get "B-K-X-AB".
                if ((flatContext.Count >= 3) && word == "niet" && "zijn".Equals(Lexicon.Lemmatize(flatContext[flatContext.Count - 2].NormalizedText).FirstOrDefault()?.Item1) && DutchPronouns.Contains(flatContext[flatContext.Count - 3].NormalizedText))
                    return lemma => "ADJ".Equals(Lexicon.Lemmatize(lemma).FirstOrDefault()?.Item2) ? "B-K-X-AB" : (lemma == "verbazen" || lemma == "uitputten") ? "B-K-X-AB" : null;

                // This tests the first context token, not the one before the last. If that token
                // is a noun or a listed pronoun and the last word lemmatizes to "zullen", "gaan"
                // or "willen", verb lemmas get "VVI".
                if ("NOUN".Equals(Lexicon.Lemmatize(pronoun).FirstOrDefault()?.Item2) || DutchPronouns.Contains(pronoun))
                    if ("zullen".Equals(Lexicon.Lemmatize(word).FirstOrDefault()?.Item1) || ("gaan".Equals(Lexicon.Lemmatize(word).FirstOrDefault()?.Item1)) || ("willen".Equals(Lexicon.Lemmatize(word).FirstOrDefault()?.Item1)))
                        return lemma => "VERB".Equals(Lexicon.Lemmatize(lemma).FirstOrDefault()?.Item2) ? "VVI" : null;
            }
            // Reached when the context matched no rule; FactoryPredictiveInflector passes this
            // null on as "no override".
            return null;
        }


        /// <summary>
        /// Loads the special inflector groups.
        /// </summary>
        /// <returns>The special inflector groups keyed by group name.</returns>
        protected override IEnumerable<KeyValuePair<string, IEnumerable<IInflector>>> LoadSpecialInflectorGroups()
        {
            // The possessive inflector is added first and the two mapped inflectors after it, all
            // under the single group "SPECIAL".
            var inflectors = new List<IInflector> { new PossessiveInflector(this) };
            // Each pair maps a source tag to a target tag. Most pairs go both ways (NNS↔NNP,
            // NDS↔NDP, NX2↔NX3), so applying the inflector twice restores the tag, but NX1 maps
            // one way to NNS.
            var quantityInflector = new MappedInflector(this, "SPECIAL:QTY", "SPECIAL:QTY:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("NNS", "NNP"),
                new KeyValuePair<string, string>("NDS", "NDP"),
                new KeyValuePair<string, string>("NX2", "NX3"),
                new KeyValuePair<string, string>("NNP", "NNS"),
                new KeyValuePair<string, string>("NDP", "NDS"),
                new KeyValuePair<string, string>("NX1", "NNS"),
                new KeyValuePair<string, string>("NX3", "NX2")
            }, null, false);
            inflectors.Add(quantityInflector);
            // NNS↔NDS and NNP↔NDP swap both ways, while NX2 and NX3 map one way to NNS and NNP.
            var diminutiveInflector = new MappedInflector(this, "SPECIAL:DIM", "SPECIAL:DIM:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("NNS", "NDS"),
                new KeyValuePair<string, string>("NNP", "NDP"),
                new KeyValuePair<string, string>("NDS", "NNS"),
                new KeyValuePair<string, string>("NDP", "NNP"),
                new KeyValuePair<string, string>("NX2", "NNS"),
                new KeyValuePair<string, string>("NX3", "NNP")
            }, null, false);
            inflectors.Add(diminutiveInflector);
            if (inflectors.Count != 0)
                yield return new KeyValuePair<string, IEnumerable<IInflector>>("SPECIAL", inflectors);
        }


        /// <summary>
        /// Appends a possessive ending chosen from the word's last letters, checked in a fixed
        /// order: sibilant, then ë, then a single vowel, then the default "s". Its empty
        /// PosClassNames set names no part-of-speech classes.
        /// </summary>
        private class PossessiveInflector : IInflector
        {
            private const string ApostropheS = "'s";
            private const string Apostrophe = "'";
            private const char LowerCaseS = 's';


            /// <summary>
            /// Endings that get a bare apostrophe; the multi-letter entries overlap with "s", "z"
            /// and so on but are still listed.
            /// </summary>
            private static readonly string[] Sibilants = { "s", "x", "z", "ch", "sh", "ss", "tz", "che", "dge", "sse" };


            /// <summary>
            /// Built once from Sibilants and consulted first in TryInflect.
            /// </summary>
            private static readonly Core.Impl.BasicTokenizer.SuffixFinder SibilantFinder = new Core.Impl.BasicTokenizer.SuffixFinder(Sibilants);


            /// <summary>
            /// Holds a, i, o, u and y but not e, so a word ending in plain e falls through to the
            /// default "s".
            /// </summary>
            private static readonly HashSet<int> SingularChars = new HashSet<int>(Core.Impl.BasicTokenizer.GetCodePoints("aiouy"));


            /// <summary>
            /// Holds only ë, which is checked before the vowel rule.
            /// </summary>
            private static readonly HashSet<int> EeSound = new HashSet<int>(Core.Impl.BasicTokenizer.GetCodePoints("ë"));


            private readonly DutchLanguageModel _languageModel;


            /// <summary>
            /// Initializes a new instance of the <see cref="PossessiveInflector"/> class.
            /// </summary>
            /// <param name="languageModel">The language model.</param>
            public PossessiveInflector(DutchLanguageModel languageModel)
            {
                _languageModel = languageModel;
                Name = "SPECIAL:POSSESSIVE";
                Description = "SPECIAL:POSSESSIVE:INFLECTOR_DESCRIPTION";
                PosClassNames = new HashSet<string>();
            }


            /// <summary>
            /// Gets the language model of this inflector instance.
            /// </summary>
            /// <value>The language model.</value>
            public ILanguageModel LanguageModel => _languageModel;


            /// <summary>
            /// Gets the name.
            /// </summary>
            /// <value>The name.</value>
            public string Name { get; }


            /// <summary>
            /// Gets the description.
            /// </summary>
            /// <value>The description.</value>
            public string Description { get; }


            /// <summary>
            /// Gets the pos class name set.
            /// </summary>
            /// <value>The pos class name set.</value>
            public HashSet<string> PosClassNames { get; }


            /// <summary>
            /// Attempts to inflect the specified word token.
            /// </summary>
            /// <param name="wordToken">The word token.</param>
            /// <param name="noInPlace">if set to <c>true</c> no modification to the existing instance should be performed and instead a clone should be returned.</param>
            /// <returns>IWordToken.</returns>
            public IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
            {
                // All later edits go to the token returned here; noInPlace is passed through, and
                // the model decides whether this is a clone.
                var xWordToken = _languageModel.GetWordToken(wordToken, noInPlace);
                var text = xWordToken.Text;

                // A sibilant ending gets only an apostrophe, and the method returns before the
                // vowel rules.
                if (SibilantFinder.Find(text, out _))
                {
                    xWordToken.Text += Apostrophe;
                    return xWordToken;
                }

                // The first reversed code point is the last character; empty text yields 0, which
                // is in neither set, so it reaches the default "s".
                if (EeSound.Contains(Core.Impl.BasicTokenizer.GetCodePointsReverse(text).FirstOrDefault()))
                {
                    xWordToken.Text += ApostropheS;
                    return xWordToken;
                }

                // A final a, i, o, u or y gets "'s" unless the last two characters are identical.
                // For example "auto" becomes "auto's", but "zoo" ends in "oo" and falls through to
                // become "zoos"; a one-letter word such as "a" becomes "a's".
                if (SingularChars.Contains(Core.Impl.BasicTokenizer.GetCodePointsReverse(text).FirstOrDefault()))
                    if (text.Length < 2 || text.Substring(text.Length - 2).Distinct().Count() != 1)
                    {
                        xWordToken.Text += ApostropheS;
                        return xWordToken;
                    }

                // Every other ending gets a bare "s", e.g. "Jan" becomes "Jans"; empty text
                // becomes "s".
                xWordToken.Text += LowerCaseS;
                return xWordToken;
            }
        }


        /// <summary>
        /// Number words from "nul" to "honderd" with "een" left out, matching IsPossiblyNum's
        /// numeric test, which rejects 1.
        /// </summary>
        private static readonly IWordSet DutchNumbersExceptOne = new WordSet(new[] { "nul", "twee", "drie", "vier", "vijf", "zes", "zeven", "acht", "negen", "tien", "elf", "twaalf", "dertien", "veertien", "vijftien", "zestien", "zeventien", "achttien", "negentien", "twintig", "dertig", "veertig", "vijftig", "zestig", "zeventig", "tachtig", "negentig", "honderd" });


		/// <summary>
		/// These lemmas get "VPT" after a single "jij", "hij", "zij", "wij" or "jullie" even when
		/// the lexicon does not class them as verbs.
		/// </summary>
		private static readonly IWordSet DutchNounVerbHomonyms = new WordSet(new[] { "antwoorden", "antwoord", "schaatsen", "schaats", "klap" });


        /// <summary>
        /// Compared against normalized token text in the context rules, so only these six subject
        /// pronouns count.
        /// </summary>
        private static readonly IWordSet DutchPronouns = new WordSet(new[] { "ik", "jij", "hij", "zij", "wij", "jullie" });
    }
}
