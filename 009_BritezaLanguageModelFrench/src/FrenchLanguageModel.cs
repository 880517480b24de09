/*
 * Builds the French language model by wiring a read-only SQLite lexicon, inflector strings, a
 * part-of-speech tagger and a French tokenizer into the base model through Init. An optional
 * neural inflection predictor is added only when its model loads. French grammar rules (elision,
 * pronoun hyphenation, the -t- link, contractions such as à + le → au, beau → bel) run as an
 * ordered chain of grammar processors, built lazily on first use and placed ahead of the base
 * processors. Special inflector groups swap the gender or number of determiners, nouns,
 * adjectives, participles and pronouns through label-rewrite tables plus pronoun word maps. The
 * nested tokenizer splits elided prefixes and hyphenated pronoun suffixes into separate tokens and
 * can glue them back together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using SQLite.Net.Interop;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Impl;
using Pair = System.Tuple<string, string, string>;
using WordMap = Briteza.LanguageModel.Core.WordMap;

namespace Briteza.LanguageModel.French
{
    /// <summary>
    /// Supplies French data and rules to the core LanguageModel; state shared across calls is the
    /// optional deep predictor and the lazily built grammar processor list.
    /// </summary>
    public class FrenchLanguageModel : Core.Impl.LanguageModel
    {
        /// <summary>
        /// Stays null unless the constructor's factory returns a model, and
        /// FactoryPredictiveInflector uses that null to fall back to the base implementation.
        /// </summary>
        private DeepInflectionPredictor _deepInflectionPredictor;

        /// <summary>
        /// An empty map handed to KeyboardKeyModifier in the constructor.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> Modifier1Map = new Dictionary<string, string>();

        /// <summary>
        /// map of Universal Dependencies POS tag to a POS used internally, similar to traditional POS
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> UdTagMap = new Dictionary<string, string>
        {
            { "ADP", "PREP" },
            { "DET", "DET" },
            { "ADV", "ADV" },
            { "SCONJ", "CONJ" },
            { "SYM", "OTHER" },
            { "NOUN", "NOUN" },
            { "PART", "OTHER" },
            { "CCONJ", "CONJ" },
            { "PRON", "PRONOUN" },
            { "NUM", "OTHER" },
            { "VERB", "VERB" },
            { "INTJ", "OTHER" },
            { "X", "OTHER" },
            { "AUX", "VERB" },
            { "PUNCT", "OTHER" },
            { "PROPN", "NOUN" }, // pas vraiment approprié cependant proper noun doit etre associe a un categorie existante dans Word Finder.
            { "ADJ", "ADJ" },
        };

        /// <summary>
        /// map of Cordial tag to a POS used internally, similar to traditional POS
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> CcTagMap = new Dictionary<string, string>
        {
            { "I", "OTHER" },
            { "ADVWH", "ADV" },
            { "NC", "NOUN" },
            { "VIMP", "VERB" },
            { "PREF", "OTHER" },
            { "U", "OTHER" },
            { "VINF", "VR" },
            { "ADJWH", "ADJ" },
            { "DET", "DET" },
            { "NPP", "OTHER" },
            { "CC", "CONJ" },
            { "ET", "OTHER" },
            { "CS", "CONJ" },
            { "CLR", "PRONOUN" },
            { "PRO", "PRONOUN" },
            { "DETWH", "DET" },
            { "VPR", "VG" },
            { "P", "PREP" },
            { "VS", "VERB" },
            { "PROREL", "PRONOUN" },
            { "VPP", "VERB" },
            { "CLS", "PRONOUN" },
            { "ADV", "ADV" },
            { "V", "VERB" },
            { "PONCT", "OTHER" },
            { "ADJ", "ADJ" },
            { "PROWH", "DET" },
            { "P+D", "OTHER" },
            { "CLO", "PRONOUN" }
        };

        /// <summary>
        /// Uses the deep predictor when one was loaded; it receives the context as flat word texts
        /// plus a rule-based override function, which may be null.
        /// </summary>
        protected override IInflector FactoryPredictiveInflector(IReadOnlyList<WordToken> precedingContextWordTokens, int modelKey)
        {
            // Expands contraction tokens into their leaf parts in reading order, so a token for
            // "du" holding ("de", "le") yields "de" then "le", and nested contractions expand the
            // same way at any depth.
            IEnumerable<WordToken> FlattenContext()
            {
                foreach (var wt in precedingContextWordTokens)
                {
                    if (wt.SubordinateContractionTokens == null)
                    {
                        yield return wt;
                    }
                    else
                    {
                        // An explicit stack walks the contraction tree depth-first without
                        // recursion inside the iterator.
                        var stack = new Stack<WordToken>();
                        stack.Push(wt);
                        while (stack.Count > 0)
                        {
                            var wti = stack.Pop();
                            if (wti.SubordinateContractionTokens == null)
                            {
                                yield return wti;
                            }
                            else
                            {
                                // Item2 is pushed before Item1 so that Item1 pops first and the
                                // left part is yielded before the right part.
                                stack.Push(wti.SubordinateContractionTokens.Item2);
                                stack.Push(wti.SubordinateContractionTokens.Item1);
                            }
                        }
                    }
                }
            }

            // Without a deep predictor the context is never flattened and the base class decides
            // alone.
            if (_deepInflectionPredictor == null) return base.FactoryPredictiveInflector(precedingContextWordTokens, modelKey);

            // The flat list is materialised once because it is used twice: for the texts and for
            // the override rules, which look at its last entry and its count.
            var flatContext = FlattenContext().ToList();

            return _deepInflectionPredictor.FactoryPredictiveInflector(
                flatContext.Select(
                    wt => wt.Text), TryFactoryOverrideInflector(flatContext));
        }

        /// <summary>
        /// Called only from the constructor, and only after Init, because the factory and
        /// lemmatizer built here read Lexicon and the dictionary inflectors, which this class never
        /// sets itself.
        /// </summary>
        private void InitInflectionPredictor(IDeepInflectionPredictorModel deepInflectionPredictorModel)
        {
            var inflectorFactory = BuildInflectorFactory(deepInflectionPredictorModel.Labels);
            var lemmatizer = BuildLemmatizer();

            _deepInflectionPredictor = new DeepInflectionPredictor(this, deepInflectionPredictorModel, inflectorFactory, lemmatizer)
            {
                ConfidenceThreshold = 1.2f
            };
        }

        /// <summary>
        /// Builds a lookup from each label the predictor model can emit to the inflector that
        /// carries it out; a label with no entry makes the returned function give null.
        /// </summary>
        private Func<string, IInflector> BuildInflectorFactory(IEnumerable<string> labels)
        {
            // Prefixes and suffixes combine into the eight label pairs made by BuildTransform
            // below.
            var prefixes = new List<string>
            {
                "N",
                "J"
            };

            var suffixes = new List<string>
            {
                "MS",
                "MP",
                "FS",
                "FP"
            };

            // For target "FP" this gives NMS→NFP, NMP→NFP, NFS→NFP, NFP→NFP, then the same four
            // for J, so any gender and number of a noun or adjective label is rewritten to the
            // target.
            IReadOnlyList<KeyValuePair<string, string>> BuildTransform(string targetSuffix)
            {
                var list = new List<KeyValuePair<string, string>>();
                foreach (var prefix in prefixes)
                {
                    foreach (var suffix in suffixes)
                    {
                        var pair = new KeyValuePair<string, string>(prefix + suffix, prefix + targetSuffix);
                        list.Add(pair);
                    }
                }

                return list;
            }

            // Filled only for labels that match one of the branches below.
            var inflectorFactoryTable = new Dictionary<string, IInflector>();

            // Subject forms map to themselves, so the SUB label only accepts these six pronouns
            // and returns them unchanged.
            WordMap subjectTable = new WordMap
            {
                { "je", "je" },
                { "tu", "tu" },
                { "il", "il" },
                { "ils", "ils" },
                { "elle", "elle" },
                { "elles", "elles" }
            };

            // Maps a subject lemma to its object form, for example "il" → "le" and both "ils" and
            // "elles" → "les".
            WordMap objectTable = new WordMap
            {
                { "je", "me" },
                { "tu", "te" },
                { "il", "le" },
                { "ils", "les" },
                { "elle", "la" },
                { "elles", "les" }
            };

            // Only third-person singular subjects have a reflexive form here; any other input
            // finds no entry.
            WordMap reflexiveTable = new WordMap
            {
                { "il", "se" },
                { "elle", "se" }
            };

            // Covers only je, tu and il, which TryFactoryOverrideInflector turns into "DIS" after
            // a preposition.
            WordMap disjunctiveTable = new WordMap
            {
                { "je", "moi" },
                { "tu", "toi" },
                { "il", "lui" },
            };

            // Indexes every POS subclass of every class by name; ToDictionary throws if two
            // subclasses share a name.
            var lookUpTable = Lexicon.PosClasses
                .SelectMany(x => x)
                .ToDictionary(posSubclass => posSubclass.Name, posSubclass => posSubclass);

            // Lexicon subclass names are checked first, so a label that is also a subclass name
            // never reaches the SUB/OBJ/REF/DIS/gender-number branches.
            foreach (var label in labels)
            {
                if (lookUpTable.TryGetValue(label, out var posSubclass))
                {
                    // A subclass name with no dictionary inflector is left out of the table rather
                    // than falling through to the special labels.
                    if (_dictionaryInflectorCollection.TryGetValue(posSubclass, out var dictionaryInflector))
                        inflectorFactoryTable[label] = dictionaryInflector;
                }
                else if (label == "SUB")
                {
                    // The empty strings and empty sequence are passed the same way for every
                    // WordMapInflector built in this file.
                    inflectorFactoryTable[label] = new WordMapInflector(this, subjectTable, string.Empty, string.Empty, Enumerable.Empty<string>());
                }
                else if (label == "OBJ")
                {
                    inflectorFactoryTable[label] = new WordMapInflector(this, objectTable, string.Empty, string.Empty, Enumerable.Empty<string>());
                }
                else if (label == "REF")
                {
                    inflectorFactoryTable[label] = new WordMapInflector(this, reflexiveTable, string.Empty, string.Empty, Enumerable.Empty<string>());
                }
                else if (label == "DIS")
                {
                    inflectorFactoryTable[label] = new WordMapInflector(this, disjunctiveTable, string.Empty, string.Empty, Enumerable.Empty<string>());
                }
                else if (label == "MS")
                {
                    // The four gender-number labels differ only in the target suffix passed to
                    // BuildTransform.
                    inflectorFactoryTable[label] = new MappedInflector(
                        this, string.Empty, string.Empty,
                        BuildTransform("MS"));
                }
                else if (label == "MP")
                {
                    inflectorFactoryTable[label] = new MappedInflector(
                        this, string.Empty, string.Empty,
                        BuildTransform("MP"));
                }
                else if (label == "FS")
                {
                    inflectorFactoryTable[label] = new MappedInflector(
                        this, string.Empty, string.Empty,
                        BuildTransform("FS"));
                }
                else if (label == "FP")
                {
                    inflectorFactoryTable[label] = new MappedInflector(
                        this, string.Empty, string.Empty,
                        BuildTransform("FP"));
                }
            }

            // The closure captures the finished table; later calls only read it.
            return labelForRes => inflectorFactoryTable.TryGetValue(labelForRes, out var factory) ? factory : null;
        }

        /// <summary>
        /// Returns a lemmatizer that reads the lexicon's "LemmaMap" once, when the predictor is
        /// built.
        /// </summary>
        private Func<WordToken, string> BuildLemmatizer()
        {
            var lemmaMap = Lexicon.GetWordMap("LemmaMap");

            string Lemmatizer(WordToken wordToken)
            {
                var normalizedKey = wordToken.NormalizedKeyText;

                // A key missing from the map gives null here, so the normalized text itself is
                // used as the lemma.
                return lemmaMap[normalizedKey] ?? normalizedKey;
            }
            return Lemmatizer;
        }

        /// <summary>
        /// Returns a function from lemma to a forced inflection label, or null when no rule fits
        /// the last context word; the returned function can also give null for a lemma it does not
        /// cover.
        /// </summary>
        private Func<string, string> TryFactoryOverrideInflector(IReadOnlyList<WordToken> flatContext)
        {
            // Each "IsProbably" helper trusts only the first lemmatization result's POS, so a word
            // whose first reading is another class is rejected even if a verb reading exists.
            bool IsProbablyVerb(string word)
            {
                var posForLemma = Lexicon.Lemmatize(word).FirstOrDefault()?.Item2;

                return "VERB".Equals(posForLemma);
            }

            bool IsProbablyPreposition(string word)
            {
                var posForLemma = Lexicon.Lemmatize(word).FirstOrDefault()?.Item2;

                return "PREP".Equals(posForLemma);
            }

            bool IsProbablyNoun(string word)
            {
                var posForLemma = Lexicon.Lemmatize(word).FirstOrDefault()?.Item2;

                return "NOUN".Equals(posForLemma);
            }

            // Checks the lexicon subclass "N" with the "P" feature; IsProbablyPluralNoun below
            // also requires the first reading to be a noun.
            bool IsPossiblyPluralNoun(string word)
            {
                return Lexicon.IsMemberOfPosSubclass(word, "N", "P");
            }

            bool IsProbablyPluralNoun(string word)
            {
                return IsProbablyNoun(word) && IsPossiblyPluralNoun(word);
            }

            // An empty context gets no override and falls through to the null at the end.
            if (flatContext.Count > 0)
            {
                // Only the last flat token matters; after a contraction such as "du" this is "le",
                // not "du".
                var precedingWord = flatContext.Last().NormalizedText;

                // "à" is tested by text as well, so it triggers even when the lexicon's first
                // reading for it is not PREP; after either, "il" is sent to the disjunctive table,
                // giving "lui".
                if (IsProbablyPreposition(precedingWord) || precedingWord == "à")
                {
                    return lemma => lemma == "il" ? "DIS" : null;
                }

                // The noun test runs before the one-word-context cases, so a noun never reaches
                // the pronoun rules below even when it is the only context word.
                if (IsProbablyNoun(precedingWord))
                {
                    // A noun that is both noun-first and in the plural subclass gets the "VIP3P"
                    // label for the two lemmas listed; any other lemma gives null.
                    if (IsProbablyPluralNoun(precedingWord))
                    {
                        // Only "boire" and "sentir" are forced; every other lemma is left to the
                        // predictor.
                        return lemma =>
                        {
                            if (lemma == "boire") // A instance of (3PP)?
                            {
                                return "VIP3P";
                            }

                            if (lemma == "sentir") // A instance of (3PP)?
                            {
                                return "VIP3P";
                            }

                            return null;
                        };
                    }

                    // Singular counterpart of the rule above: the same two lemmas get "VIP3S".
                    return lemma =>
                    {
                        if (lemma == "boire") // A instance of (3SP)? 
                        {
                            return "VIP3S";
                        }

                        if (lemma == "sentir") // A instance of (3SP)?
                        {
                            return "VIP3S";
                        }

                        return null;
                    };
                }
                else if (flatContext.Count == 1)
                {
                    // The pronoun rules below apply only when the whole context is a single word
                    // that is not a noun, such as a sentence starting with "elle".
                    if (precedingWord == "elle")
                    {
                        return lemma =>
                        {
                            if (lemma == "il")
                            {
                                return "REF";
                            }

                            if (lemma == "ouvrir")
                            {
                                return "VIP3S";
                            }

                            if (lemma == "courir")
                            {
                                return "VIP3S";
                            }

                            if (lemma == "doucher")
                            {
                                return "VIP3S";
                            }

                            return null;
                        };
                    }
                    else if (precedingWord == "comment")
                    {
                        // After "comment", only "tu" is remapped, through the SUB table, which
                        // returns it unchanged.
                        return lemma => lemma == "tu" ? "SUB" : null;
                    }
                    else if (precedingWord == "nous")
                    {
                        // After "nous", any lemma whose first reading is a verb is forced to
                        // "VIP1P", e.g. "manger" → "VIP1P"; non-verbs give null.
                        return lemma =>
                        {
                            if (IsProbablyVerb(lemma))
                            {
                                return "VIP1P";
                            }

                            return null;
                        };
                    }
                    else if (precedingWord == "tu")
                    {
                        return lemma =>
                        {
                            if (IsProbablyVerb(lemma))
                            {
                                return "VIP2S";
                            }

                            return null;
                        };
                    }
                    else if (precedingWord == "je")
                    {
                        return lemma =>
                        {
                            if (lemma == "ouvrir")
                            {
                                return "VIP1S";
                            }

                            if (lemma == "courir")
                            {
                                return "VIP1S";
                            }

                            if (lemma == "aplatir")
                            {
                                return "VIP1S";
                            }

                            return null;
                        };
                    }
                    else if (precedingWord == "il")
                    {
                        return lemma =>
                        {
                            if (lemma == "ouvrir")
                            {
                                return "VIP3S";
                            }

                            if (lemma == "courir")
                            {
                                return "VIP3S";
                            }

                            return null;
                        };
                    }
                }
            }

            // Reached for non-noun contexts longer than one word and for single words with no
            // listed rule.
            return null;
        }

        /// <summary>
        /// The name parameter selects the culture, but the resource folder and file constants below
        /// are fixed to "fr" whatever name is passed.
        /// </summary>
        public FrenchLanguageModel(string rootPath,
            IWordPredictor wordPredictor,
            ISQLitePlatform sqlitePlatform,
            ISqliteUnicode sqliteUnicode,
            DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory,
            string name = "fr")
        {
            const string LexiconFolderName = "fr";
            const string InflectorStringsFileName = "fr";
            const string PosTaggerFolderName = "fr";
            const string DeepInflectionPredictorFolderName = "fr";

            // LanguageUtilities.ConformToDotNet adapts the name before it is given to CultureInfo.
            var cultureInfo = new CultureInfo(LanguageUtilities.ConformToDotNet(name));

            // Normalization lower-cases with the French culture, and a word counts as already
            // normalized when it equals its lower-cased form.
            var tokenNormalizer = new ConcreteTokenNormalizer(word => cultureInfo.TextInfo.ToLower(word), word => word.Equals(CultureInfo.TextInfo.ToLower(word)));

            var lexiconConnectionStringPath = LanguageUtilities.GetStaticLanguageResourcePath(rootPath, LexiconFolderName, "Lexicon.db3");
            // The lexicon is opened read-only, and the callback registers a case-insensitive
            // Unicode collation for the culture on the database connection.
            var lexicon = new Lexicon(sqlitePlatform, lexiconConnectionStringPath, db => { sqliteUnicode.EnableUnicodeNoCaseCollation(db, cultureInfo.Name); }, SQLiteOpenFlags.ReadOnly);

            // Inflector strings are stored under the model name, loaded from
            // InflectorStrings-fr.json.
            _inflectorStrings[name] = LoadInflectorStrings(LanguageUtilities.GetStaticLanguageResourcePath(rootPath, InflectorStringsFileName,
                $"InflectorStrings-{InflectorStringsFileName}.json"));

            // The lexicon itself is the only contraction model.
            var contractionModels = new ContractionModelCollection(new IContractionModel[] { lexicon });

            var tokenizer = new FrenchTokenizer(this);

            var posTaggerConnectionStringPath = LanguageUtilities.GetStaticLanguageResourcePath(rootPath, PosTaggerFolderName, "PosTagger.db3");
            var posTagger = new PosTagger(posTaggerConnectionStringPath, sqlitePlatform);

            var keyboardKeyModifier = new KeyboardKeyModifier(cultureInfo, Modifier1Map);

            // Init runs before the deep predictor is set up, so if the factory or model is null
            // the model still works and FactoryPredictiveInflector falls back to the base.
            Init(name, cultureInfo, keyboardKeyModifier, tokenNormalizer, lexicon, contractionModels, tokenizer, posTagger, wordPredictor, deepInflectionPredictorModelFactory);

            // The factory is called with the DeepInflection resource path and may return null, in
            // which case no predictor is created.
            if (deepInflectionPredictorModelFactory != null)
            {
                var deepInflectionPredictorModelStringPath = LanguageUtilities.GetStaticLanguageResourcePath(rootPath, DeepInflectionPredictorFolderName, "DeepInflection");
                var deepInflectionPredictorModel = deepInflectionPredictorModelFactory(deepInflectionPredictorModelStringPath);

                if (deepInflectionPredictorModel != null)
                {
                    InitInflectionPredictor(deepInflectionPredictorModel);
                }
            }
        }

        protected override string LanguageTagName => "French";
        /// <summary>
        /// The POS tagger's Universal Dependencies tags are mapped through UdTagMap to the internal
        /// categories.
        /// </summary>
        protected override IReadOnlyDictionary<string, string> TagMap { get; } = UdTagMap;
        protected override IReadOnlyList<string> SymbolSearchPosCategoryNames { get; } = new List<string> { "ADJ", "ADV", "NOUN", "VERB" };
        /// <summary>
        /// An empty map, so no POS class names are renamed for the tagger.
        /// </summary>
        protected override IReadOnlyDictionary<string, string> PosTaggerPosClassNameMap { get; } = new Dictionary<string, string>();

        /// <summary>
        /// French processors are yielded before the base processors, so their rewrites are in place
        /// before the base rules run.
        /// </summary>
        protected override IEnumerable<GrammarProcessor> GetGrammarProcessors()
        {
            // Built on first enumeration rather than in the constructor; InitGrammarProcessors
            // reads Lexicon word sets.
            if (_grammarProcessors == null)
            {
                InitGrammarProcessors();
            }

            foreach (var gp in _grammarProcessors)
            {
                yield return gp;
            }

            // Base processors come after the French ones on every call.
            foreach (var gp in base.GetGrammarProcessors())
            {
                yield return gp;
            }
        }

        protected override bool RecurseGrammarProcessors => true;

        /// <summary>
        /// Set once by InitGrammarProcessors; the list order is the order the rules are applied.
        /// </summary>
        private IReadOnlyList<GrammarProcessor> _grammarProcessors;

        /// <summary>
        /// Builds the French rule chain; order matters, since later rules match text produced by
        /// earlier ones (for example the -t- insertion matches "-il" produced by the hyphen join).
        /// </summary>
        private void InitGrammarProcessors()
        {
            // Combines two context predicates so either can accept, used for "on", which may
            // follow verbs of either person tested.
            ContextWordProcessorBase.ContextPredicate Or(ContextWordProcessorBase.ContextPredicate p1, ContextWordProcessorBase.ContextPredicate p2)
            {
                return context => p1(context) || p2(context);
            }

            // Besides the tokenizer's suffix list, a bare "-t" also counts as a hyphenated pronoun
            // suffix.
            bool IsHyphenatedPronounSuffix(string lowerWord)
            {
                return FrenchTokenizer.LowerHyphenatedPronounSuffixes.Contains(lowerWord) || lowerWord == "-t";
            }

            // FlattenGrammarProcessor goes first, so the later rules see contractions split into
            // their parts.
            var grammarProcessors = new List<GrammarProcessor>();

            // du -> de le; des -> de les

            grammarProcessors.Add(FlattenGrammarProcessor);

            // Each entry maps a full form to its elided or alternative form, with a condition on
            // the normalized neighbouring word; e.g. "le" before "homme" becomes "l'" because
            // BeginsWithVowelSound("homme") is true.
            var elisionPreprocessor = new PrecedingWordProcessor(this)
            {
                { "le", "l'", normalizedWord => BeginsWithVowelSound(normalizedWord), true },
                { "la", "l'", normalizedWord => BeginsWithVowelSound(normalizedWord), true },
                { "de", "d'", normalizedWord => BeginsWithVowelSound(normalizedWord), true },

                { "je", "j'", normalizedWord => BeginsWithVowelSound(normalizedWord), true },
                { "me", "m'", normalizedWord => BeginsWithVowelSound(normalizedWord), true },
                { "te", "t'", normalizedWord => BeginsWithVowelSound(normalizedWord), true },
                { "se", "s'", normalizedWord => BeginsWithVowelSound(normalizedWord), true },
                { "ce", "c'", normalizedWord => BeginsWithVowelSound(normalizedWord), true },
                { "ne", "n'", normalizedWord => BeginsWithVowelSound(normalizedWord), true },


                { "que", "qu'", normalizedWord => BeginsWithVowelSound(normalizedWord), true },
                { "jusque", "jusqu'", normalizedWord => BeginsWithVowelSound(normalizedWord), true },
                { "lorsque", "lorsqu'", normalizedWord => BeginsWithVowelSound(normalizedWord), true },
                { "puisque", "puisqu'", normalizedWord => BeginsWithVowelSound(normalizedWord), true },
                { "quelque", "quelqu'", normalizedWord => BeginsWithVowelSound(normalizedWord), true },
                { "quoique", "quoiqu'", normalizedWord => BeginsWithVowelSound(normalizedWord), true },

                { "ça", "c'", lowerWord => EtreForms.Contains(lowerWord), true },
                { "si", "s'", lowerWord => lowerWord == "il" || lowerWord == "ils", true },

                { "ma", "mon", normalizedWord => BeginsWithVowelSound(normalizedWord), false },
                { "ta", "ton", normalizedWord => BeginsWithVowelSound(normalizedWord), false },
                { "sa", "son", normalizedWord => BeginsWithVowelSound(normalizedWord), false },

                // aphaerisis, for replacement of "moi" with "m'"
                { "moi", "m'", lowerWord => lowerWord == "y" || lowerWord == "en", true },
                { "-moi", "-m'", lowerWord => lowerWord == "y" || lowerWord == "en", true },

                // aphaerisis, for replacement of "toi" with "t'"
                { "toi", "t'", lowerWord => lowerWord == "y" || lowerWord == "en", true },
                { "-toi", "-t'", lowerWord => lowerWord == "y" || lowerWord == "en" || lowerWord == "es", true },
            };

            // Elision runs before hyphenation, so "m'" and "t'" exist by the time the hyphen join
            // below looks for them.
            grammarProcessors.Add(elisionPreprocessor.GrammarProcessor);

            const string LinkingHyphen = "-";

            // Loaded from the lexicon once per build and captured by IsLikelyNounToSkip.
            var preNounAdjectives = Lexicon.GetWordSet("PreNounAdjectives");

            // Subject pronouns already hyphenated; if one stands at context[2],
            // IsImperativeForHypen refuses to hyphenate.
            var hyphenatedLowerOnlySubjectPronouns = new WordSet
            {
                "-je", "-tu", "-il", "-elle", "-ils", "-elles", "-t-il", "-t-elle", "-t-ils", "-t-elles"
            };

            // Lemmas whose verb reading is ignored by IsVerbForHyphenation even when the lexicon
            // marks them as verbs.
            var verbLemmasBlacklistedForHyphenation = new WordSet
            {
                "tu", "devoir"
            };

            bool IsVerbToken(string word)
            {
                return Lexicon.IsMemberOf(word, "VERB");
            }

            bool IsImperativeVerb(string word)
            {
                return Lexicon.IsMemberOfPosSubclass(word, "VMM", string.Empty);
            }

            // Same first-reading noun test as IsProbablyNoun in TryFactoryOverrideInflector.
            bool IsNounForSub(string word)
            {
                var posForLemma = Lexicon.Lemmatize(word).FirstOrDefault()?.Item2;

                return "NOUN".Equals(posForLemma);
            }

            // A word counts as a likely noun if its first reading is a noun or it is in the
            // PreNounAdjectives set, so "le" before such a word is not hyphenated.
            bool IsLikelyNounToSkip(string word)
            {
                return IsNounForSub(word) || preNounAdjectives.Contains(word);
            }

            // Inverts the test so it can serve directly as the final answer in IsImperativeForT.
            bool SkipIfLikelyNoun(string word)
            {
                return !IsLikelyNounToSkip(word);
            }

            // Checks context[2] against the lexicon subclass "VI" with the given person, e.g. "3S"
            // for il, elle and on.
            ContextWordProcessorBase.ContextPredicate IsNounForHyphen(string person)
            {
                return context => { return Lexicon.IsMemberOfPosSubclass(context[2].Text, "VI", person); };
            }

            // Uses the first lemmatization result whose POS is VERB, not just the first result,
            // and rejects it if its lemma is blacklisted.
            bool IsVerbForHyphenation(string word)
            {
                var pair = Lexicon.Lemmatize(word)
                    .Where(t => t.Item2 == "VERB").FirstOrDefault();

                if (pair == null)
                {
                    return false;
                }

                if (verbLemmasBlacklistedForHyphenation.Contains(pair.Item1))
                {
                    return false;
                }

                return true;
            }

            // context[0] to context[2] are read in order; the checks run from the most to the
            // least direct evidence and the first match decides.
            bool IsImperativeForHypen(WordToken[] context)
            {
                var first = context[0];
                var second = context[1];
                var third = context[2];

                // A non-blacklisted verb at context[2] accepts at once, before the subject-pronoun
                // check.
                if (IsVerbForHyphenation(third.Text)) return true;
                
                // Stops a second subject pronoun from being hyphenated after one already joined,
                // e.g. after "-il".
                if (hyphenatedLowerOnlySubjectPronouns.Contains(third.NormalizedText)) return false;

                // When context[2] is itself a hyphenated pronoun, a verb must come just before it,
                // or two places before with "-t" between, as in "va" "-t" "-en".
                if (IsHyphenatedPronounSuffix(third.Text))
                {
                    if (IsVerbToken(second.Text)) return true;
                    if (IsVerbToken(first.Text) && second.Text == "-t") return true;
                }

                return false;
            }

            // Extra rule for le, la and les, which can also be plain articles before a noun.
            bool IsImperativeForT(WordToken[] context)
            {
                if (!IsImperativeForHypen(context)) return false;

                // context[3] is read as the word after the one being tested.
                var next = context[3];

                // With nothing following, hyphenation needs context[1] to be empty and context[2]
                // to be an imperative verb.
                if (string.IsNullOrEmpty(next.Text))
                {
                    return string.IsNullOrEmpty(context[1].Text) && IsImperativeVerb(context[2].Text);
                }

                // With a following word, hyphenation is refused when that word looks like a noun,
                // so an article before a noun stays separate.
                return SkipIfLikelyNoun(next.NormalizedText);
            }

            // Each entry turns a pronoun into its hyphenated form when its predicate accepts the
            // context, e.g. "il" becomes "-il" when context[2] is in the "VI" 3S subclass.
            var followingWordsJoin = new ContextWordProcessor(this, 3, 1)
            {
                { "je", LinkingHyphen + "je", IsNounForHyphen("1S"), false },
                { "tu", LinkingHyphen + "tu", IsNounForHyphen("2S"), false },
                { "il", LinkingHyphen + "il", IsNounForHyphen("3S"), false },
                { "elle", LinkingHyphen + "elle", IsNounForHyphen("3S"), false },
                { "ils", LinkingHyphen + "ils", IsNounForHyphen("3P"), false },
                { "elles", LinkingHyphen + "elles", IsNounForHyphen("3P"), false },
                { "on", LinkingHyphen + "on", Or(IsNounForHyphen("3S"), IsNounForHyphen("2P")), false },

                { "ce", LinkingHyphen + "ce", IsImperativeForHypen, false },
                { "y", LinkingHyphen + "y", IsImperativeForHypen, false },
                { "nous", LinkingHyphen + "nous", IsImperativeForHypen, false },
                { "vous", LinkingHyphen + "vous", IsImperativeForHypen, false },
                { "moi", LinkingHyphen + "moi", IsImperativeForHypen, false },
                { "m'", LinkingHyphen + "m'", IsImperativeForHypen, false },
                { "toi", LinkingHyphen + "toi", IsImperativeForHypen, false },
                { "t'", LinkingHyphen + "t'", IsImperativeForHypen, false },
                { "se", LinkingHyphen + "se", IsImperativeForHypen, false },
                { "lui", LinkingHyphen + "lui", IsImperativeForHypen, false },
                { "leur", LinkingHyphen + "leur", IsImperativeForHypen, false },

                { "le", LinkingHyphen + "le", IsImperativeForT, true },
                { "la", LinkingHyphen + "la", IsImperativeForT, true },
                { "les", LinkingHyphen + "les", IsImperativeForT, true },
            };

            grammarProcessors.Add(followingWordsJoin.GrammarProcessor);

            // Runs after the hyphen join so that the "-y" and "-en" tokens it looks for already
            // exist.
            var imperativeYProcessor = new ImperativeYProcessor(this);

            grammarProcessors.Add(imperativeYProcessor.GrammarProcessor);

            // Adds the linking -t- to a hyphenated third-person pronoun, using EndsWithVowel as
            // the condition, so "a" followed by "-il" becomes "a-t-il".
            var afterJoin = new FollowingWordProcessor(this)
            {
                { "-il", "-t-il", EndsWithVowel, true },
                { "-ils", "-t-ils", EndsWithVowel, true },
                { "-elle", "-t-elle", EndsWithVowel, true },
                { "-elles", "-t-elles", EndsWithVowel, true },
                { "-en", "-t-en", EndsWithVowel, true },
                { "-on", "-t-on", EndsWithVowel, true },
            };

            grammarProcessors.Add(afterJoin.GrammarProcessor);

            // Each entry joins two adjacent parts into one contracted word, e.g. "à" + "le" → "au"
            // and "de" + "les" → "des"; the "-t" rows rebuild "-t-il" style tokens from their
            // parts.
            var subordinateContraction = new SubordinateContractionProcessor(this, true)
            {
                {"jusquà", "le", "jusquau"},
                {"à", "le", "au"},
                {"de", "le", "du"},
                {"de", "lesquelles", "desquelles"},
                {"à", "lesquelles", "auxquelles"},
                {"à", "lesquels", "auxquels"},
                {"à", "les", "aux"},
                {"de", "les", "des"},
                {"en", "les", "ès"},
                {"à", "lequel", "auquel"},
                {"de", "lequel", "duquel"},
                {"jusquà", "les", "jusquaux"},
                {"de", "lesquels", "desquels"},
                {"-t", "-il", "-t-il"},
                {"-t", "-ils", "-t-ils"},
                {"-t", "-elle", "-t-elle"},
                {"-t", "-elles", "-t-elles"},
                {"-t", "-en", "-t-en"},
                {"-t", "-on", "-t-on"},
            };

            grammarProcessors.Add(subordinateContraction.GrammarProcessor);

            // Runs last, so the neighbouring word it tests has already had elision and contraction
            // applied.
            var beauNouveauElision = new PrecedingWordProcessor(this)
            {
                {"beau", "bel", normalizedWord => BeginsWithVowelSound(normalizedWord), true},
                {"nouveau", "nouvel", normalizedWord => BeginsWithVowelSound(normalizedWord), true},
                {"vieux", "vieil", normalizedWord => BeginsWithVowelSound(normalizedWord), true},
                {"mou", "mol", normalizedWord => BeginsWithVowelSound(normalizedWord), true},
                {"fou", "fol", normalizedWord => BeginsWithVowelSound(normalizedWord), true},
            };

            grammarProcessors.Add(beauNouveauElision.GrammarProcessor);

            _grammarProcessors = grammarProcessors;
        }

        /// <summary>
        /// Empty or null text counts as not starting with a vowel sound, so no elision is applied
        /// before it.
        /// </summary>
        bool BeginsWithVowelSound(string lowerWord)
        {
            if (string.IsNullOrEmpty(lowerWord)) return false;

            // Takes the first character element as returned by BasicTokenizer.GetCharacters, which
            // may be a multi-character string.
            var firstChar = BasicTokenizer.GetCharacters(lowerWord).First();

            if (Vowels.Contains(firstChar))
            {
                return true;
            }

            if (DiacriticVowels.Contains(firstChar))
            {
                return true;
            }

            // Words starting with "h" elide unless listed in LowerAspiratedH: "homme" → true, a
            // word listed there → false; the set is fetched from the lexicon on every such call.
            if (firstChar == "h")
            {
                return !Lexicon.GetWordSet("LowerAspiratedH").Contains(lowerWord);
            }

            // Words starting with these digit strings also count as starting with a vowel sound.
            if (OtherBeginningVowelSounds.Any(s => lowerWord.StartsWith(s)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the plain vowels a, e, i, o, u and y count here; a final accented letter does not.
        /// </summary>
        private bool EndsWithVowel(string lowerWord)
        {
            if (string.IsNullOrEmpty(lowerWord)) return false;

            // Reads the last character element of the word.
            var lastChar = BasicTokenizer.GetCharactersReverse(lowerWord).First();

            return Vowels.Contains(lastChar);
        }

        private static HashSet<string> Vowels = new HashSet<string>
        {
            "a", "e", "i", "o", "u", "y"
        };

        private static HashSet<string> DiacriticVowels = new HashSet<string>
        {
            "ë", "ï", "ü", "é", "à", "è", "ù", "â", "ê", "î", "ô", "û"
        };

        /// <summary>
        /// Compared with StartsWith, so "11" also matches longer digit strings that start with it.
        /// </summary>
        private static IReadOnlyList<string> OtherBeginningVowelSounds = new List<string>
        {
            "8", "11"
        };

        /// <summary>
        /// Builds one group named "SPECIAL" with eight inflectors: number toggle, gender toggle,
        /// both again limited to determiners, and four forced gender-number targets.
        /// </summary>
        protected override IEnumerable<KeyValuePair<string, IEnumerable<IInflector>>> LoadSpecialInflectorGroups()
        {
            var specialInflectors = new List<IInflector>();

            // Swaps singular and plural for D, N, J and VP labels in both directions, and passes
            // pronouns to the number-toggle map and au/aux to the toggle inflector.
            var specialTransformInflector = new MappedInflector(this, "SPECIAL:QTY", "SPECIAL:QTY:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("DMP", "DMS"),
                new KeyValuePair<string, string>("DFP", "DFS"),
                new KeyValuePair<string, string>("NMP", "NMS"),
                new KeyValuePair<string, string>("NFP", "NFS"),
                new KeyValuePair<string, string>("JMP", "JMS"),
                new KeyValuePair<string, string>("JFP", "JFS"),
                new KeyValuePair<string, string>("VPMP", "VPMS"),
                new KeyValuePair<string, string>("VPFP", "VPFS"),

                new KeyValuePair<string, string>("DMS", "DMP"),
                new KeyValuePair<string, string>("DFS", "DFP"),
                new KeyValuePair<string, string>("NMS", "NMP"),
                new KeyValuePair<string, string>("NFS", "NFP"),
                new KeyValuePair<string, string>("JMS", "JMP"),
                new KeyValuePair<string, string>("JFS", "JFP"),
                new KeyValuePair<string, string>("VPMS", "VPMP"),
                new KeyValuePair<string, string>("VPFS", "VPFP"),
            },
            new IInflector[]
            {
                new WordMapInflector(this, ToOppositeQuantityPronoun, string.Empty, string.Empty, Enumerable.Empty<string>()),
                AuAuxInflector.FactoryToggle(this),
            });

            specialInflectors.Add(specialTransformInflector);

            // Swaps masculine and feminine for the same label families; only the pronoun gender
            // map is added, since au and aux have no gender pair.
            var otherSpecialTransformInflector = new MappedInflector(this, "SPECIAL:GEND", "SPECIAL:GEND:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("DMS", "DFS"),
                new KeyValuePair<string, string>("DMP", "DFP"),
                new KeyValuePair<string, string>("NMS", "NFS"),
                new KeyValuePair<string, string>("NMP", "NFP"),
                new KeyValuePair<string, string>("JMS", "JFS"),
                new KeyValuePair<string, string>("JMP", "JFP"),
                new KeyValuePair<string, string>("VPMS", "VPFS"),
                new KeyValuePair<string, string>("VPMP", "VPFP"),

                new KeyValuePair<string, string>("DFS", "DMS"),
                new KeyValuePair<string, string>("DFP", "DMP"),
                new KeyValuePair<string, string>("NFS", "NMS"),
                new KeyValuePair<string, string>("NFP", "NMP"),
                new KeyValuePair<string, string>("JFS", "JMS"),
                new KeyValuePair<string, string>("JFP", "JMP"),
                new KeyValuePair<string, string>("VPFS", "VPMS"),
                new KeyValuePair<string, string>("VPFP", "VPMP"),
            }, new []
            {
                new WordMapInflector(this, ToOppositeGenderPronoun, string.Empty, string.Empty, Enumerable.Empty<string>()),
            });

            specialInflectors.Add(otherSpecialTransformInflector);

            // The DP_ variants apply the same swaps to determiner labels only.
            var delSpecialTransformInflector = new MappedInflector(this, "SPECIAL:DP_QTY", "SPECIAL:DP_QTY:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("DMP", "DMS"),
                new KeyValuePair<string, string>("DFP", "DFS"),
                new KeyValuePair<string, string>("DMS", "DMP"),
                new KeyValuePair<string, string>("DFS", "DFP"),
            },
            new IInflector[]
            {
                new WordMapInflector(this, ToOppositeQuantityPronoun, string.Empty, string.Empty, Enumerable.Empty<string>()),
                AuAuxInflector.FactoryToggle(this),
            });

            specialInflectors.Add(delSpecialTransformInflector);

            // Gender swap limited to determiners, with the same pronoun fallback.
            var otherDeldSpecialTransformInflector = new MappedInflector(this, "SPECIAL:DP_GEND", "SPECIAL:DP_GEND:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("DMS", "DFS"),
                new KeyValuePair<string, string>("DMP", "DFP"),
                new KeyValuePair<string, string>("DFS", "DMS"),
                new KeyValuePair<string, string>("DFP", "DMP"),
            }, new [] { new WordMapInflector(this, ToOppositeGenderPronoun, string.Empty, string.Empty, Enumerable.Empty<string>()) });

            specialInflectors.Add(otherDeldSpecialTransformInflector);

            var prefixes = new List<string>
            {
                "D",
                "N",
                "J",
                "VP"
            };

            var suffixes = new List<string>
            {
                "MS",
                "MP",
                "FS",
                "FP"
            };

            // Same construction as in BuildInflectorFactory but with D and VP added, so each
            // target gives sixteen pairs.
            IReadOnlyList<KeyValuePair<string, string>> BuildTransform(string targetSuffix)
            {
                var list = new List<KeyValuePair<string, string>>();
                foreach (var prefix in prefixes)
                {
                    foreach (var suffix in suffixes)
                    {
                        var pair = new KeyValuePair<string, string>(prefix + suffix, prefix + targetSuffix);
                        list.Add(pair);
                    }
                }

                return list;
            }

            // Masculine singular also turns "aux" into "au", and masculine plural turns "au" into
            // "aux"; the feminine targets have no such inflector.
            specialInflectors.Add(new MappedInflector(this, "SPECIAL:MASC_SNG", "SPECIAL:MASC_SNG:INFLECTOR_DESCRIPTION", BuildTransform("MS"),
                new IInflector[] { new FrenchPronounInflector(this, ToMasculineSingularPronoun), AuAuxInflector.FactoryToAu(this) }));

            specialInflectors.Add(new MappedInflector(this, "SPECIAL:MASC_PLU", "SPECIAL:MASC_PLU:INFLECTOR_DESCRIPTION", BuildTransform("MP"),
                new IInflector[] { new FrenchPronounInflector(this, ToMasculinePluralPronoun), AuAuxInflector.FactoryToAux(this) }));

            specialInflectors.Add(new MappedInflector(this, "SPECIAL:FEM_SNG", "SPECIAL:FEM_SNG:INFLECTOR_DESCRIPTION", BuildTransform("FS"),
                new [] { new FrenchPronounInflector(this, ToFeminineSingularPronoun) }));

            specialInflectors.Add(new MappedInflector(this, "SPECIAL:FEM_PLU", "SPECIAL:FEM_PLU:INFLECTOR_DESCRIPTION", BuildTransform("FP"),
                new[] { new FrenchPronounInflector(this, ToFemininePluralPronoun) }));

            // Eight inflectors were added above, so the group is always yielded.
            if (specialInflectors.Count != 0)
            {
                yield return new KeyValuePair<string, IEnumerable<IInflector>>("SPECIAL", specialInflectors);
            }
        }

        private static IWordSet EtreForms = new WordSet
        {
            // être
            "être",
            "être",
            "étant",
            "été",
            "es",
            "est",
            "êtes",

            // être imparfait
            "étais",
            "étais",
            "était",
            "étions",
            "étaient",
            "étiez",
        };

        /// <summary>
        /// Identity rows such as "il" → "il" make a pronoun already in the target form map to
        /// itself rather than find no entry.
        /// </summary>
        private static IWordMap ToMasculinePronoun = new WordMap
        {
            { "elle",  "il" },
            { "elles", "ils" },
            { "la",    "le" },
            { "il",    "il" },
            { "ils",   "ils" },
            { "le",    "le" },
        };

        private static IWordMap ToFemininePronoun = new WordMap
        {
            { "il",    "elle" },
            { "ils",   "elles" },
            { "le",    "la" },
            { "elle",  "elle" },
            { "elles", "elles" },
            { "la",    "la" },
        };

        private static IWordMap ToSingularPronoun = new WordMap
        {
            { "ils",   "il" },
            { "elles", "elle" },
            { "les",   "le" },
            { "leur",  "lui" },
            { "il",    "il" },
            { "elle",  "elle" },
            { "le",    "le" },
            { "lui",   "lui" },
        };

        private static IWordMap ToPluralPronoun = new WordMap
        {
            { "il",    "ils" },
            { "elle",  "elles" },
            { "le",    "les" },
            { "la",    "les" },
            { "lui",   "leur" },
            { "ils",   "ils" },
            { "elles", "elles" },
            { "les",   "les" },
            { "leur",  "leur" },
        };

        /// <summary>
        /// Used by FrenchPronounInflector for SPECIAL:MASC_SNG; every third-person form collapses
        /// to its masculine singular, e.g. "elles" → "il" and "leur" → "lui".
        /// </summary>
        private static IWordMap ToMasculineSingularPronoun = new WordMap
        {
            { "ils",   "il" },
            { "elle",  "il" },
            { "elles", "il" },

            { "la",    "le" },
            { "les",   "le" },

            { "leur",  "lui" },

            { "il",    "il" },
            { "le",    "le" },
            { "lui",   "lui" },
        };

        private static IWordMap ToMasculinePluralPronoun = new WordMap
        {
            { "il",    "ils" },
            { "elle",  "ils" },
            { "elles", "ils" },

            { "le",    "les" },
            { "la",    "les" },

            { "lui",   "leur" },

            { "ils",   "ils" },
            { "les",   "les" },
            { "leur",  "leur" },
        };

        private static IWordMap ToFeminineSingularPronoun = new WordMap
        {
            { "il",    "elle" },
            { "ils",   "elle" },
            { "elles", "elle" },

            { "le",    "la" },
            { "les",   "la" },
            { "leur",  "lui" },

            { "elle",  "elle" },
            { "la",    "la" },
            { "lui",   "lui" },
        };

        private static IWordMap ToFemininePluralPronoun = new WordMap
        {
            { "il",    "elles" },
            { "ils",   "elles" },
            { "elle",  "elles" },

            { "le",    "les" },
            { "la",    "les" },
            { "lui",   "leur" },

            { "elles", "elles" },
            { "les",   "les" },
            { "leur",  "leur" },
        };

        /// <summary>
        /// Only third-person subject and singular object forms have an entry; "les", "lui" and
        /// "leur" have none and give no result.
        /// </summary>
        private static IWordMap ToOppositeGenderPronoun = new WordMap
        {
            { "il", "elle" },
            { "ils", "elles" },
            { "elle", "il" },
            { "elles", "ils" },
            { "le", "la" },
            { "la", "le" },
        };

        /// <summary>
        /// Number swap covering subject, object and indirect forms; "la" and "le" both go to "les",
        /// and "les" maps back to "le".
        /// </summary>
        private static IWordMap ToOppositeQuantityPronoun = new WordMap
        {
            { "il", "ils" },
            { "ils", "il" },
            { "elle", "elles" },
            { "elles", "elle" },
            { "le", "les" },
            { "la", "les" },
            { "les", "le" },
        
            { "nous", "je" },
            { "vous", "tu" }, 
            { "je", "nous" },
            { "tu", "vous" }, 
        
        
            { "leur", "lui" },
            { "lui", "leur" },
        };

        /// <summary>
        /// A word-map inflector that normalizes the input text and returns a new token only when
        /// the normalized text is a key of its map.
        /// </summary>
        protected class AuAuxInflector : WordMapInflector
        {
            private readonly FrenchLanguageModel _frenchLanguageModel;

            private static IWordMap ToAux = new WordMap
            {
                { "au", "aux" },
            };

            private static IWordMap ToAu = new WordMap
            {
                { "aux", "au" },
            };

            private static IWordMap ToggleAuAux = new WordMap
            {
                { "au", "aux" },
                { "aux", "au" },
            };

            protected AuAuxInflector(FrenchLanguageModel frenchLanguageModel, IWordMap wordMap)
                : base(frenchLanguageModel, wordMap, string.Empty, string.Empty, Enumerable.Empty<string>())
            {
                _frenchLanguageModel = frenchLanguageModel;
            }

            /// <summary>
            /// The noInPlace flag is not used; a new WordToken is built each time.
            /// </summary>
            public override IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
            {
                var source = _frenchLanguageModel.TokenNormalizer.Normalize(wordToken.Text);
                // Normalization lower-cases first, so "Au" matches the "au" key.
                var infectedText = _wordMap[source];

                // Null when the word is not in the map, e.g. "au" under the ToAu map.
                return infectedText == null ? null : new WordToken(infectedText, _frenchLanguageModel);
            }

            /// <summary>
            /// The three factories differ only in which static map they wrap; the constructor is
            /// protected, so instances are made through them.
            /// </summary>
            public static IInflector FactoryToAu(FrenchLanguageModel frenchLanguageModel)
            {
                return new AuAuxInflector(frenchLanguageModel, ToAu);
            }

            public static IInflector FactoryToAux(FrenchLanguageModel frenchLanguageModel)
            {
                return new AuAuxInflector(frenchLanguageModel, ToAux);
            }

            public static IInflector FactoryToggle(FrenchLanguageModel frenchLanguageModel)
            {
                return new AuAuxInflector(frenchLanguageModel, ToggleAuAux);
            }
        }

        /// <summary>
        /// Wraps a word-map inflector so hyphenated and -t- pronoun forms are reduced to the bare
        /// pronoun before lookup.
        /// </summary>
        protected class FrenchPronounInflector : IInflector
        {
            private readonly FrenchLanguageModel _frenchLanguageModel;
            private readonly WordMapInflector _wordMapInflector;

            public FrenchPronounInflector(FrenchLanguageModel languageModel, IWordMap wordMap)
            {
                _frenchLanguageModel = languageModel;
                _wordMapInflector = new WordMapInflector(languageModel, wordMap, string.Empty, string.Empty, Enumerable.Empty<string>());
            }

            public ILanguageModel LanguageModel => _wordMapInflector.LanguageModel;
            public string Name => _wordMapInflector.Name;
            public string Description => _wordMapInflector.Name;
            public HashSet<string> PosClassNames => _wordMapInflector.PosClassNames;

            /// <summary>
            /// Example under MASC_SNG: "-t-elle" is a contraction of "-t" and "-elle", so "-elle"
            /// is kept, its hyphen is stripped to "elle", and the map gives "il".
            /// </summary>
            public IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
            {
                var wt = _frenchLanguageModel.GetWordToken(wordToken, noInPlace);

                var t = wt.SubordinateContractionTokens;
                // Only a contraction whose first part is "-t" is unwrapped; any other contraction
                // is passed on whole.
                if (t != null && t.Item1.Text.Equals("-t")) wt = t.Item2;

                // remove leading hyphen

                if (wt.Text.StartsWith("-"))
                {
                    // The result has no hyphen, so an inflected "-le" comes back as a bare
                    // pronoun.
                    wt = new WordToken(wt.Text.Substring(1), _frenchLanguageModel);
                }
                
                return _wordMapInflector.TryInflect(wt);
            }
        }

        /// <summary>
        /// Extends the basic tokenizer with French elision and hyphenated-pronoun rules; the model
        /// reference is used only for BeginsWithVowelSound.
        /// </summary>
        public class FrenchTokenizer : BasicTokenizer
        {
            private readonly FrenchLanguageModel _frenchLanguageModel;

            public FrenchTokenizer(FrenchLanguageModel frenchLanguageModel) : base(new CultureInfo("fr"))
            {
                _frenchLanguageModel = frenchLanguageModel;
            }

            protected override Dictionary<string, bool[]> InterwordPunctuations { get; } = new Dictionary<string, bool[]>
            {
                { ".", new [] { true, false } },

                { "!", new[] { false, false } },
                { "¡", new[] { false, true } },
                { "?", new[] { false, false } },

                { ",", new[] { true, false } },

                { ":", new[] { false, false } },
                { ";", new[] { false, false } },

                { ")", new[] { true, false } },
                { "(", new[] { false, true } },
                { "»", new[] { true, false } },
                { "«", new[] { false, true } },
            };

            protected override HashSet<string> OnlyInterwordPunctuationChars { get; } = new HashSet<string>
            {
                "!",
                "¡",
                "?",

                ";",

                ")",
                "(",
                "»",
                "«",
            };

            protected override Dictionary<string, bool> Abbreviations { get; } = new Dictionary<string, bool>
            {
                { "ex.", false },
                { "s.", false },
                { "math.", false },
                { "M.", true },
                { "janv.", false },
                { "févr.", false },
                { "juil.", false },
                { "sept.", false },
                { "oct.", false },
                { "nov.", false },
                { "déc.", false },


            };

            /// <summary>
            /// Lower-case elided forms that bind to the following word; hyphenated "-m'" and "-t'"
            /// are included.
            /// </summary>
            public static IWordSet LowerElisionPrefixes = new WordSet { "l'", "d'", "j'", "m'", "-m'", "t'", "-t'", "s'", "c'", "n'", "qu'", "jusqu'", "lorsqu'", "puisqu'", "quelqu'", "quoiqu'" };

            /// <summary>
            /// Matches these prefixes at the start of a lower-cased word and reports their length.
            /// </summary>
            public static PrefixFinder ElisionPrefixFinder = new PrefixFinder(LowerElisionPrefixes);

            /// <summary>
            /// Lower-case suffixes peeled from the end of a word; the "-t-" forms are listed as
            /// wholes so the longest match keeps "-t-il" together.
            /// </summary>
            public static IWordSet LowerHyphenatedPronounSuffixes = new WordSet
            {
                "-ce", "-il", "-tu", "-moi", "-m'", "-le", "-y",
                "-je", "-toi", "-t'", "-vous", "-elle", "-la",
                "-on", "-ils", "-les", "-lui", "-en", "-nous", "-elles",

                "-t-il", "-t-ils", "-t-elle", "-t-elles", "-t-en", "-t-on"
            };

            /// <summary>
            /// Used with FindLongest, so "-t-il" is preferred over "-il" at the same end.
            /// </summary>
            public static SuffixFinder ElisionSuffixFinder = new SuffixFinder(LowerHyphenatedPronounSuffixes);

            /// <summary>
            /// Joins a pair as Elision only when the base tokenizer found no binding; an empty
            /// token on either side never binds.
            /// </summary>
            public override TokenBinding GetBinding(string token1, string token2)
            {
                if (string.IsNullOrEmpty(token1)) return TokenBinding.None;
                if (string.IsNullOrEmpty(token2)) return TokenBinding.None;

                // A binding found by the base tokenizer is kept even when the French rules would
                // also match.
                var baseBinding = base.GetBinding(token1, token2);

                // "l'" + "homme" binds through the prefix list and "donne" + "-le" through the
                // suffix list, both compared in lower case.
                if (baseBinding == TokenBinding.None)
                {
                    if (LowerElisionPrefixes.Contains(CultureInfo.TextInfo.ToLower(token1)) || LowerHyphenatedPronounSuffixes.Contains(CultureInfo.TextInfo.ToLower(token2)))
                    {
                        return TokenBinding.Elision;
                    }
                }

                return baseBinding;
            }

            /// <summary>
            /// Each base token can split into several pieces, so one word like "l'arbre" gives two.
            /// </summary>
            public override IEnumerable<string> WordTokenize(string text)
            {
                return base.WordTokenize(text).SelectMany(SeparateElidedWords);
            }

            /// <summary>
            /// Splits one word into an optional elided prefix, the stem, and any hyphenated pronoun
            /// suffixes, all in reading order; lengths are counted in code points.
            /// </summary>
            protected virtual IEnumerable<string> SeparateElidedWords(string word)
            {
                var wordCodeLength = CodePointLength(word);
                var lowerWord = CultureInfo.TextInfo.ToLower(word);

                // The prefix is split off only when the rest begins with a vowel sound, so
                // "l'homme" gives "l'" and "homme" while a prefix match before a consonant stays
                // part of the word.
                if (ElisionPrefixFinder.Find(lowerWord, out var prefixLength))
                {
                    var lowerSuffixWord = SuffixString(lowerWord, prefixLength);

                    if (_frenchLanguageModel.BeginsWithVowelSound(lowerSuffixWord))
                    {
                        yield return PrefixString(word, prefixLength);

                        wordCodeLength = wordCodeLength - prefixLength;
                        // A word that is only an elided prefix, such as "l'", is returned as that
                        // prefix alone.
                        if (wordCodeLength == 0)
                        {
                            // only elision remains
                            yield break;
                        }

                        word = SuffixString(word, prefixLength);
                        lowerWord = lowerSuffixWord;
                    }
                }

                // Suffixes are peeled right to left, and the stack enumerates last-pushed first,
                // which restores left-to-right order.
                var stack = new Stack<string>();

                // For "donne-le-moi", "-moi" is pushed, then "-le", leaving "donne"; the output is
                // "donne", "-le", "-moi".
                while (ElisionSuffixFinder.FindLongest(lowerWord, out var suffixLength))
                {
                    wordCodeLength = wordCodeLength - suffixLength;

                    stack.Push(SuffixString(word, wordCodeLength));

                    word = PrefixString(word, wordCodeLength);
                    lowerWord = PrefixString(lowerWord, wordCodeLength);
                }

                // A word made only of suffixes, such as "-t-il", leaves length zero and yields
                // just its suffix parts.
                if (wordCodeLength != 0)
                {
                    yield return word;
                }

                foreach (var s in stack)
                {
                    yield return s;
                }
            }

            /// <summary>
            /// Glues split tokens back together wherever GetBinding returns Elision. The test
            /// runs against the text built so far, so "donne", "-le", "-moi" become "donne-le-moi".
            /// Empty input yields nothing.
            /// </summary>
            public IEnumerable<string> ElidedWordTokenize(string text)
            {
                using (var enumerator = WordTokenize(text).GetEnumerator())
                {
                    if (!enumerator.MoveNext()) yield break;

                    var word = enumerator.Current;

                    while (enumerator.MoveNext())
                    {
                        var nextWord = enumerator.Current;

                        // A joined word is tested again with the next token, so a chain of
                        // elisions keeps growing.
                        if (GetBinding(word, nextWord) == TokenBinding.Elision)
                        {
                            word += nextWord;
                        }
                        else
                        {
                            yield return word;
                            word = nextWord;
                        }
                    }

                    yield return word;
                }
            }
        }

        /// <summary>
        /// Adds or removes the final "s" of a second-person imperative before "-y" or "-en", e.g.
        /// "va" + "-y" → "vas", and undoes it when that context disappears.
        /// </summary>
        protected class ImperativeYProcessor
        {
            private readonly FrenchLanguageModel _frenchLanguageModel;
            /// <summary>
            /// Caches, per text, whether the lexicon has it in the "VMM2S" subclass.
            /// </summary>
            private readonly StringAttributeCache<bool> _isImperative2S;

            public ImperativeYProcessor(FrenchLanguageModel frenchLanguageModel)
            {
                _frenchLanguageModel = frenchLanguageModel;
                _isImperative2S = new StringAttributeCache<bool>(text => _frenchLanguageModel.Lexicon.IsMemberOfPosSubclass(text, "VMM2S", string.Empty));
            }

            /// <summary>
            /// Maps each token this processor created to the original text; entries live only as
            /// long as the token, and the table persists across calls so a later pass can restore
            /// it.
            /// </summary>
            private readonly ConditionalWeakTable<WordToken, string> _stash = new ConditionalWeakTable<WordToken, string>();

            /// <summary>
            /// Returns replacements keyed by original token, or null when nothing changes; only
            /// sentence[0] and the token after it are examined.
            /// </summary>
            public IReadOnlyDictionary<WordToken, IReadOnlyList<WordToken>> GrammarProcessor(IReadOnlyList<WordToken> sentence)
            {
                // Allocated lazily by Dict, so a call with no change returns null without building
                // a dictionary.
                Dictionary<WordToken, IReadOnlyList<WordToken>> dict = null;
                Dictionary<WordToken, IReadOnlyList<WordToken>> Dict()
                {
                    return dict ?? (dict = new Dictionary<WordToken, IReadOnlyList<WordToken>>());
                }

                void Advance(WordToken wordToken, WordToken nextWordToken)
                {
                    // The "-y"/"-en" branch takes priority; a stashed token still followed by "-y"
                    // keeps its "s".
                    if (nextWordToken != null && (nextWordToken.Text == "-y" || nextWordToken.Text == "-en"))
                    {
                        // Words already ending in "s" are left alone, so "vas" is not made "vass".
                        if (_isImperative2S[wordToken.Text] && !wordToken.Text.EndsWith("s"))
                        {
                            var modifiedWordToken = new WordToken(wordToken) { Text = wordToken.Text + "s" };

                            Dict()[wordToken] = new List<WordToken> { modifiedWordToken };

                            // A fresh token is the key, so each modification is stashed once.
                            _stash.Add(modifiedWordToken, wordToken.Text);
                        }
                    }
                    else
                    {
                        // Only tokens made above have a stash entry; if "vas" is no longer
                        // followed by "-y" or "-en" it reverts to "va".
                        if (_stash.TryGetValue(wordToken, out var text))
                        {
                            var modifiedWordToken = new WordToken(wordToken) { Text = text };

                            Dict()[wordToken] = new List<WordToken> { modifiedWordToken };
                        }
                    }
                }

                // An empty sentence gives null, like a sentence with no change.
                if (sentence.Count == 0) return null;

                {
                    // The second token is null when the sentence has one word, which sends Advance
                    // to the restore branch.
                    var wordToken = sentence[0];
                    var nextWordToken = sentence.Count > 1 ? sentence[1] : null;
                    Advance(wordToken, nextWordToken);
                }

                return dict;
            }
        }
    }
}
