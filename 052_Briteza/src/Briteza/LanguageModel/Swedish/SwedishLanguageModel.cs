/*
 * Builds a Swedish language model by creating a lexicon, tokenizer, part-of-speech tagger and
 * contraction models and passing them to the base LanguageModel through Init. It then adds Swedish
 * inflectors on top. The constructor must build the lexicon and tokenizer before the compound noun
 * contraction model that uses them, and InitInflectionPredictor runs after Init to create the
 * predictor and the pronoun and noun inflectors that GetInflectorForClass returns. At inflection
 * time, GetPredictedInflectors asks the predictor for likely subclasses from the preceding context
 * and wraps them in a PredictiveInflector. That inflector lemmatizes the word, matches its classes
 * to the predictions and delegates to the matching concrete inflector. Genitive, quantity,
 * definiteness and gender inflectors are offered together as one group named "SPECIAL".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Extensions;
using Briteza.LanguageModel.Core.Impl;

using SQLite.Net.Interop;

namespace Briteza.LanguageModel.Swedish
{
    public class SwedishLanguageModel : Core.Impl.LanguageModel
    {
        /// <summary>
        /// Used by _objectPronounInflector to turn a pronoun into its object form: each subject key
        /// maps to its object form, for example "vi" to "oss". Object forms map to themselves, so a
        /// pronoun that is already an object comes back unchanged. "den", "det" and "hen" map to
        /// themselves.
        /// </summary>
        private static readonly IWordMap SubObj = new WordMap
                                                      {
                                                          {"jag", "mig"},
                                                          {"du", "dig"},
                                                          {"han", "honom"},
                                                          {"hon", "henne"},
                                                          {"den", "den"},
                                                          {"det", "det"},
                                                          {"man", "en"},
                                                          {"vi", "oss"},
                                                          {"ni", "er"},
                                                          {"de", "dem"},
                                                          {"hen", "hen"},
                                                          {"mig", "mig"},
                                                          {"dig", "dig"},
                                                          {"honom", "honom"},
                                                          {"henne", "henne"},
                                                          {"en", "en"},
                                                          {"oss", "oss"},
                                                          {"er", "er"},
                                                          {"dem", "dem"}
                                                      };
        /// <summary>
        /// The inverse of SubObj, used by _subjectPronounInflector: object forms map to subject
        /// forms, for example "honom" to "han" and "en" to "man", and subject forms map to
        /// themselves.
        /// </summary>
        private static readonly IWordMap ObjSub = new WordMap
                                                      {
                                                          {"mig", "jag"},
                                                          {"dig", "du"},
                                                          {"honom", "han"},
                                                          {"henne", "hon"},
                                                          {"den", "den"},
                                                          {"det", "det"},
                                                          {"en", "man"},
                                                          {"oss", "vi"},
                                                          {"er", "ni"},
                                                          {"dem", "de"},
                                                          {"hen", "hen"},
                                                          {"jag", "jag"},
                                                          {"du", "du"},
                                                          {"han", "han"},
                                                          {"hon", "hon"},
                                                          {"man", "man"},
                                                          {"vi", "vi"},
                                                          {"ni", "ni"},
                                                          {"de", "de"}
                                                      };

        /// <summary>
        /// Turns a predicted VERB subclass label into the key GetInflectorForClass looks up in
        /// _dictionaryInflectorCollection, for example "PRT" to "VVT". A VERB label outside these
        /// four keys makes the indexer throw KeyNotFoundException.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> VerbInflectionMap =
                new Dictionary<string, string>
                    {
                        {"INF", "VVI"},
                        {"PRS", "VVP"},
                        {"PRT", "VVT"},
                        {"SUP", "VVS"}
                    };

        /// <summary>
        /// Keyed by lemma, not by surface form. PredictiveInflector yields these classes before any
        /// frequency-scored ones, so a word that lemmatizes to "hjälpa" is tried as VERB first.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> LikelyPosOverrideMap =
                new Dictionary<string, string>
                    {
                        {"hjälpa", "VERB"}
                    };

        /// <summary>
        /// These five fields stay null until InitInflectionPredictor runs at the end of the
        /// constructor. GetInflectorForClass and GetPredictedInflectors read them afterwards.
        /// </summary>
        private IInflector _defNounInflector;
        private IInflector _indNounInflector;
        private InflectionPredictor _inflectionPredictor;
        private IInflector _objectPronounInflector;
        private IInflector _subjectPronounInflector;

        /// <summary>
        /// Of the 26 tagger tags listed, JJ maps to ADJ, NN and PM map to NOUN, VB maps to VERB,
        /// and every other tag maps to OTHER.
        /// </summary>
        protected override IReadOnlyDictionary<string, string> TagMap { get; } = new Dictionary<string, string>
        {
            { "AB", "OTHER" },
            { "DT", "OTHER" },
            { "HA", "OTHER" },
            { "HD", "OTHER" },
            { "HP", "OTHER" },
            { "HS", "OTHER" },
            { "IE", "OTHER" },
            { "IN", "OTHER" },
            { "JJ", "ADJ" },
            { "KN", "OTHER" },
            { "MAD", "OTHER" },
            { "MID", "OTHER" },
            { "NL", "OTHER" },
            { "NN", "NOUN" },
            { "PAD", "OTHER" },
            { "PC", "OTHER" },
            { "PL", "OTHER" },
            { "PM", "NOUN" },
            { "PN", "OTHER" },
            { "PP", "OTHER" },
            { "PS", "OTHER" },
            { "RG", "OTHER" },
            { "RO", "OTHER" },
            { "SN", "OTHER" },
            { "UO", "OTHER" },
            { "VB", "VERB" }
        };

        /// <summary>
        /// These are the three classes that TagMap produces besides OTHER.
        /// </summary>
        protected override IReadOnlyList<string> SymbolSearchPosCategoryNames { get; } = new List<string>
        {
            "ADJ",
            "NOUN",
            "VERB"
        };

        protected override IReadOnlyDictionary<string, string> PosTaggerPosClassNameMap { get; } = new Dictionary<string, string>();

        /// <param name="rootPath">Full path to the directory contains files that are easier bundled outside of the assembly and determined at runtim.</param>
        public SwedishLanguageModel(string rootPath, IWordPredictor wordPredictor,
                                    ISQLitePlatform sqlitePlatform,
                                    ISqliteUnicode sqliteUnicode,
                                    DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory,
                                    string name = "sv")
        {
            // Both constants hold "sv" but serve different lookups. The lexicon and tagger
            // databases are resolved under dataFolderName, while the inflector strings and the
            // inflection prediction database are resolved under languageTagName.
            const string dataFolderName = "sv";
            const string inflectionPredictionDbName = "InflectionPrediction.db3";
            const string languageTagName = "sv";

            // The name parameter defaults to "sv". It is passed through ConformToDotNet before it
            // reaches CultureInfo, so the culture is built from the conformed name.
            var cultureInfo = new CultureInfo(LanguageUtilities.ConformToDotNet(name));
            // The first delegate lowercases words with this culture's TextInfo, so casing rules
            // follow the Swedish culture rather than the invariant one.
            var tokenNormalizer = new ConcreteTokenNormalizer(word => cultureInfo.TextInfo.ToLower(word), word => word.Equals(CultureInfo.TextInfo.ToLower(word)));
            string lexiconPath = LanguageUtilities.GetStaticLanguageResourcePath(rootPath, dataFolderName, "Lexicon.db3");
            // The callback receives the lexicon's database connection and registers a Unicode
            // no-case collation under the culture's name on it.
            var lexicon = new Lexicon(sqlitePlatform, lexiconPath,
                    db => sqliteUnicode.EnableUnicodeNoCaseCollation(db, cultureInfo.Name));
            // Stores the loaded strings under the model name, replacing any entry already held for
            // that name. This happens before Init is called.
            _inflectorStrings[name] = LoadInflectorStrings(LanguageUtilities.GetStaticLanguageResourcePath(rootPath, languageTagName, "InflectorStrings-" + languageTagName + ".json"));
            var tokenizer = new SwedishTokenizer(cultureInfo);
            // The lexicon is listed first and the compound noun model second. The compound noun
            // model needs both the lexicon and the tokenizer created above.
            var contractionModel = new ContractionModelCollection(new IContractionModel[]
            {
                lexicon,
                new SwedishCompoundNounContractionModel(lexicon, tokenizer)
            });
            var posTagger = new PosTagger(LanguageUtilities.GetStaticLanguageResourcePath(rootPath, dataFolderName, "PosTagger.db3"), sqlitePlatform);
            var keyboardKeyModifier = new KeyboardKeyModifier(cultureInfo);
            // Hands all the components built above to the base class. Everything after this call
            // can rely on the base being initialized.
            Init(name, cultureInfo, keyboardKeyModifier, tokenNormalizer, lexicon,
                contractionModel, tokenizer, posTagger, wordPredictor, deepInflectionPredictorModelFactory);

            // The inflection predictor and its helper inflectors are set up after Init, and each
            // of those inflectors receives this fully initialized model.
            string inflectionPredictorModelDbPath = LanguageUtilities.GetStaticLanguageResourcePath(rootPath, languageTagName, inflectionPredictionDbName);
            InitInflectionPredictor(inflectionPredictorModelDbPath, sqlitePlatform);
        }

        protected override string LanguageTagName => "Swedish";

        /// <summary>
        /// Yields a single group named "SPECIAL" holding four inflectors: genitive, quantity,
        /// definiteness and gender. Each MappedInflector is given pairs that map a source tag to a
        /// target tag.
        /// </summary>
        protected override IEnumerable<KeyValuePair<string, IEnumerable<IInflector>>> LoadSpecialInflectorGroups()
        {
            var inflectors = new List<IInflector>
                                            {
                                                new GenitiveInflector(this)
                                            };
            // Noun pairs run both ways, NNIS with NNIP and NNDS with NNDP. For adjectives, both
            // JJU and JJN map to JJP, but JJP maps back only to JJU. So a JJN word inflected twice
            // goes JJN to JJP to JJU and does not return to JJN.
            var qty = new MappedInflector(this, "SPECIAL:QTY", "SPECIAL:QTY:INFLECTOR_DESCRIPTION",
                new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("NNIS", "NNIP"),
                        new KeyValuePair<string, string>("NNDS", "NNDP"),
                        new KeyValuePair<string, string>("JJU", "JJP"),
                        new KeyValuePair<string, string>("JJN", "JJP"),
                        new KeyValuePair<string, string>("NNIP", "NNIS"),
                        new KeyValuePair<string, string>("NNDP", "NNDS"),
                        new KeyValuePair<string, string>("JJP", "JJU")
                    });
            inflectors.Add(qty);
            // Noun tags toggle both ways, and JJS toggles with JJSD. The adjectives show the same
            // asymmetry as the quantity map: JJN goes to JJP, and JJP goes back to JJU.
            var def = new MappedInflector(this, "SPECIAL:DEFIND", "SPECIAL:DEFIND:INFLECTOR_DESCRIPTION",
                new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("NNIS", "NNDS"),
                        new KeyValuePair<string, string>("NNIP", "NNDP"),
                        new KeyValuePair<string, string>("JJU", "JJP"),
                        new KeyValuePair<string, string>("JJN", "JJP"),
                        new KeyValuePair<string, string>("JJS", "JJSD"),
                        new KeyValuePair<string, string>("NNDS", "NNIS"),
                        new KeyValuePair<string, string>("NNDP", "NNIP"),
                        new KeyValuePair<string, string>("JJSD", "JJS"),
                        new KeyValuePair<string, string>("JJP", "JJU")
                    });
            inflectors.Add(def);
            // Only swaps the two adjective tags JJU and JJN. It has no noun entries.
            var gend = new MappedInflector(this, "SPECIAL:GEND", "SPECIAL:GEND:INFLECTOR_DESCRIPTION",
                new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("JJU", "JJN"),
                        new KeyValuePair<string, string>("JJN", "JJU")
                    });
            inflectors.Add(gend);
            // Four inflectors are added above, so this check passes and the group is yielded. The
            // check only keeps an empty group from being produced.
            if (inflectors.Any())
            {
                yield return new KeyValuePair<string, IEnumerable<IInflector>>("SPECIAL", inflectors);
            }
        }

        /// <summary>
        /// Runs the predictor once on the preceding context and yields exactly one inflector, which
        /// carries the whole ranked prediction list.
        /// </summary>
        protected override IEnumerable<IInflector> GetPredictedInflectors(IReadOnlyList<ITaggedToken> precedingContextMorphemes, int modelKey = 0)
        {
            string predictionInfo = null;
            IReadOnlyList<IPosSubclass> preds = _inflectionPredictor.PredictInflection(precedingContextMorphemes, out predictionInfo);
            yield return new PredictiveInflector(this, preds);
        }

        /// <summary>
        /// Picks a concrete inflector from a predicted class and label. PRONOUN with SUB or OBJ
        /// selects a pronoun inflector, NOUN with DEF or IND selects a noun inflector, and VERB
        /// looks up a dictionary inflector through VerbInflectionMap, for example ("VERB", "SUP")
        /// becomes the key "VVS". Any other combination returns null, and PredictiveInflector then
        /// moves on to the next prediction.
        /// </summary>
        private IInflector GetInflectorForClass(string className, string label)
        {
            if (className == "PRONOUN")
            {
                if (label == "SUB")
                {
                    return this._subjectPronounInflector;
                }

                if (label == "OBJ")
                {
                    return this._objectPronounInflector;
                }
            }
            else if (className == "NOUN")
            {
                if (label == "DEF")
                {
                    return _defNounInflector;
                }

                if (label == "IND")
                {
                    return _indNounInflector;
                }
            }
            else if (className == "VERB")
            {
                // If TryGet finds no dictionary inflector for the key, control falls through to
                // the final return null.
                if (_dictionaryInflectorCollection.TryGet(className, VerbInflectionMap[label], out DictionaryInflector inflector))
                {
                    return inflector;
                }
            }
            return null;
        }

        /// <summary>
        /// Must run after Init. It opens the prediction model from its database and then builds the
        /// pronoun and noun inflectors that GetInflectorForClass returns.
        /// </summary>
        private void InitInflectionPredictor(string inflectionPredictorModelDbPath, ISQLitePlatform sqlitePlatform)
        {
            _inflectionPredictor = new InflectionPredictor(inflectionPredictorModelDbPath, sqlitePlatform);

            // The names are crossed on purpose. The subject inflector uses ObjSub because it turns
            // any pronoun into subject form, and the object inflector uses SubObj for the reverse.
            _subjectPronounInflector = new WordMapInflector(this, ObjSub, string.Empty, string.Empty, Enumerable.Empty<string>(), true, false);
            _objectPronounInflector = new WordMapInflector(this, SubObj, string.Empty, string.Empty, Enumerable.Empty<string>(), true, false);
            // Unlike the SPECIAL definiteness inflector, both noun inflectors map one way only.
            // _defNounInflector has entries only for NNIS and NNIP, and _indNounInflector has
            // entries only for NNDS and NNDP.
            _defNounInflector = new MappedInflector(this, "ANONYMOUS", "ANONYMOUS",
                new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("NNIS", "NNDS"),
                        new KeyValuePair<string, string>("NNIP", "NNDP")
                    });
            _indNounInflector = new MappedInflector(this, "ANONYMOUS", "ANONYMOUS",
                new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("NNDS", "NNIS"),
                        new KeyValuePair<string, string>("NNDP", "NNIP")
                    });
        }

        /// <summary>
        /// Forms a genitive by appending "s" to the word's text. For example, "bil" becomes "bils".
        /// A word already ending in "s" or "S", such as "hus", returns null, and so does a word
        /// whose last unit does not start with a letter, such as "A4".
        /// </summary>
        private class GenitiveInflector : IInflector
        {
            private readonly SwedishLanguageModel _languageModel;

            public GenitiveInflector(SwedishLanguageModel swedishLanguageModel)
            {
                _languageModel = swedishLanguageModel;
            }

            /// <summary>
            /// The set of class names is empty.
            /// </summary>
            public HashSet<string> PosClassNames { get; } = new HashSet<string>();
            public ILanguageModel LanguageModel => _languageModel;
            public string Name => "SPECIAL:GENITIVE";
            public string Description => "SPECIAL:GENITIVE:INFLECTOR_DESCRIPTION";

            public IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
            {
                // The text is split into the units returned by GetUnicodeChars, so the last-letter
                // test and the append work on these units rather than on raw chars.
                var chars = wordToken.Text.GetUnicodeChars().ToList();
                if (chars.Count == 0)
                {
                    return null;
                }

                string lastLetter = chars[chars.Count - 1];
                // char.IsLetter(lastLetter, 0) tests only the first char of the final unit.
                if (lastLetter == "s" || lastLetter == "S" || !char.IsLetter(lastLetter, 0))
                {
                    return null;
                }

                chars.Add("s");
                // Gets the token to change from the model's GetWordToken, passing the caller's
                // noInPlace flag. Only its Text is then replaced.
                WordToken genWord = _languageModel.GetWordToken(wordToken, noInPlace);
                genWord.Text = string.Concat(chars);
                return genWord;
            }
        }

        /// <summary>
        /// Holds the predictions made for one context. TryInflect tries candidate classes in
        /// lemmatization order in the outer loop and predictions in predictor order in the inner
        /// loop. The word's class order therefore outranks the prediction ranking, and the first
        /// inflector that succeeds wins.
        /// </summary>
        private class PredictiveInflector : IInflector
        {
            private static readonly HashSet<string> EmptyHashSet = new HashSet<string>();
            private readonly IReadOnlyList<IPosSubclass> _predictedInflections;
            private readonly SwedishLanguageModel _swedishLanguageModel;

            public PredictiveInflector(SwedishLanguageModel swedishLanguageModel, IReadOnlyList<IPosSubclass> predictedInflections)
            {
                _swedishLanguageModel = swedishLanguageModel;
                _predictedInflections = predictedInflections;
            }

            public ILanguageModel LanguageModel => _swedishLanguageModel;
            public string Name => "ANONYMOUS";
            public string Description => "ANONYMOUS";
            public HashSet<string> PosClassNames => EmptyHashSet;

            public IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
            {
                // Yields candidate classes for the word. Classes from LikelyPosOverrideMap come
                // first, then class names from ScoredLemmatize in the lexicon's order, until the
                // frequency falls below half of the previously yielded one. previousFreq starts at
                // 0, so the first scored entry is yielded unless its frequency is negative.
                IEnumerable<string> Lemmatize(string word)
                {
                    IEnumerable<Tuple<string, string, string>> lemmatizedTuples = _swedishLanguageModel.Lexicon.Lemmatize(word);
                    
                    foreach (Tuple<string, string, string> tuple in lemmatizedTuples)
                    {
                        if (LikelyPosOverrideMap.TryGetValue(tuple.Item1, out string pos))
                        {
                            yield return pos;
                        }
                    }

                    float previousFreq = 0;
                    foreach (Tuple<string, string, string, int, int> scoredLemmatizedTuple in _swedishLanguageModel.Lexicon.ScoredLemmatize(wordToken.Text))
                    {
                        int freq = scoredLemmatizedTuple.Item4;
                        // Each frequency is compared with the one just before it, not with the top
                        // one. For frequencies 100, 60, 35, 20 all four are yielded, because 60 ≥
                        // 50, 35 ≥ 30 and 20 ≥ 17.5. For 100, 60, 25 the loop stops at 25, because
                        // 25 < 30.
                        if (freq < previousFreq * 0.50)
                        {
                            break;
                        }

                        previousFreq = freq;
                        yield return scoredLemmatizedTuple.Item2;
                    }
                }

                foreach (string className in Lemmatize(wordToken.Text))
                {
                    foreach (IPosSubclass predictedInflection in _predictedInflections)
                    {
                        // string.Equals is ordinal here, so class names must match exactly,
                        // including case.
                        if (predictedInflection.ClassName.Equals(className))
                        {
                            IInflector inflector = _swedishLanguageModel.GetInflectorForClass(predictedInflection.ClassName, predictedInflection.Name);
                            if (inflector != null)
                            {
                                // A null result does not end the search. The loops go on to the
                                // next prediction and then the next class, and null is returned
                                // only when no pair succeeds.
                                IWordToken inflectedToken = inflector.TryInflect(wordToken, noInPlace);
                                if (inflectedToken != null)
                                {
                                    return inflectedToken;
                                }
                            }
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Joins two adjacent nouns into a compound. It finds a noun lemma for each word, checks
        /// whether their concatenation is in the "CompoundNouns" word set, inflects the compound
        /// into the first word's subclass and adjusts the result's first character against the
        /// first word. GetMorphemes returns null for every word.
        /// </summary>
        private class SwedishCompoundNounContractionModel : IContractionModel
        {
            /// <summary>
            /// Tried in order: direct concatenation first, then with "s" between the lemmas. For
            /// lemmas A and B, "AB" is checked before "AsB".
            /// </summary>
            private static readonly IReadOnlyList<string> Joiners = new List<string> {"", "s"};
            /// <summary>
            /// Ranks the first word's noun readings by subclass. The subclass chosen there is later
            /// used to inflect the compound.
            /// </summary>
            private static readonly IReadOnlyList<string> PreferredPosSubclassOrder =
                    new List<string> {"NNIS", "NNIP", "NNDS", "NNDP"};

            private readonly IWordSet _compoundNounLemmas;
            private readonly ILexicon _lexicon;
            private readonly ITokenizer _tokenizer;

            public SwedishCompoundNounContractionModel(ILexicon lexicon, ITokenizer tokenizer)
            {
                _lexicon = lexicon;
                _tokenizer = tokenizer;
                // Loaded once when the model is constructed, then used for every membership check.
                _compoundNounLemmas = lexicon.GetWordSet("CompoundNouns");
            }

            public string GetContraction(string firstWord, string secondWord, out ContractionUsage usage, out bool resymbolate)
            {
                // Out values must be set on every path. byte.MaxValue stands as the no-contraction
                // marker until a join succeeds, and only then are usage set to Common and
                // resymbolate to true.
                usage = (ContractionUsage) byte.MaxValue;
                resymbolate = false;
                // For the second word, the first NOUN reading in the lexicon's order is used, with
                // no subclass preference. Its lemma is Item1.
                string secondWordNounLemma = _lexicon.Lemmatize(secondWord).FirstOrDefault(t => t.Item2 == "NOUN")?.Item1;

                if (secondWordNounLemma == null)
                {
                    return null;
                }

                // For the first word, the NOUN readings are ordered by PreferredPosSubclassOrder
                // before one is taken. Its lemma (Item1) starts the compound, and its subclass
                // (Item3) sets the compound's final form.
                var firstWordNounLemmaTuple = _lexicon.Lemmatize(firstWord)
                                                      .Where(t => t.Item2 == "NOUN")
                                                      .OrderByReference(PreferredPosSubclassOrder, t => t.Item3)
                                                      .FirstOrDefault();
                
                if (firstWordNounLemmaTuple == null)
                {
                    return null;
                }

                // Yields the first candidate found in the compound word set. If neither joiner
                // produces a known compound, the result is null and there is no contraction.
                string contractedWordLemma = Joiners.Select(j => firstWordNounLemmaTuple.Item1 + j + secondWordNounLemma)
                                                    .FirstOrDefault(cpd => _compoundNounLemmas.Contains(cpd));

                if (contractedWordLemma == null)
                {
                    return null;
                }

                // The compound is inflected into the first word's subclass, not the second word's.
                // If that form is missing, the result is null and no contraction is made.
                string result = _lexicon.Inflect(contractedWordLemma, firstWordNounLemmaTuple.Item3);

                if (result == null)
                {
                    return null;
                }

                usage = ContractionUsage.Common;
                resymbolate = true;
                // Only on this path are the out values set to Common and resymbolate true. The
                // first word is passed to MatchFirstCharUpper as the reference for the result's
                // first character.
                return _tokenizer.MatchFirstCharUpper(result, firstWord);
            }

            /// <summary>
            /// Returns null for every word; this model offers no split of a word into morphemes.
            /// </summary>
            public IEnumerable<string> GetMorphemes(string word)
            {
                return null;
            }
        }
    }
}
