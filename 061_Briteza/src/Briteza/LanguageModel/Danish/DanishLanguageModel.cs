/*
 * Builds the Danish language model: it sets up the tag tables, then loads a lexicon, a POS tagger
 * and inflector strings from files under rootPath, and passes them with a tokenizer and a key
 * modifier to the inherited Init. If a deep-inflection model factory is given and yields a model,
 * predictive inflection goes through that predictor. The predictor gets a lemmatizer built from
 * the lexicon's LemmaMap and context-driven override rules for numbers, "har"/"have" and "i går".
 * Otherwise it falls back to the base behaviour. The model also supplies one "SPECIAL" group of
 * extra inflectors: a genitive suffixer and three table-driven tag swaps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SQLite.Net.Interop;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.Danish
{
    public class DanishLanguageModel : Core.Impl.LanguageModel
    {
        /// <summary>
        /// Maps Universal Dependencies style tags onto five classes, VERB, NOUN, ADJ, PRONOUN and
        /// OTHER. AUX joins VERB, PROPN joins NOUN, and every other listed tag becomes OTHER.
        /// </summary>
        protected override IReadOnlyDictionary<string, string> TagMap { get; } = new Dictionary<string, string>
        {
            {
                "AUX",
                "VERB"
            },
            {
                "VERB",
                "VERB"
            },
            {
                "NOUN",
                "NOUN"
            },
            {
                "ADJ",
                "ADJ"
            },
            {
                "PROPN",
                "NOUN"
            },
            {
                "PRON",
                "PRONOUN"
            },
            {
                "ADP",
                "OTHER"
            },
            {
                "ADV",
                "OTHER"
            },
            {
                "CCONJ",
                "OTHER"
            },
            {
                "DET",
                "OTHER"
            },
            {
                "INTJ",
                "OTHER"
            },
            {
                "NUM",
                "OTHER"
            },
            {
                "PUNCT",
                "OTHER"
            },
            {
                "SCONJ",
                "OTHER"
            },
            {
                "SYM",
                "OTHER"
            },
            {
                "X",
                "OTHER"
            }
        };

        /// <summary>
        /// Only these three categories are listed for symbol search, so pronouns and OTHER-class
        /// words are not among them.
        /// </summary>
        protected override IReadOnlyList<string> SymbolSearchPosCategoryNames { get; } = new List<string>
        {
            "ADJ",
            "NOUN",
            "VERB"
        };

        /// <summary>
        /// Holds exactly the same pairs as TagMap but is a separate dictionary, so an edit to one
        /// is not carried to the other.
        /// </summary>
        protected override IReadOnlyDictionary<string, string> PosTaggerPosClassNameMap { get; } = new Dictionary<string, string>
        {
            {
                "AUX",
                "VERB"
            },
            {
                "VERB",
                "VERB"
            },
            {
                "NOUN",
                "NOUN"
            },
            {
                "ADJ",
                "ADJ"
            },
            {
                "PROPN",
                "NOUN"
            },
            {
                "PRON",
                "PRONOUN"
            },
            {
                "ADP",
                "OTHER"
            },
            {
                "ADV",
                "OTHER"
            },
            {
                "CCONJ",
                "OTHER"
            },
            {
                "DET",
                "OTHER"
            },
            {
                "INTJ",
                "OTHER"
            },
            {
                "NUM",
                "OTHER"
            },
            {
                "PUNCT",
                "OTHER"
            },
            {
                "SCONJ",
                "OTHER"
            },
            {
                "SYM",
                "OTHER"
            },
            {
                "X",
                "OTHER"
            }
        };
        /// <summary>
        /// Stays null unless the constructor got a factory that returned a model;
        /// FactoryPredictiveInflector tests it to pick the deep or the base path.
        /// </summary>
        private DeepInflectionPredictor _deepInflectionPredictor;
        /// <summary>
        /// TryFactoryOverrideInflector checks the last context token against these words when it
        /// does not parse as a number. Both "en" and "et" are listed, and "et" gets its own extra
        /// rule.
        /// </summary>
        private static readonly IWordSet DanishNumbers = new WordSet(new[]
        {
            "nul",
            "en",
            "et",
            "to",
            "tre",
            "fire",
            "fem",
            "seks",
            "syv",
            "otte",
            "ni",
            "ti"
        });

        public DanishLanguageModel(string rootPath, IWordPredictor wordPredictor, ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode, DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name = "da")
        {
            // Resource paths use these fixed codes whatever name is passed, so a different name
            // changes only the culture, not which files are loaded.
            var languageCode = "da";
            var posTaggerLanguageCode = "da";
            var deepInflectionPredictorLanguageCode = "da";
            var inflectorLanguageCode = "da";
            var cultureInfo = new CultureInfo(LanguageUtilities.ConformToDotNet(name));
            // The first delegate lowercases with the local culture's text rules; the second
            // reports whether a word already equals its lowercase form.
            var tokenNormalizer = new ConcreteTokenNormalizer(word => cultureInfo.TextInfo.ToLower(word), word => word.Equals(CultureInfo.TextInfo.ToLower(word)));
            var lexiconDataPath = LanguageUtilities.GetStaticLanguageResourcePath(rootPath, languageCode, "Lexicon.db3");
            // The callback enables a case-insensitive Unicode collation named after the culture on
            // the lexicon's database.
            var lexicon = new Lexicon(sqlitePlatform, lexiconDataPath, db => sqliteUnicode.EnableUnicodeNoCaseCollation(db, cultureInfo.Name));
            //Gathers all InflectorStrings, their meanings and the inflection names (and descriptions) they support, filtered by language                        
            _inflectorStrings[name] = LoadInflectorStrings(LanguageUtilities.GetStaticLanguageResourcePath(rootPath, inflectorLanguageCode, $"InflectorStrings-{inflectorLanguageCode}.json"));
            // The lexicon is the only contraction model in the collection.
            var contractionModelCollection = new ContractionModelCollection(new IContractionModel[] { lexicon });
            var tokenizer = new DanishTokenizer(cultureInfo);
            var posTaggerModel = new PosTagger(LanguageUtilities.GetStaticLanguageResourcePath(rootPath, posTaggerLanguageCode, "PosTagger.db3"), sqlitePlatform);
            var keyboardKeyModifier = new KeyboardKeyModifier(cultureInfo);
            // The deep predictor is built only after Init, and its lemmatizer and IsAdjective read
            // the inherited Lexicon property, not the local lexicon variable.
            Init(name, cultureInfo, keyboardKeyModifier, tokenNormalizer, lexicon, contractionModelCollection, tokenizer, posTaggerModel, wordPredictor, deepInflectionPredictorModelFactory);

            // With no factory, or a factory that returns null, _deepInflectionPredictor stays null
            // and FactoryPredictiveInflector uses the base implementation.
            if (deepInflectionPredictorModelFactory != null)
            {
                var deepInflectionPredictorModel = deepInflectionPredictorModelFactory(LanguageUtilities.GetStaticLanguageResourcePath(rootPath, deepInflectionPredictorLanguageCode, "DeepInflection"));
                if (deepInflectionPredictorModel != null) InitInflectionPredictor(deepInflectionPredictorModel);
            }
        }

        protected override string LanguageTagName => "Danish";

        /// <summary>
        /// Wires the model, this language model and the lexicon-based lemmatizer into one
        /// predictor; null is passed for the third constructor argument.
        /// </summary>
        private void InitInflectionPredictor(IDeepInflectionPredictorModel deepInflectionPredictorModel)
        {
            var lemmatizer = BuildLemmatizer();
            _deepInflectionPredictor = new DeepInflectionPredictor(this, deepInflectionPredictorModel, null, lemmatizer)
            {
                ConfidenceThreshold = 1.2f
            };
        }

        /// <summary>
        /// The LemmaMap is fetched once, and the returned closure reuses it for every token. For
        /// example, a token whose normalized key text has a map entry returns that lemma; a key
        /// with no entry (null) returns the key text unchanged.
        /// </summary>
        private Func<WordToken, string> BuildLemmatizer()
        {
            var lemmaMap = Lexicon.GetWordMap("LemmaMap");
            string Lemmatizer(WordToken wordToken)
            {
                var normkeytext = wordToken.NormalizedKeyText;
                return lemmaMap[normkeytext] ?? normkeytext;
            }
            return Lemmatizer;
        }

        protected override IInflector FactoryPredictiveInflector(IReadOnlyList<WordToken> precedingContextWordTokens, int modelKey)
        {
            if (_deepInflectionPredictor != null)
            {
                // The predictor gets the morphemes of the context, but the override rules are
                // computed from the original word tokens.
                var tokens = GetMorphemes(precedingContextWordTokens);
                return _deepInflectionPredictor.FactoryPredictiveInflector(tokens, TryFactoryOverrideInflector(precedingContextWordTokens));
            }
            return base.FactoryPredictiveInflector(precedingContextWordTokens, modelKey);
        }

        /// <summary>
        /// If the last normalized (lowercase) token in flatContext is a number, return an inflector to use instead of the underlying ml model
        /// </summary>
        /// <param name="flatContext"></param>
        /// <returns></returns>
        private Func<string, string> TryFactoryOverrideInflector(IReadOnlyList<WordToken> flatContext)
        {
            // The rules are tried in a fixed order: number, then "har"/"have", then "i går". The
            // first that matches returns, so a last token that is a number never reaches the later
            // checks.
            if (flatContext.Count > 0)
            {
                var norm = flatContext.Last().NormalizedText;
                // A token counts as a number if it parses as a double under the current culture
                // (for example "3") or is one of the listed number words.
                if (double.TryParse(norm, out _) || DanishNumbers.Contains(norm))
                {
                    // After "et", an adjective lemma maps to "JJN" and "få" to "VVP". After any
                    // other number only the "få" rule applies, and every other lemma gets null.
                    if (norm == "et")
                    {
                        return lemma =>
                        {
                            if (IsAdjective(lemma))
                            {
                                return "JJN";
                            }
                            if (lemma == "få")
                            {
                                return "VVP";
                            }
                            return null;
                        };
                    }
                    return lemma =>
                    {
                        if (lemma == "få")
                        {
                            return "VVP";
                        }
                        return null;
                    };
                }

                // Reached only when the last token is not a number. After "har" or "have", the
                // lemmas "hav" and "lade" both map to "VPP".
                if (norm == "har" || norm == "have")
                {
                    return lemma =>
                    {
                        if (lemma == "hav")
                        {
                            return "VPP";
                        }
                        if (lemma == "lade")
                        {
                            return "VPP";
                        }
                        return null;
                    };
                }
            }

            if (flatContext.Count > 1)
            {
                var tokenCount = flatContext.Count;
                // Where keeps list order, so lastTwo[0] is the next-to-last token. For context
                // "jeg så i går", lastTwo is ["i", "går"], and then the lemma "se" maps to "VVS".
                var lastTwo = flatContext.Where((x, index) => index == tokenCount - 1 || index == tokenCount - 2).ToList();
                if (lastTwo[0].NormalizedText == "i" && lastTwo[1].NormalizedText == "går")
                {
                    return lemma =>
                    {
                        if (lemma == "se")
                        {
                            return "VVS";
                        }
                        return null;
                    };
                }
            }

            // Null is handed to the predictor as the override when no rule matched.
            return null;
        }

        /// <summary>
        /// Only the first lemmatization result counts; an empty result gives null from
        /// FirstOrDefault and so false.
        /// </summary>
        bool IsAdjective(string word)
        {
            return "ADJ".Equals(Lexicon.Lemmatize(word).FirstOrDefault()?.Item2);
        }

        /// <summary>
        /// Returns a single group keyed "SPECIAL" holding the genitive inflector followed by the
        /// quantity, definiteness and gender swaps.
        /// </summary>
        protected override IEnumerable<KeyValuePair<string, IEnumerable<IInflector>>> LoadSpecialInflectorGroups()
        {
            var list = new List<IInflector>
            {
                new GenitiveInflector(this)
            };
            // Each tag maps to a partner, and most pairs run both ways, so applying it twice
            // returns the tag. For example, NNIS goes to NNIP and back to NNIS. JJN goes to JJP,
            // but JJP goes back to JJU, not JJN.
            var quantityInflector = new MappedInflector(this, "SPECIAL:QTY", "SPECIAL:QTY:INFLECTOR_DESCRIPTION", //if the user adds a quantity, make it plural
                new[]
                {
                    new KeyValuePair<string, string>("NNIS", "NNIP"),
                    new KeyValuePair<string, string>("NNDS", "NNDP"),
                    new KeyValuePair<string, string>("JJU", "JJP"),
                    new KeyValuePair<string, string>("JJN", "JJP"),
                    new KeyValuePair<string, string>("NNIP", "NNIS"),
                    new KeyValuePair<string, string>("NNDP", "NNDS"),
                    new KeyValuePair<string, string>("JJP", "JJU")
                });
            list.Add(quantityInflector);

            // Pairs are listed in both directions, as in the quantity table: NNIS goes to NNDS and
            // NNDS back to NNIS. JJS and JJSD swap with each other, and JJN again ends at JJU
            // after two steps.
            var definiteInflector = new MappedInflector(this, "SPECIAL:DEFIND", "SPECIAL:DEFIND:INFLECTOR_DESCRIPTION", //if the user adds a definite article, make it definite
                new[]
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
            list.Add(definiteInflector);

            // A pure two-way swap between JJU and JJN; other tags are not in the table.
            var genderInflector = new MappedInflector(this, "SPECIAL:GEND", "SPECIAL:GEND:INFLECTOR_DESCRIPTION", //if the user changes the gender of an antecedent (that has no gendered form), may want to restructure the sentence, eg "The girl who met the Dr..."
                new[]
                {
                    new KeyValuePair<string, string>("JJU", "JJN"),
                    new KeyValuePair<string, string>("JJN", "JJU")
                });
            list.Add(genderInflector);

            if (list.Count > 0) yield return new KeyValuePair<string, IEnumerable<IInflector>>("SPECIAL", list);
        }

        /// <summary>
        /// Appends a genitive ending to the token text without consulting the lexicon: "s"
        /// normally, or "'" when the text already ends in s or S.
        /// </summary>
        private class GenitiveInflector : IInflector
        {
            private readonly DanishLanguageModel _languageModel;
            /// <summary>
            /// Left empty; nothing in this class adds to it.
            /// </summary>
            public HashSet<string> PosClassNames { get; } = new HashSet<string>();

            public GenitiveInflector(DanishLanguageModel danishLanguageModel)
            {
                _languageModel = danishLanguageModel;
            }
            public ILanguageModel LanguageModel => _languageModel;
            public string Name => "SPECIAL:GENITIVE";
            public string Description => "SPECIAL:GENITIVE:INFLECTOR_DESCRIPTION";
            public IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
            {
                // The text is split into string elements so the last one can be tested and the
                // suffix appended as a unit; empty text gives null.
                var charList = wordToken.Text.GetUnicodeChars().ToList();
                if (charList.Count == 0)
                {
                    return null;
                }
                var genitiveChar = "s";
                var lastChar = charList[charList.Count - 1];
                // For example, "bil" becomes "bils" and "hus" becomes "hus'".
                if (lastChar == "s" || lastChar == "S")
                {
                    //If singular is already spelled with an 's', add '
                    genitiveChar = "'";
                }
                // Tested after the suffix is chosen; text ending in a digit or punctuation, such
                // as "2020" or "bil.", gets null and no genitive.
                if (!char.IsLetter(lastChar, 0))
                {
                    return null;
                }

                charList.Add(genitiveChar);
                // The token returned by GetWordToken has its Text replaced with the suffixed
                // string; noInPlace is forwarded unchanged.
                var newIw = _languageModel.GetWordToken(wordToken, noInPlace);
                newIw.Text = string.Concat(charList);
                return newIw;
            }
        }
    }
}
