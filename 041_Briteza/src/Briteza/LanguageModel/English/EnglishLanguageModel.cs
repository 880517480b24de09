/*
 * Builds the English language model and adds English-specific rules to a shared base model. Init
 * loads the lexicon, part-of-speech tagger and inflector strings from per-language resource files.
 * It wires these, along with a tokenizer and the contraction models, into the base Init, then
 * keeps lazy factories for the two inflection predictors. The nested inflectors handle past tense,
 * "'s" possessives and several word-map suffixes, and they are gathered into one "SPECIAL" group.
 * A grammar processor proposes "an" in place of a sentence-final "a" when the word after it starts
 * with a vowel sound, judged by letters, times, numbers and a lexicon word set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Extensions;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Impl;
using SQLite.Net.Interop;

namespace Briteza.LanguageModel.English
{
    /// <summary>
    /// Subclasses choose which language's resources to load by passing separate language names to
    /// Init, so the lexicon, inflector strings, tagger and inflection predictor can each come from
    /// a different resource folder.
    /// </summary>
    public abstract class EnglishLanguageModel : Core.Impl.LanguageModel
    {
        /// <summary>
        /// Both predictors are created on first use from the factory fields below, not in Init, so
        /// their databases and models are opened only when a prediction is first requested.
        /// </summary>
        private DeepInflectionPredictor _deepInflectionPredictor;
        private Func<DeepInflectionPredictor> _deepInflectionPredictorFactory;
        private IInflectionPredictor _inflectionPredictor;
        private Func<IInflectionPredictor> _inflectionPredictorModelFactory;

        protected override string LanguageTagName => "English";

        /// <summary>
        /// Has to run before the model is used: GetPredictedInflectors and
        /// FactoryPredictiveInflector depend on the factories it stores. A null
        /// deepInflectionPredictorModelFactory leaves the deep model off, and requests for it then
        /// fall through to the base implementation.
        /// </summary>
        protected void Init(
            string rootPath,
            string name,
            string lexiconLanguage,
            string inflectorStringsLanguage,
            string posTaggerLanguage,
            string inflectionPredictorLanguage,
            IWordPredictor wordPredictor,
            ISQLitePlatform sqlitePlatform,
            ISqliteUnicode sqliteUnicode,
            DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory)
        {
            var cultureInfo = new CultureInfo(Briteza.LanguageModel.Core.LanguageUtilities.ConformToDotNet(name));
            // The lambdas read the CultureInfo property each time they run, not the local
            // cultureInfo, so they use whatever culture the model holds at call time; a word
            // counts as normalized when lowercasing leaves it unchanged.
            var symbolicor = new ConcreteTokenNormalizer(word => CultureInfo.TextInfo.ToLower(word), word => word.Equals(CultureInfo.TextInfo.ToLower(word))); 
            // Opened read-only, with a culture-aware case-insensitive collation registered on the
            // connection for this culture's name.
            var lexicon = new Lexicon(sqlitePlatform,
                Briteza.LanguageModel.Core.LanguageUtilities.GetStaticLanguageResourcePath(rootPath, lexiconLanguage, "Lexicon.db3"),
                db => sqliteUnicode.EnableUnicodeNoCaseCollation(db, cultureInfo.Name),
                SQLiteOpenFlags.ReadOnly);

            _inflectorStrings[name] = LoadInflectorStrings(Briteza.LanguageModel.Core.LanguageUtilities.GetStaticLanguageResourcePath(rootPath, inflectorStringsLanguage, "InflectorStrings-" + inflectorStringsLanguage + ".json"));
            // The lexicon takes part as a contraction model alongside the possessive and hyphen
            // models, so splits it knows about are also available.
            var contractionModel = new ContractionModelCollection(new IContractionModel[]
            {
                new EnglishApostropheSContractionModel(lexicon, symbolicor),
                new HyphenContractionModel(),
                lexicon,
            });

            var tokenizer = new EnglishTokenizer(cultureInfo);

            var posTagger = new PosTagger(Briteza.LanguageModel.Core.LanguageUtilities.GetStaticLanguageResourcePath(rootPath, posTaggerLanguage, "PosTagger.db3"), sqlitePlatform);

            var keyboardKeyModifier = new KeyboardKeyModifier(cultureInfo, null, null);

            // The base Init receives every component built above; the predictor factories are set
            // up afterwards and are not passed to it.
            Init(name, cultureInfo, keyboardKeyModifier, symbolicor, lexicon, contractionModel, tokenizer, posTagger, wordPredictor, deepInflectionPredictorModelFactory);
            
            var inflectionPredictorModelDbPath = LanguageUtilities.GetStaticLanguageResourcePath(rootPath, inflectionPredictorLanguage, "InflectionPrediction.db3");
            // Only the path and platform are captured, so the database is opened on the first
            // GetPredictedInflectors call.
            _inflectionPredictorModelFactory = () => new InflectionPredictor(inflectionPredictorModelDbPath, sqlitePlatform);

            if (deepInflectionPredictorModelFactory != null)
            {
                // The resource folder is resolved now, but the model factory is called only on the
                // first request for the deep model.
                var resourceDir = LanguageUtilities.GetStaticLanguageResourcePath(rootPath, inflectionPredictorLanguage, "DeepInflection");
                _deepInflectionPredictorFactory = () =>
                {
                    var deepInflectionPredictorModel = deepInflectionPredictorModelFactory(resourceDir);
                    // A missing deep model gives null, which FactoryPredictiveInflector does not
                    // retry.
                    return deepInflectionPredictorModel == null ? null : new DeepInflectionPredictor(this, deepInflectionPredictorModel, null, null)
                    {
                        ConfidenceThreshold = 1.5f
                    };
                };
            }
        }

        /// <summary>
        /// Asks the tagger-based predictor which inflection tags fit after the preceding morphemes,
        /// then turns those tags into dictionary inflectors; modelKey is not used here.
        /// </summary>
        protected override IEnumerable<IInflector> GetPredictedInflectors(IReadOnlyList<ITaggedToken> precedingContextMorphemes, int modelKey = 0)
        {
            if (_inflectionPredictor == null)
            {
                _inflectionPredictor = _inflectionPredictorModelFactory();
            }
            // The predictor's second output is discarded; only the predicted parts of speech
            // matter here.
            string dummy;
            var predictedPartsOfSpeech = _inflectionPredictor.PredictInflection(precedingContextMorphemes, out dummy);
            return _dictionaryInflectorCollection.GetInflectors(predictedPartsOfSpeech);
        }

        /// <summary>
        /// Value of modelKey that selects the deep predictor; any other key goes straight to the
        /// base implementation.
        /// </summary>
        private const int DeepModelKey = 1;

        protected override IInflector FactoryPredictiveInflector(IReadOnlyList<WordToken> precedingContextWordTokens, int modelKey)
        {
            // The deep predictor is built at most once: the factory field is cleared after the
            // first attempt. If that attempt returns null, every later call with this key uses the
            // base inflector.
            if (modelKey == DeepModelKey)
            {
                if (_deepInflectionPredictor != null)
                {
                    return _deepInflectionPredictor.FactoryPredictiveInflector(GetMorphemes(precedingContextWordTokens), null);
                }
                if (_deepInflectionPredictorFactory != null)
                {
                    _deepInflectionPredictor = _deepInflectionPredictorFactory();
                    _deepInflectionPredictorFactory = null;
                    if (_deepInflectionPredictor != null)
                    {
                        return _deepInflectionPredictor.FactoryPredictiveInflector(GetMorphemes(precedingContextWordTokens), null);
                    }
                }
            }
            return base.FactoryPredictiveInflector(precedingContextWordTokens, modelKey);
        }

        /// <summary>
        /// Yields a single group keyed "SPECIAL". Its order is root, past, s, apostrophe-s, er
        /// composite, tion/sion, possessive composite, demonym. Dictionary inflectors that TryGet
        /// cannot find are left out of their composites rather than failing.
        /// </summary>
        protected override IEnumerable<KeyValuePair<string, IEnumerable<IInflector>>> LoadSpecialInflectorGroups()
        {
            var inflectors = new List<IInflector>();

            var root = MakeRootInflector();
            if (root != null) inflectors.Add(root);

            inflectors.Add(new PastInflector(this));

            var s = MakeSInflector();
            if (s != null) inflectors.Add(s);

            // The same ApostropheSInflector instance is added on its own and again inside the
            // possessive composite below.
            var apostropheS = new ApostropheSInflector(this); ;
            inflectors.Add(apostropheS);

            // The composite pairs a word-map inflector built from the lexicon's "ErOrSuffixes"
            // map, limited to VERB, with the dictionary comparative adjective inflector
            // (DESCRIBE/ADJR) if one exists.
            var er = new CompositeInflector(this, "SPECIAL:ErInflector", "SPECIAL:ErInflector:INFLECTOR_DESCRIPTION");
            var erInflector = new WordMapInflector(this,
                Lexicon.GetWordMap("ErOrSuffixes"),
                string.Empty,
                string.Empty,
                new List<string> { "VERB" },
                true,
                false);
            if (erInflector != null) er.Add(erInflector, false);
            if (_dictionaryInflectorCollection.TryGet("DESCRIBE", "ADJR", out var dictionaryInflector))
            {
                er.Add(dictionaryInflector, false);
            }
            inflectors.Add(er);
            

            // Uses the lexicon's "TionSionSuffixes" word map for words in the VERB class.
            var tionSionInflector = new WordMapInflector(this, Lexicon.GetWordMap("TionSionSuffixes"), "SPECIAL:TionInflector", "SPECIAL:TionInflector:INFLECTOR_DESCRIPTION", new List<string> { "VERB" }, true, false);
            if (tionSionInflector != null) inflectors.Add(tionSionInflector);

            // The possessive composite joins the "'s" inflector for nouns with the dictionary
            // PRONOUN/POS inflector, so nouns and pronouns share one possessive entry.
            var poss = new CompositeInflector(this, "SPECIAL:PossInflector", "SPECIAL:PossInflector:INFLECTOR_DESCRIPTION");
            if (apostropheS != null)
                poss.Add(apostropheS, posClassExclusive: false);
            if (_dictionaryInflectorCollection.TryGet("PRONOUN", "POS", out dictionaryInflector))
            {
                poss.Add(dictionaryInflector, posClassExclusive: false);
            }
            inflectors.Add(poss);

            // Demonym keys are neither normalized nor replaced, so lookups into the "Demonyms" map
            // use the word as it stands.
            var demonymInflector = new WordMapInflector(this, Lexicon.GetWordMap("Demonyms"), "SPECIAL:DemonymInflector", "SPECIAL:DemonymInflector:INFLECTOR_DESCRIPTION", new List<string> { "NOUN" }, normalizeKey: false, replaceKey: false);
            if (demonymInflector != null) inflectors.Add(demonymInflector);

            if (inflectors.Count > 0)
            {
                yield return new KeyValuePair<string, IEnumerable<IInflector>>("SPECIAL", inflectors);
            }
        }

        /// <summary>
        /// Combines the inflections tagged VZ and PLU, the names TagMap gives to third-person verb
        /// forms (VVZ) and plural nouns (NN2).
        /// </summary>
        private IInflector MakeSInflector()
        {
            return CompoundInflector.Factory(this, "SPECIAL:SInflector", "SPECIAL:SInflector:INFLECTOR_DESCRIPTION", new List<string> { "VZ", "PLU" });
        }

        private IInflector MakeRootInflector()
        {
            // Combines the base-form tags from TagMap: V0 verbs, SNG nouns, ADJ, ADV, SUB pronouns
            // and B0 forms of "be".
            return CompoundInflector.Factory(this, "SPECIAL:RootInflector", "SPECIAL:RootInflector:INFLECTOR_DESCRIPTION", new List<string> {"V0", "SNG", "ADJ", "ADV", "SUB", "B0" });
        }

        void Test()
        {
            var basicEnglishTokenizerTest = new EnglishTokenizerTest((BasicTokenizer)Tokenizer);
            if (!basicEnglishTokenizerTest.RunAll())
                throw new Exception("BasicEnglishTokenizerTest failed");

            var testContractions = new List<string>
            {
                "can't",
                "won't",
                "didn't",
                "porcupine",
            };

            foreach (var c in testContractions)
            {
                var morphemes = ContractionModel.GetMorphemes(c);
            }

            var testTokens = new List<Tuple<string, string>>
            {
                new Tuple<string, string>("does", "not"),
                new Tuple<string, string>("Have", "not"),
                new Tuple<string, string>("shall", "not"),
                new Tuple<string, string>("Could", "have"),
                new Tuple<string, string>("Bill", "'s"),
                new Tuple<string, string>("Students", "'s"),
                new Tuple<string, string>("I", "want"),
            };

            foreach (var tt in testTokens)
            {
                ContractionUsage usage;
                bool resymbolate;
                var contraction = ContractionModel.GetContraction(tt.Item1, tt.Item2, out usage, out resymbolate);
            }
        }

        /// <summary>
        /// Splits and builds English possessive forms: "'s" after a word, or a bare apostrophe
        /// after a lowercase plural ending in 's'. Usage is always Mandatory.
        /// </summary>
        public class EnglishApostropheSContractionModel : IContractionModel
        {
            private const string ApostropheS = "'s";
            private const string SApostrophe = "s'";
            private const char Apostrophe = '\'';
            private const char LowerCaseS = 's';
            private readonly ILexicon _englishLexicon;
            private readonly ITokenNormalizer _tokenNormalizer;

            public EnglishApostropheSContractionModel(ILexicon englishLexicon, ITokenNormalizer tokenNormalizer)
            {
                _englishLexicon = englishLexicon;
                _tokenNormalizer = tokenNormalizer;
            }

            /// <summary>
            /// Returns null, not an empty sequence, when the word cannot be split. For example
            /// "Bill's" gives "Bill" and "'s", and "students'" gives "students" and "'".
            /// </summary>
            public IEnumerable<string> GetMorphemes(string contraction)
            {
                var firstMorphemeLength = GetFirstMorphemeLength(contraction);
                return firstMorphemeLength != 0
                    ? TwoItemEnumerable(contraction.Substring(0, firstMorphemeLength),
                        contraction.Substring(firstMorphemeLength))
                    : null;
            }

            /// <summary>
            /// Acts only when the second word is exactly "'s" and the first is non-empty and does
            /// not already end in "'s" or "s'". Example: ("Bill", "'s") gives "Bill's";
            /// ("students", "'s") gives "students'" if the lexicon lists "students" as PLU; ("bus",
            /// "'s") gives "bus's" because "bus" is not plural.
            /// </summary>
            public string GetContraction(string firstWord, string secondWord, out ContractionUsage usage, out bool resymbolate)
            {
                if (!string.IsNullOrEmpty(firstWord) && ApostropheS.Equals(secondWord) && !IsApostropheSContraction(firstWord))
                {
                    var lastLetter = firstWord[firstWord.Length - 1];
                    usage = ContractionUsage.Mandatory;
                    // Only a lowercase final 's' triggers the plural lookup, so "STUDENTS" still
                    // takes "'s".
                    var apostropheS = lastLetter != LowerCaseS || !IsPluralNoun(firstWord);
                    string result;
                    if (apostropheS)
                    {
                        result = firstWord + ApostropheS;
                        // Resymbolate is set when the lexicon has its own morpheme split for the
                        // joined form; the bare-apostrophe plural form never requests it.
                        resymbolate = _englishLexicon?.GetMorphemes(result) != null;
                    }
                    else
                    {
                        result = firstWord + Apostrophe;
                        resymbolate = false;
                    }
                    return result;
                }

                // Usage is reported as Mandatory even when no contraction is produced, so callers
                // must test the returned string for null.
                resymbolate = false;
                usage = ContractionUsage.Mandatory;
                return null;
            }

            private static bool IsApostropheSContraction(string word)
            {
                return word.EndsWith(ApostropheS) || word.EndsWith(SApostrophe);
            }

            /// <summary>
            /// Every morpheme but the last is joined into the first word. For example ["Bill",
            /// "'s"] becomes GetContraction("Bill", "'s"), and a list of one item or fewer yields
            /// null.
            /// </summary>
            public string GetContraction(IReadOnlyList<string> morphemes, out ContractionUsage usage, out bool resymbolate)
            {
                if (morphemes.Count > 1)
                {
                    var firstWord = string.Join("", morphemes.ExceptLast());
                    var lastMorpheme = morphemes.Last();
                    return GetContraction(firstWord, lastMorpheme, out usage, out resymbolate);
                }
                usage = ContractionUsage.Mandatory;
                resymbolate = false;
                return null;
            }

            /// <summary>
            /// A result of zero means "no split". Strings of two characters or fewer never split,
            /// so "'s" alone stays whole. "Bill's's" is refused because the stem "Bill's" already
            /// ends in "'s". The "s'" case keeps everything but the apostrophe as the stem, unless
            /// the word starts with an apostrophe.
            /// </summary>
            private int GetFirstMorphemeLength(string contraction)
            {
                if (contraction.Length > 2)
                {
                    if (contraction.EndsWith(ApostropheS))
                    {
                        var result = contraction.Substring(0, contraction.Length - 2);
                        return !IsApostropheSContraction(result) ? result.Length : 0;
                    }
                    if (contraction.EndsWith(SApostrophe))
                    {
                        return contraction[0] != Apostrophe ? contraction.Length - 1 : 0;
                    }
                }
                return 0;
            }

            private bool IsPluralNoun(string word)
            {
                // Plurality comes only from the lexicon's PLU membership; spelling is not checked
                // here.
                return _englishLexicon.IsMemberOf(word, "PLU");
            }

            private static IEnumerable<T> TwoItemEnumerable<T>(T item1, T item2)
            {
                yield return item1;
                yield return item2;
            }
        }

        /// <summary>
        /// Past-tense inflector for VERB and BE words: the dictionary VD inflector is tried first,
        /// and the BeMap table is consulted only when it returns null.
        /// </summary>
        class PastInflector : IInflector
        {
            readonly EnglishLanguageModel _languageModel;
            readonly IInflector _pastTenseVerbInflector;

            public PastInflector(EnglishLanguageModel languageModel)
            {
                _languageModel = languageModel;

                PosClassNames = new HashSet<string> { "BE", "VERB" };

                Name = "SPECIAL:PastInflector";
                Description = "SPECIAL:PastInflector:INFLECTOR_DESCRIPTION";

                languageModel._dictionaryInflectorCollection.TryGet("VERB", "VD", out var inflector);
                _pastTenseVerbInflector = inflector;
            }

            public ILanguageModel LanguageModel => _languageModel;
            public string Name { get; }
            public string Description { get; }
            public HashSet<string> PosClassNames { get; }

            public IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
            {
                // Regular and irregular verbs come from the dictionary; forms of "be" reach the
                // table below only if the dictionary yields nothing.
                return _pastTenseVerbInflector.TryInflect(wordToken, noInPlace) ?? TryInflectBe(wordToken, noInPlace);
            }

            /// <summary>
            /// Keys are matched against the token normalizer's output. "was" and "were" map to each
            /// other, so inflecting a past form toggles between them rather than leaving it
            /// unchanged.
            /// </summary>
            private static readonly IReadOnlyDictionary<string, string> BeMap = new Dictionary<string, string>()
            {
                { "be", "was" },
                { "being", "was" },
                { "been", "was" },
                { "is", "was" },
                { "am", "was" },
                { "are", "were" },
                { "was", "were" },
                { "were", "was" },
            };

            private IWordToken TryInflectBe(IWordToken wordToken, bool noInPlace = false)
            {
                // The token is fetched before the lookup, so noInPlace is applied the same way as
                // in the dictionary path.
                var result = _languageModel.GetWordToken(wordToken, noInPlace);
                string text;
                if (!BeMap.TryGetValue(_languageModel.TokenNormalizer.Normalize(result.Text), out text))
                {
                    return null;
                }
                result.Text = text;
                return result;
            }
        }

        /// <summary>
        /// Noun inflector that adds the possessive ending through its own
        /// EnglishApostropheSContractionModel, built on the language model's lexicon and
        /// normalizer.
        /// </summary>
        class ApostropheSInflector : IInflector
        {
            readonly EnglishApostropheSContractionModel _contractionModel;
            readonly EnglishLanguageModel _languageModel;

            public ApostropheSInflector(EnglishLanguageModel languageModel)
            {
                _languageModel = languageModel;

                _contractionModel = new EnglishApostropheSContractionModel(languageModel.Lexicon, languageModel.TokenNormalizer);

                Name = "SPECIAL:ApostropheSInflector";
                Description = "SPECIAL:ApostropheSInflector:INFLECTOR_DESCRIPTION";
                PosClassNames = new HashSet<string> { "NOUN" };
            }

            public ILanguageModel LanguageModel => _languageModel;
            public string Name { get; }
            public string Description { get; }
            public HashSet<string> PosClassNames { get; }

            public IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
            {
                var result = _languageModel.GetWordToken(wordToken, noInPlace);

                ContractionUsage usage;
                bool resymbolate;
                // A null result means the text was empty or already ended in "'s" or "s'", so
                // Text[0] below is reached only for non-empty text.
                var text = _contractionModel.GetContraction(new List<string> { result.Text, "'s" }, out usage, out resymbolate);
                if (text == null)
                {
                    return null;
                }

                // When the displayed text is capitalized but its key text starts lowercase, the
                // result is lowercased back to the key's case. For example text "Dog" with key
                // "dog" gives "dog's".
                var firstLetter = result.Text[0];
                if (_languageModel.CultureInfo.TextInfo.ToLower(firstLetter) != firstLetter)
                {
                    var keyFirstLetter = result.KeyText[0];
                    if (_languageModel.CultureInfo.TextInfo.ToLower(keyFirstLetter) == keyFirstLetter)
                    {
                        text = _languageModel.CultureInfo.TextInfo.ToLower(text[0]) + text.Substring(1);
                    }
                }

                result.Text = text;
                return result;
            }
        }

        /// <summary>
        /// First letters that usually call for "an"; the word "u" on its own is excluded in
        /// ShouldBePrecededByAnRatherThanA.
        /// </summary>
        private static readonly HashSet<char> NormalizedVowels = new HashSet<char>
        {
            'a', 'e', 'i', 'o', 'u'
        };

        /// <summary>
        /// Endings stripped from numbers that start with 11 or 18 before they are parsed, so
        /// "11th", "18s" and "18%" are read as 11 and 18; the list is searched in order, so "th" is
        /// tested before "s".
        /// </summary>
        private static readonly IReadOnlyList<string> Normalized118Or18AnWordSuffixes = new List<string>
        {
            "th",
            "s",
            "%",
        };

        /// <summary>
        /// Expects a normalized word and checks a series of rules in order, stopping at the first
        /// that returns true. Null or empty input gives false, as does any word that matches no
        /// rule.
        /// </summary>
        private bool ShouldBePrecededByAnRatherThanA(string normalizedWord)
        {
            if (normalizedWord == null)
            {
                return false;
            }

            // Only the part before the first '-' or '.' counts: "x-ray" becomes "x", "8.5" becomes
            // "8" and "u.s." becomes "u".
            normalizedWord = normalizedWord.Split('-', '.').First();

            if (normalizedWord.Length == 0)
            {
                return false;
            }

            // "apple" and "umbrella" return true here, while the lone letter "u" goes on to the
            // later rules.
            if (NormalizedVowels.Contains(normalizedWord[0]) && normalizedWord != "u")
            {
                return true;
            }

            // Not gramatically, correct, but people type this
            if (DateTime.TryParse(normalizedWord, out var result))
            {
                // This parse uses the current culture, not the model's CultureInfo; a time such as
                // "8:00" whose hour is 8, 11 or 18 returns true.
                if (result.Hour == 11 || result.Hour == 8 || result.Hour == 18)
                {
                    return true;
                }
            }

            // Currency-style parsing strips symbols and separators, so "$8" becomes "8" and then
            // passes the leading '8' test below.
            if (double.TryParse(normalizedWord, NumberStyles.Currency, CultureInfo, out var normalizedDouble))
            {
                normalizedWord = normalizedDouble.ToString();
            }

            // Any number starting with 8, such as "80" or "800", returns true.
            if (normalizedWord.Length > 0 && normalizedWord[0] == '8')
            {
                return true;
            }
            if (normalizedWord.StartsWith("11") || normalizedWord.StartsWith("18"))
            {
                string preIndicatorNumber;
                var indicator = Normalized118Or18AnWordSuffixes.FirstOrDefault(s => normalizedWord.EndsWith(s));
                if (indicator != null)
                {
                    preIndicatorNumber = normalizedWord.Substring(0, normalizedWord.Length - indicator.Length);
                }
                else
                {
                    preIndicatorNumber = normalizedWord;
                }

                // The floor keeps 110 and 180 from qualifying. "11th" parses to 11 and returns
                // true, "110" to 110 and returns false, and "1100" to 1100 and returns true.
                if (double.TryParse(preIndicatorNumber, NumberStyles.Any, CultureInfo, out var preIndicatorDouble))
                {
                    var flooredPreIndicatorDouble = Math.Floor(preIndicatorDouble);
                    if (flooredPreIndicatorDouble != 110 && flooredPreIndicatorDouble != 180)
                    {
                        return true;
                    }
                }
            }

            // Remaining words are looked up in the lexicon's "AnFollowers" word set, after any
            // currency reformatting above.
            if (Lexicon.GetWordSet("AnFollowers").Contains(normalizedWord))
            {
                return true;
            }

            return false;
        }

        IReadOnlyDictionary<WordToken, IReadOnlyList<WordToken>> AnGrammarProcessor(IReadOnlyList<WordToken> sentence)
        {
            if (sentence.Count < 2)
            {
                return null;
            }
            // The last token is not an indirect object in any grammatical sense; the name stands
            // for whatever word follows the article.
            var indirectObjectText = sentence[sentence.Count - 1].Text;
            if (string.IsNullOrEmpty(indirectObjectText))
            {
                return null;
            }
            var atText = sentence[sentence.Count - 2];
            if (TokenNormalizer.Normalize(atText.Text) != "a")
            {
                return null;
            }
            if (atText.TaggedMorphemes.Length != 1)
            {
                return null;
            }
            if (!ShouldBePrecededByAnRatherThanA(TokenNormalizer.Normalize(indirectObjectText)))
            {
                return null;
            }
            // Tagging the whole sentence happens only when the article has no tag yet, and it
            // comes after the cheap text checks, so most sentences never reach the tagger.
            if (string.IsNullOrEmpty(atText.TaggedMorphemes[0].Tag))
            {
                PosTagger.Tag(sentence.SelectMany(wordToken => wordToken.TaggedMorphemes).ToList(), true);
            }
            // The tag test rules out an "a" that is not used as the singular article.
            if ("AT1" != atText.TaggedMorphemes[0].Tag)
            {
                return null;
            }
            return new Dictionary<WordToken, IReadOnlyList<WordToken>>
            {
                {atText, new List<WordToken>
                            {
                                new WordToken(atText.Text + "n", this)
                            }
                }
            };
        }

        /// <summary>
        /// Converts tagger tags to the inflection tag names used elsewhere in this class, such as
        /// VD, ADJR, POS and PLU. "have" (VH*) and "do" (VD*) share the ordinary verb names, while
        /// "be" (VB*) gets its own B-prefixed names. Tags with no entry, such as AT1, get no
        /// mapping.
        /// </summary>
        protected override IReadOnlyDictionary<string, string> TagMap { get; } = new Dictionary<string, string>
        {
            {"PPIS1", "SUB"},
            {"PPIS2", "SUB"},
            {"PPHS1", "SUB"},
            {"PPHS2", "SUB"},
            {"PPIO1", "OBJ"},
            {"PPIO2", "OBJ"},
            {"PPHO1", "OBJ"},
            {"PPHO2", "OBJ"},
            {"VB0", "B0"},
            {"VBDR", "BDR"},
            {"VBDZ", "BDZ"},
            {"VBG", "BG"},
            {"VBI", "B0"},
            {"VBM", "BM"},
            {"VBN", "BN"},
            {"VBR", "BR"},
            {"VBZ", "BZ"},
            {"VV0", "V0"},
            {"VVI", "V0"},
            {"VVD", "VD"},
            {"VVG", "VG"},
            {"VVGK", "VG"},
            {"VVN", "VN"},
            {"VVNK", "VN"},
            {"VVZ", "VZ"},
            {"VH0", "V0"},
            {"VHI", "V0"},
            {"VHD", "VD"},
            {"VHG", "VG"},
            {"VHN", "VN"},
            {"VHZ", "VZ"},
            {"VD0", "V0"},
            {"VDI", "V0"},
            {"VDD", "VD"},
            {"VDG", "VG"},
            {"VDN", "VN"},
            {"VDZ", "VZ"},
            {"VM", "MODAL"},
            {"VMK", "MODAL"},
            {"NN", "SNG"},
            {"NP", "SNG"},
            {"NNO", "SNG"},
            {"NNU", "SNG"},
            {"NNA", "SNG"},
            {"NNB", "SNG"},
            {"NN1", "SNG"},
            {"ND1", "SNG"},
            {"NNL1", "SNG"},
            {"NNT1", "SNG"},
            {"NP1", "SNG"},
            {"NNU1", "SNG"},
            {"NPD1", "SNG"},
            {"NPM1", "SNG"},
            {"NN2", "PLU"},
            {"NNL2", "PLU"},
            {"NNO2", "PLU"},
            {"NNT2", "PLU"},
            {"NP2", "PLU"},
            {"NNU2", "PLU"},
            {"NPD2", "PLU"},
            {"NPM2", "PLU"},
            {"JJ", "ADJ"},
            {"JK", "ADJ"},
            {"JJR", "ADJR"},
            {"JJT", "ADJT"},
            {"RR", "ADV"},
            {"RA", "ADV"},
            {"REX", "ADV"},
            {"RG", "ADV"},
            {"RGQ", "ADV"},
            {"RGQV", "ADV"},
            {"RGR", "ADV"},
            {"RGT", "ADV"},
            {"RL", "ADV"},
            {"RP", "ADV"},
            {"RPK", "ADV"},
            {"RRQ", "ADV"},
            {"RRQV", "ADV"},
            {"RT", "ADV"},
            {"RRR", "ADV"},
            {"RRT", "ADV"},
            {"IF", "PREPOSITION"},
            {"II", "PREPOSITION"},
            {"IO", "PREPOSITION"},
            {"IW", "PREPOSITION"}
        };

        protected override IReadOnlyList<string> SymbolSearchPosCategoryNames { get; } = new List<string> {"DESCRIBE", "NOUN", "VERB"};

        /// <summary>
        /// Has the same tag keys as TagMap, in the same order, but maps them to broad class names
        /// such as VERB, NOUN, PRONOUN, ADJECTIVE, ADVERB and PREPOSITION.
        /// </summary>
        protected override IReadOnlyDictionary<string, string> PosTaggerPosClassNameMap { get; } = new Dictionary<string, string>
        {
            {"PPIS1", "PRONOUN"},
            {"PPIS2", "PRONOUN"},
            {"PPHS1", "PRONOUN"},
            {"PPHS2", "PRONOUN"},
            {"PPIO1", "PRONOUN"},
            {"PPIO2", "PRONOUN"},
            {"PPHO1", "PRONOUN"},
            {"PPHO2", "PRONOUN"},
            {"VB0", "VERB"},
            {"VBDR", "VERB"},
            {"VBDZ", "VERB"},
            {"VBG", "VERB"},
            {"VBI", "VERB"},
            {"VBM", "VERB"},
            {"VBN", "VERB"},
            {"VBR", "VERB"},
            {"VBZ", "VERB"},
            {"VV0", "VERB"},
            {"VVI", "VERB"},
            {"VVD", "VERB"},
            {"VVG", "VERB"},
            {"VVGK", "VERB"},
            {"VVN", "VERB"},
            {"VVNK", "VERB"},
            {"VVZ", "VERB"},
            {"VH0", "VERB"},
            {"VHI", "VERB"},
            {"VHD", "VERB"},
            {"VHG", "VERB"},
            {"VHN", "VERB"},
            {"VHZ", "VERB"},
            {"VD0", "VERB"},
            {"VDI", "VERB"},
            {"VDD", "VERB"},
            {"VDG", "VERB"},
            {"VDN", "VERB"},
            {"VDZ", "VERB"},
            {"VM", "VERB"},
            {"VMK", "VERB"},
            {"NN", "NOUN"},
            {"NP", "NOUN"},
            {"NNO", "NOUN"},
            {"NNU", "NOUN"},
            {"NNA", "NOUN"},
            {"NNB", "NOUN"},
            {"NN1", "NOUN"},
            {"ND1", "NOUN"},
            {"NNL1", "NOUN"},
            {"NNT1", "NOUN"},
            {"NP1", "NOUN"},
            {"NNU1", "NOUN"},
            {"NPD1", "NOUN"},
            {"NPM1", "NOUN"},
            {"NN2", "NOUN"},
            {"NNL2", "NOUN"},
            {"NNO2", "NOUN"},
            {"NNT2", "NOUN"},
            {"NP2", "NOUN"},
            {"NNU2", "NOUN"},
            {"NPD2", "NOUN"},
            {"NPM2", "NOUN"},
            {"JJ", "ADJECTIVE"},
            {"JK", "ADJECTIVE"},
            {"JJR", "ADJECTIVE"},
            {"JJT", "ADJECTIVE"},
            {"RR", "ADVERB"},
            {"RA", "ADVERB"},
            {"REX", "ADVERB"},
            {"RG", "ADVERB"},
            {"RGQ", "ADVERB"},
            {"RGQV", "ADVERB"},
            {"RGR", "ADVERB"},
            {"RGT", "ADVERB"},
            {"RL", "ADVERB"},
            {"RP", "ADVERB"},
            {"RPK", "ADVERB"},
            {"RRQ", "ADVERB"},
            {"RRQV", "ADVERB"},
            {"RT", "ADVERB"},
            {"RRR", "ADVERB"},
            {"RRT", "ADVERB"},
            {"IF", "PREPOSITION"},
            {"II", "PREPOSITION"},
            {"IO", "PREPOSITION"},
            {"IW", "PREPOSITION"}
        };

        /// <summary>
        /// Yields the base processors first, so the "a"/"an" check comes last in the enumeration.
        /// </summary>
        protected override IEnumerable<GrammarProcessor> GetGrammarProcessors()
        {
            foreach (var grammarProcessor in base.GetGrammarProcessors())
            {
                yield return grammarProcessor;
            }
            yield return AnGrammarProcessor;
        }
    }
}
