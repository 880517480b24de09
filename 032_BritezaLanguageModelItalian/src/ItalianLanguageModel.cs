/*
 * Builds the Italian language model by plugging Italian resources, tokenizing rules, grammar
 * rewrite tables and inflection maps into the shared LanguageModel base. The constructor opens a
 * read-only SQLite lexicon, loads the inflector strings and builds the tokenizer and the next-word
 * inflection predictor, then passes them all to Init. Later calls reach the overrides:
 * GetPredictedInflectors, GetGrammarProcessors (built lazily on first use) and
 * LoadSpecialInflectorGroups. Several helpers (IsPlural, IsFeminine, BeginsWithLoFollower,
 * ShouldBeContracted, IsObjectPronoun) answer by asking the lexicon whether a lowercased word
 * belongs to a tag subclass. The tokenizer and the grammar tables both rely on the same elision
 * rules: a prefix such as "l'" is kept only before a vowel sound.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SQLite.Net.Interop;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.Italian
{
    /// <summary>
    /// Italian specialization of the core LanguageModel. It supplies the resources and tag strings;
    /// the shared processing comes from the base class. Most of its rules are lookups against the
    /// lexicon opened in the constructor, so a wrong or missing Lexicon.db3 changes nearly every
    /// predicate below.
    /// </summary>
    public class ItalianLanguageModel : LanguageModel.Core.Impl.LanguageModel
    {
        #region Overrides

        /// <summary>
        /// The tag map and the POS-tagger class map are left empty, and symbol search is limited to
        /// the four category names on the next line. These fit the stub POS tagger installed in the
        /// constructor.
        /// </summary>
        protected override IReadOnlyDictionary<string, string> TagMap { get; } = new Dictionary<string, string>();
        protected override IReadOnlyList<string> SymbolSearchPosCategoryNames { get; } = new List<string> { "ADJ", "ADV", "NOUN", "VERB" };
        protected override IReadOnlyDictionary<string, string> PosTaggerPosClassNameMap { get; } = new Dictionary<string, string>();
        #endregion
        /// <summary>
        /// Cache for the Italian grammar processors. It stays null until GetGrammarProcessors first
        /// runs, and InitGrammarProcessors fills it once.
        /// </summary>
        private IReadOnlyList<GrammarProcessor> _grammarProcessors;
        /// <summary>
        /// Created in the constructor with a back reference to this model. GetPredictedInflectors
        /// forwards every call to it.
        /// </summary>
        private ItalianInflectionPredictor _italianInflectionPredictor;

        /// <summary>
        /// The order of construction matters. Every collaborator is built first, some of them
        /// holding a reference to this half-built model, and Init is called last. Nothing here
        /// calls back into the model before Init, except the writes to _inflectorStrings.
        /// </summary>
        public ItalianLanguageModel(string rootPath, IWordPredictor wordPredictor, ISQLitePlatform sqlitePlatform,
            ISqliteUnicode sqliteUnicode, DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name = "it")
        {
            // Resource paths always use the fixed code "it". The name parameter only drives the
            // culture and the key for the inflector strings, so passing another name still loads
            // the Italian files.
            var code = "it";
            var cultureInfo = new CultureInfo(LanguageUtilities.ConformToDotNet(name));
            // Normalizing means lowercasing with the TextInfo of the model's CultureInfo member,
            // not the local cultureInfo. The member is read each time the lambda runs. The second
            // lambda reports a word as already normalized when lowercasing leaves it unchanged, so
            // "casa" passes and "Casa" does not.
            var tokenNormalizer = new ConcreteTokenNormalizer(word => CultureInfo.TextInfo.ToLower(word), word => word.Equals(CultureInfo.TextInfo.ToLower(word)));
            var db3Path = LanguageUtilities.GetStaticLanguageResourcePath(rootPath, code, "Lexicon.db3");
            // The lexicon is opened read-only. The callback registers a Unicode case-insensitive
            // collation for this culture's name on the connection, so case-insensitive lexicon
            // queries follow Italian casing.
            var lexicon = new Lexicon(sqlitePlatform, db3Path, db => sqliteUnicode.EnableUnicodeNoCaseCollation(db, cultureInfo.Name), SQLiteOpenFlags.ReadOnly);
            // Inflector strings are stored under the model name, not under the resource code. With
            // the default name both are "it".
            _inflectorStrings[name] = LoadInflectorStrings(LanguageUtilities.GetStaticLanguageResourcePath(rootPath, code, $"InflectorStrings-{code}.json"));
            // The lexicon is the only contraction model, so contraction lookups depend entirely on
            // the data in Lexicon.db3.
            var contractionModelCollection = new ContractionModelCollection(new IContractionModel[] { lexicon });
            // The tokenizer keeps this model so that SeparateElidedWords can call
            // BeginsWithVowelSound on it. The POS tagger on the next line is a stub.
            var tokenizer = new ItalianTokenizer(this);
            var posTagger = new LanguageModel.Core.Impl.Stubs.StubPosTagger();
            _italianInflectionPredictor = new ItalianInflectionPredictor(this);
            var keyboardKeyModifier = new KeyboardKeyModifier(cultureInfo, null, null);
            // Init receives every component built above, in this order. The word predictor and the
            // deep inflection factory come straight from the caller.
            Init(name, cultureInfo, keyboardKeyModifier, tokenNormalizer, lexicon, contractionModelCollection, tokenizer, posTagger, wordPredictor, deepInflectionPredictorModelFactory);
        }

        protected override string LanguageTagName => "Italian";

        /// <summary>
        /// Forwards to the nested predictor. For Italian, the only prediction is a verb agreement
        /// inflector that follows a subject pronoun.
        /// </summary>
        protected override IEnumerable<IInflector> GetPredictedInflectors(
            IReadOnlyList<ITaggedToken> precedingContextMorphese, int modelKey = 0)
        {
            return _italianInflectionPredictor.GetPredictedInflectors(precedingContextMorphese, modelKey);
        }

        /// <summary>
        /// A word counts as an object pronoun when the lexicon lists it in subclass "PDOW". The
        /// word must already be normalized, because the lookup gets no extra casing step.
        /// </summary>
        public bool IsObjectPronoun(string normalizedWord)
        {
            return Lexicon.IsMemberOfPosSubclass(normalizedWord, "PDOW", string.Empty);
        }

        /// <summary>
        /// Uses an exact, case-sensitive ordinal comparison, so only the already lowercased "non"
        /// matches; "Non" returns false.
        /// </summary>
        public bool IsNegatingAdverb(string normalizedWord)
        {
            return normalizedWord.Equals("non");
        }

        /// <summary>
        /// Words allowed to stand between a subject and its verb without breaking agreement: an
        /// object pronoun or the negating "non". For example, "non" and a "PDOW" member both
        /// qualify.
        /// </summary>
        public bool IsSubjectVerbInterveningWord(string normalizedWord)
        {
            return IsObjectPronoun(normalizedWord) || IsNegatingAdverb(normalizedWord);
        }

        /// <summary>
        /// Resolves a subject pronoun to a verb inflector when the subject is left implicit. On
        /// success it also returns a validator that checks whether the tokens after a given index
        /// allow agreement to reach the verb. Returns false, with both out values null, for any
        /// word that is not a known subject.
        /// </summary>
        public override bool GetNullSubjectInflector(string subject, out IInflector inflector,
            out Func<IReadOnlyList<IWordToken>, int, bool> validateFunc)
        {
            var normalized = TokenNormalizer.Normalize(subject);
            // Two lookups must both succeed. The normalized subject (for example "noi") maps to an
            // inflector name ("VERB:VIP1P"), and that name must exist in the InflectorCollection.
            // An unknown name there also leads to the false branch.
            if (SubjectInflectorMap.TryGetValue(normalized, out var name)
                && InflectorCollection.InflectorForName.TryGetValue(name, out inflector))
            {
                // Valid only for a non-empty context whose tokens from inflectorIndex to the end
                // all normalize to intervening words. Example: with the context ["noi", "non",
                // "lo"] and index 1, "non" and "lo" are checked. With an index equal to Count,
                // Skip yields nothing and All returns true. With an index greater than Count, the
                // result is false.
                validateFunc = (context, inflectorIndex) => context.Count != 0 && context.Count >= inflectorIndex &&
                                                            context.Skip(inflectorIndex).Select(wt => TokenNormalizer.Normalize(wt.Text)).All(IsSubjectVerbInterveningWord);
                return true;
            }

            // Both out parameters must be assigned on every path, so the failure path clears them
            // explicitly.
            inflector = null;
            validateFunc = null;
            return false;
        }

        /// <summary>
        /// Predicts next-word inflectors from the preceding tokens. At present it only recognizes a
        /// trailing subject pronoun and offers a verb inflection that agrees with it.
        /// </summary>
        private class ItalianInflectionPredictor
        {
            private readonly ItalianLanguageModel _italianLanguageModel;
            /// <summary>
            /// One shared Italian TextInfo for all instances. It is used to lowercase token text
            /// before the pronoun lookup.
            /// </summary>
            private static readonly TextInfo ItalianTextInfo = new CultureInfo("it").TextInfo;

            public ItalianInflectionPredictor(ItalianLanguageModel italianLanguageModel)
            {
                _italianLanguageModel = italianLanguageModel;
            }

            private static string ItalianToLower(string s)
            {
                return ItalianTextInfo.ToLower(s);
            }

            /// <summary>
            /// Succeeds only when the last token is a subject pronoun. It then builds an inflector
            /// that turns a word into the VERB form for that person and number. The caller must
            /// make sure the list has at least one token.
            /// </summary>
            private bool TryFactorLastWordPronounVerbInflector(IReadOnlyList<ITaggedToken> precedingContextTokens, out IInflector inflector)
            {
                // Only the very last token is checked. Earlier tokens, and any intervening words,
                // play no part in this prediction.
                var lastWord = precedingContextTokens[precedingContextTokens.Count - 1];

                // The text is lowercased with Italian rules. The map's comparer also ignores case,
                // so "Noi" and "NOI" both resolve to "VIP1P".
                if (PronounSubjectMap.TryGetValue(ItalianToLower(lastWord.Text), out var subject))
                {
                    // The inflection function tries a dictionary inflection of the word to the
                    // VERB subclass picked above. It returns the same token when that works, and
                    // null when the lexicon has no such form.
                    Func<WordToken, WordToken> f = wordToken =>
                    {
                        if (wordToken.DictionaryInflect(new PosSubclassImpl("VERB", subject)))
                            return wordToken;
                        return null;
                    };

                    // The anonymous inflector applies only to the "VERB" category. Its function
                    // closes over subject, so each call builds a fresh inflector for that pronoun.
                    inflector = new InlineAnonymousInflector(_italianLanguageModel, new[] {"VERB"}, f);
                    return true;
                }

                inflector = null;
                return false;
            }

            /// <summary>
            /// Yields nothing for an empty context. Otherwise it yields at most one inflector.
            /// </summary>
            public IEnumerable<IInflector> GetPredictedInflectors(IReadOnlyList<ITaggedToken> precedingContextTokens, int modelKey = 0)
            {
                // Guards the Count - 1 index in TryFactorLastWordPronounVerbInflector; without it
                // an empty list would throw there.
                if (precedingContextTokens.Count < 1)
                {
                    yield break;
                }

                // The first match ends the sequence. If no pronoun matches, the method falls
                // through and yields nothing.
                if (TryFactorLastWordPronounVerbInflector(precedingContextTokens, out var inflector))
                {
                    yield return inflector;
                    yield break;
                }
            }
        }

        /// <summary>
        /// Maps lowercased subject pronouns to full inflector names ("VERB:" plus a subclass). It
        /// uses the default case-sensitive comparer, so callers look it up only with normalized
        /// text. "lei" and "lui" share one entry value.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> SubjectInflectorMap = new Dictionary<string, string>
        {
            {"io", "VERB:VIP1S"},
            {"tu", "VERB:VIP2S"},
            {"lei", "VERB:VIP3S"},
            {"lui", "VERB:VIP3S"},
            {"noi", "VERB:VIP1P"},
            {"voi", "VERB:VIP2P"},
            {"loro", "VERB:VIP3P"}
        };

        /// <summary>
        /// Holds the same pronouns as SubjectInflectorMap, but the values are subclass strings
        /// without the "VERB:" prefix and lookups ignore case under Italian culture. Entries in the
        /// two maps must be kept matched.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> PronounSubjectMap = new Dictionary<string, string>(new BasicTokenizer.IgnoreCaseEqualityComparer(new CultureInfo("it")))
        {
            {"io", "VIP1S"},
            {"tu", "VIP2S"},
            {"lei", "VIP3S"},
            {"lui", "VIP3S"},
            {"noi", "VIP1P"},
            {"voi", "VIP2P"},
            {"loro", "VIP3P"}
        };

        #region Tokenizer

        /// <summary>
        /// Word tokenizer for Italian. It splits an elided prefix such as "l'" away from a
        /// following vowel-sound word. It can also join the pieces back together, and it knows the
        /// Italian abbreviations whose periods do not end a sentence.
        /// </summary>
        public class ItalianTokenizer : BasicTokenizer
        {
            private readonly ItalianLanguageModel _italianLanguageModel;

            /// <summary>
            /// Abbreviations known to the base tokenizer, each with a flag. The flag is true for
            /// titles and forms of address and false for months, weekdays, company suffixes and
            /// similar entries.
            /// </summary>
            protected override Dictionary<string, bool> Abbreviations { get; } = new Dictionary<string, bool>
            {
                {"genn.", false}, {"febbr.", false}, {"mar.", false}, {"apr.", false}, {"magg.", false}, {"giu.", false}, {"lug.", false}, {"ag.", false}, {"sett.", false}, {"ott.", false}, {"nov.", false}, {"dic.", false},
                {"lun.", false}, {"mer.", false}, {"gio.", false}, {"ven.", false}, {"sab.", false}, {"dom.", false},
                {"Sig.", true}, {"Sig.ra", true}, {"Sig.na", true}, {"Sigg.", true},
                {"Dr.", true}, {"Dott.", true}, {"Dott.ssa", true}, {"Avv.", true}, {"Ing.", true}, {"Prof.", true}, {"Prof.ssa", true},
                {"Egr.", true}, {"Egr.ia", true}, {"Egr.i", true}, {"Gent.mo", true}, {"Gent.ma", true}, {"Gent.mi", true}, {"Gent.me", true}, {"Ill.mo", true}, {"Ill.ma", true}, {"Spett.le", true},
                {"s.p.a.", false}, {"s.r.l.", false}, {"n.", false}, {"n°", false}, {"VV.UU.", false}, {"VV.F.", false},
                {"P.S.", false}
            };

            public ItalianTokenizer(ItalianLanguageModel italianLanguageModel) : base(new CultureInfo("it"))
            {
                _italianLanguageModel = italianLanguageModel;
            }

            /// <summary>
            /// Decides how two adjacent tokens join. An empty or null token on either side never
            /// gets a space. Otherwise the base decides, and the elision rule below can raise
            /// NoSpace to Bind.
            /// </summary>
            public override TokenBinding GetBinding(string token1, string token2)
            {
                if (string.IsNullOrEmpty(token1))
                    return TokenBinding.NoSpace;

                if (string.IsNullOrEmpty(token2))
                    return TokenBinding.NoSpace;

                var binding = base.GetBinding(token1, token2);

                // Only a NoSpace result is upgraded, and only when the lowercased first token is
                // exactly one of the elision prefixes. So "L'" followed by "amico" becomes Bind,
                // while "dell'" followed by a token the base spaces keeps the base result.
                if (binding == TokenBinding.NoSpace && LowerElisionPrefixes.Contains(CultureInfo.TextInfo.ToLower(token1)))
                {
                    return TokenBinding.Bind;
                }

                return binding;
            }

            /// <summary>
            /// Each base word token is passed through SeparateElidedWords, so one base token can
            /// become two: "l'amico" becomes "l'" and "amico".
            /// </summary>
            public override IEnumerable<string> WordTokenize(string text)
            {
                return base.WordTokenize(text).SelectMany(SeparateElidedWords);
            }

            /// <summary>
            /// Splits a word into an elision prefix and the rest, but only when the rest begins
            /// with a vowel sound. Matching uses a lowercased copy, while the yielded pieces come
            /// from the original word, so their casing is kept. Example: "L'amico" yields "L'" and
            /// then "amico", while "l'zaino" stays whole.
            /// </summary>
            protected virtual IEnumerable<string> SeparateElidedWords(string word)
            {
                var length = CodePointLength(word);
                var s = CultureInfo.TextInfo.ToLower(word);

                // The prefix finder reports a matching elision prefix and its length. The suffix
                // is tested for a vowel sound in lowercase form, as BeginsWithVowelSound expects.
                if (ElisionPrefixFinder.Find(s, out var prefixLength))
                {
                    var suffix = SuffixString(s, prefixLength);
                    if (_italianLanguageModel.BeginsWithVowelSound(suffix))
                    {
                        yield return PrefixString(word, prefixLength);
                        length -= prefixLength;

                        // A word that is only a prefix, such as "l'", yields just the prefix once,
                        // not a second empty piece.
                        if (length == 0)
                        {
                            yield break;
                        }

                        word = SuffixString(word, prefixLength);
                    }
                }

                // A whole word that was not split is yielded here, and so is the remainder of a
                // split word. A zero-length word yields nothing.
                if (length != 0)
                {
                    yield return word;
                }
            }

            /// <summary>
            /// Combines elidable words into a single token instead of breaking into multiple tokens since they will be treated as a single token by all subsequent processing 
            /// </summary>
            public IEnumerable<string> ElidedWordTokenize(string text)
            {
                // Runs WordTokenize and then merges each run of tokens that GetBinding binds, so
                // "l'" followed by "amico" comes out as "l'amico". Empty text yields nothing.
                using (var enumerator = WordTokenize(text).GetEnumerator())
                {
                    if (!enumerator.MoveNext())
                        yield break;

                    var t1 = enumerator.Current;
                    while (enumerator.MoveNext())
                    {
                        var t2 = enumerator.Current;
                        // The binding is checked against the accumulated t1. After "l'" and
                        // "amico" are merged, the next check uses "l'amico", which is not a
                        // prefix, so the merge does not go on unless the base binds it.
                        if (GetBinding(t1, t2) == TokenBinding.Bind)
                        {
                            t1 += t2;
                        }
                        else
                        {
                            yield return t1;
                            t1 = t2;
                        }
                    }

                    // The last accumulated token is always yielded, even when it is the only
                    // token.
                    yield return t1;
                }
            }

            // This more comprehensive explicit list is intended to avoid adding tons of tokens since this list is explicitly iterated for each word tokenization.
            public static IWordSet LowerElisionPrefixes = new WordSet
            {
                "l'",
                "un'",
                "quest'",
                "quell'",
                "d'",
                "m'",
                "t'",
                "s'",
                "v'",
                "dell'",
                "all'",
                "dall'",
                "nell'",
                "coll'",
                "sull'",
            };

            /// <summary>
            /// Matches the words in LowerElisionPrefixes at the start of lowercased words. Both are
            /// static and are built together, so every tokenizer instance shares the same prefixes.
            /// </summary>
            public static BasicTokenizer.PrefixFinder ElisionPrefixFinder = new PrefixFinder(LowerElisionPrefixes);
        }
        #endregion

        #region Grammar Processing

        /// <summary>
        /// Plain lowercase vowels as single-character strings, compared against GetCharacters
        /// output. Uppercase letters never match.
        /// </summary>
        private static readonly HashSet<string> Vowels = new HashSet<string>
        {
            "a", "e", "i", "o", "u"
        };

        /// <summary>
        /// Lowercase accented vowels that BeginsWithVowelSound also treats as vowels. No uppercase
        /// forms are listed, so callers must lowercase first.
        /// </summary>
        private static readonly HashSet<string> DiacriticVowels = new HashSet<string>
        {
            "ë", "ï", "ü", "é", "à", "è", "ù", "â", "ê", "î", "ô", "û"
        };

        /// <summary>
        /// Prefixes that count as a vowel sound even though they start with a digit. The test uses
        /// StartsWith, so "80" and "110" match but "12" does not.
        /// </summary>
        private static readonly IReadOnlyList<string> OtherBeginningVowelSounds = new List<string>
        {
            "8", "11"
        };

        /// <summary>
        /// Prefixes that make BeginsWithLoFollower return true. The test uses StartsWith, so "zio",
        /// "gnomo" and "psicologo" all match.
        /// </summary>
        private static readonly HashSet<string> LoFollowers = new HashSet<string>
        {
            "x", "y", "z", "gn", "pn", "ps"
        };

        /// <summary>
        /// Words that never trigger elision in ShouldBeContracted, even though they begin with a
        /// vowel.
        /// </summary>
        private static readonly HashSet<string> IndefiniteArticles = new HashSet<string>
        {
            "un", "uno", "una", "une"
        };

        /// <summary>
        /// Yields the Italian processors first and the base processors after them. The Italian list
        /// is built on the first call and reused afterwards.
        /// </summary>
        protected override IEnumerable<GrammarProcessor> GetGrammarProcessors()
        {
            if (_grammarProcessors == null)
            {
                InitGrammarProcessors();
            }

            foreach (var g in _grammarProcessors)
            {
                yield return g;
            }

            // Base processors come after the Italian ones, so any ordering between the two groups
            // follows from this sequence.
            foreach (var g in base.GetGrammarProcessors())
            {
                yield return g;
            }
        }

        /// <summary>
        /// Builds five processors, in this order: a contraction table for preposition plus article,
        /// then tables that swap an article for a variant chosen by a predicate on a lowercased
        /// word. The tables line up: "lo", produced by the first swap table, is itself a key in the
        /// feminine, plural and elision tables.
        /// </summary>
        private void InitGrammarProcessors()
        {
            var processors = new List<GrammarProcessor>();

            // "su il" -> sul

            // di + il        -> del
            // di + lo        -> dello
            // di + la        -> della
            // di + i         -> dei
            // di + gli       -> degli
            // di + le        -> delle
            // a + il         -> al
            // a + lo         -> allo
            // a + la         -> alla
            // a + i          -> ai
            // a + gli        -> agli
            // a + le         -> alle
            // da + il        -> dal
            // da + lo        -> dallo
            // da + la        -> dalla
            // da + i         -> dai
            // da + gli       -> dagli
            // da + le        -> dalle
            // in + il        -> nel
            // in + lo        -> nello
            // in + la        -> nella
            // in + i         -> nei
            // in + gli       -> negli
            // in + le        -> nelle
            // su + il        -> sul
            // su + lo        -> sullo
            // su + la        -> sulla
            // su + i         -> sui
            // su + gli       -> sugli
            // su + le        -> sulle
            var subordinateContractionProcessor = new SubordinateContractionProcessor(this);
            // Each Add registers a preposition, an article and their fused form. Six prepositions
            // with six articles give the thirty entries, matching the list in the comment above.
            subordinateContractionProcessor.Add("di", "il", "del");
            subordinateContractionProcessor.Add("di", "lo", "dello");
            subordinateContractionProcessor.Add("di", "la", "della");
            subordinateContractionProcessor.Add("di", "i", "dei");
            subordinateContractionProcessor.Add("di", "gli", "degli");
            subordinateContractionProcessor.Add("di", "le", "delle");
            subordinateContractionProcessor.Add("a", "il", "al");
            subordinateContractionProcessor.Add("a", "lo", "allo");
            subordinateContractionProcessor.Add("a", "la", "alla");
            subordinateContractionProcessor.Add("a", "i", "ai");
            subordinateContractionProcessor.Add("a", "gli", "agli");
            subordinateContractionProcessor.Add("a", "le", "alle");
            subordinateContractionProcessor.Add("da", "il", "dal");
            subordinateContractionProcessor.Add("da", "lo", "dallo");
            subordinateContractionProcessor.Add("da", "la", "dalla");
            subordinateContractionProcessor.Add("da", "i", "dai");
            subordinateContractionProcessor.Add("da", "gli", "dagli");
            subordinateContractionProcessor.Add("da", "le", "dalle");
            subordinateContractionProcessor.Add("in", "il", "nel");
            subordinateContractionProcessor.Add("in", "lo", "nello");
            subordinateContractionProcessor.Add("in", "la", "nella");
            subordinateContractionProcessor.Add("in", "i", "nei");
            subordinateContractionProcessor.Add("in", "gli", "negli");
            subordinateContractionProcessor.Add("in", "le", "nelle");
            subordinateContractionProcessor.Add("su", "il", "sul");
            subordinateContractionProcessor.Add("su", "lo", "sullo");
            subordinateContractionProcessor.Add("su", "la", "sulla");
            subordinateContractionProcessor.Add("su", "i", "sui");
            subordinateContractionProcessor.Add("su", "gli", "sugli");
            subordinateContractionProcessor.Add("su", "le", "sulle");
            // The processor is exposed through its GrammarProcessor property. Only that value goes
            // into the list.
            processors.Add(subordinateContractionProcessor.GrammarProcessor);

            // Swaps a masculine article or fused form for its "lo" variant when
            // BeginsWithLoFollower accepts the word. Example: "il" becomes "lo" and "nel" becomes
            // "nello".
            var processorPrecLo = new PrecedingWordProcessor(this);

            processorPrecLo.Add("il", "lo", new PredicateWordProcessorBase.NormalizedWordRule(BeginsWithLoFollower));
            processorPrecLo.Add("al", "allo", new PredicateWordProcessorBase.NormalizedWordRule(BeginsWithLoFollower));
            processorPrecLo.Add("del", "dello", new PredicateWordProcessorBase.NormalizedWordRule(BeginsWithLoFollower));
            processorPrecLo.Add("dal", "dallo", new PredicateWordProcessorBase.NormalizedWordRule(BeginsWithLoFollower));
            processorPrecLo.Add("nel", "nello", new PredicateWordProcessorBase.NormalizedWordRule(BeginsWithLoFollower));
            processorPrecLo.Add("sul", "sullo", new PredicateWordProcessorBase.NormalizedWordRule(BeginsWithLoFollower));
            processors.Add(processorPrecLo.GrammarProcessor);

            // Swaps masculine forms for the "la" or "le" variant when IsFeminine accepts the word.
            // Both "il" and "lo" map to "la", and both "i" and "gli" map to "le".
            var processorPrecLa = new PrecedingWordProcessor(this);

            processorPrecLa.Add("il", "la", new PredicateWordProcessorBase.NormalizedWordRule(IsFeminine));
            processorPrecLa.Add("lo", "la", new PredicateWordProcessorBase.NormalizedWordRule(IsFeminine));
            processorPrecLa.Add("i", "le", new PredicateWordProcessorBase.NormalizedWordRule(IsFeminine));
            processorPrecLa.Add("gli", "le", new PredicateWordProcessorBase.NormalizedWordRule(IsFeminine));
            processorPrecLa.Add("al", "alla", new PredicateWordProcessorBase.NormalizedWordRule(IsFeminine));
            processorPrecLa.Add("allo", "alla", new PredicateWordProcessorBase.NormalizedWordRule(IsFeminine));
            processorPrecLa.Add("del", "della", new PredicateWordProcessorBase.NormalizedWordRule(IsFeminine));
            processorPrecLa.Add("dello", "della", new PredicateWordProcessorBase.NormalizedWordRule(IsFeminine));
            processorPrecLa.Add("dal", "dalla", new PredicateWordProcessorBase.NormalizedWordRule(IsFeminine));
            processorPrecLa.Add("dallo", "dalla", new PredicateWordProcessorBase.NormalizedWordRule(IsFeminine));
            processorPrecLa.Add("nel", "nella", new PredicateWordProcessorBase.NormalizedWordRule(IsFeminine));
            processorPrecLa.Add("nello", "nella", new PredicateWordProcessorBase.NormalizedWordRule(IsFeminine));
            processorPrecLa.Add("sul", "sulla", new PredicateWordProcessorBase.NormalizedWordRule(IsFeminine));
            processorPrecLa.Add("sullo", "sulla", new PredicateWordProcessorBase.NormalizedWordRule(IsFeminine));
            processors.Add(processorPrecLa.GrammarProcessor);

            // Swaps singular forms for plural ones when IsPlural accepts the word. Example:
            // "dello" becomes "degli" and "sulla" becomes "sulle".
            var processorGeneric = new PrecedingWordProcessor(this);

            processorGeneric.Add("il", "i", new PredicateWordProcessorBase.NormalizedWordRule(IsPlural));
            processorGeneric.Add("lo", "gli", new PredicateWordProcessorBase.NormalizedWordRule(IsPlural));
            processorGeneric.Add("la", "le", new PredicateWordProcessorBase.NormalizedWordRule(IsPlural));
            processorGeneric.Add("del", "dei", new PredicateWordProcessorBase.NormalizedWordRule(IsPlural));
            processorGeneric.Add("dello", "degli", new PredicateWordProcessorBase.NormalizedWordRule(IsPlural));
            processorGeneric.Add("della", "delle", new PredicateWordProcessorBase.NormalizedWordRule(IsPlural));
            processorGeneric.Add("al", "ai", new PredicateWordProcessorBase.NormalizedWordRule(IsPlural));
            processorGeneric.Add("allo", "agli", new PredicateWordProcessorBase.NormalizedWordRule(IsPlural));
            processorGeneric.Add("alla", "alle", new PredicateWordProcessorBase.NormalizedWordRule(IsPlural));
            processorGeneric.Add("dal", "dai", new PredicateWordProcessorBase.NormalizedWordRule(IsPlural));
            processorGeneric.Add("dallo", "dagli", new PredicateWordProcessorBase.NormalizedWordRule(IsPlural));
            processorGeneric.Add("dalla", "dalle", new PredicateWordProcessorBase.NormalizedWordRule(IsPlural));
            processorGeneric.Add("nel", "nei", new PredicateWordProcessorBase.NormalizedWordRule(IsPlural));
            processorGeneric.Add("nello", "negli", new PredicateWordProcessorBase.NormalizedWordRule(IsPlural));
            processorGeneric.Add("nella", "nelle", new PredicateWordProcessorBase.NormalizedWordRule(IsPlural));
            processorGeneric.Add("sul", "sui", new PredicateWordProcessorBase.NormalizedWordRule(IsPlural));
            processorGeneric.Add("sullo", "sugli", new PredicateWordProcessorBase.NormalizedWordRule(IsPlural));
            processorGeneric.Add("sulla", "sulle", new PredicateWordProcessorBase.NormalizedWordRule(IsPlural));
            processors.Add(processorGeneric.GrammarProcessor);

            // Swaps full forms for their elided prefix when ShouldBeContracted accepts the word.
            // Example: "la", "lo", "dello" and "della" become "l'" and "dell'". Every replacement
            // here is also listed in the tokenizer's LowerElisionPrefixes.
            var processorBeforeElisionVowel = new PrecedingWordProcessor(this);

            processorBeforeElisionVowel.Add("la", "l'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("lo", "l'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("una", "un'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("quello", "quell'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("quella", "quell'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("mi", "m'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("ti", "t'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("si", "s'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("vi", "v'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("dello", "dell'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("della", "dell'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("delle", "dell'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("allo", "all'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("alla", "all'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("alle", "all'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("dallo", "dall'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("dalla", "dall'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("dalle", "dall'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("nello", "nell'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("nella", "nell'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("nelle", "nell'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("collo", "coll'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("colla", "coll'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("colle", "coll'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("sullo", "sull'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("sulla", "sull'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processorBeforeElisionVowel.Add("sulle", "sull'", new PredicateWordProcessorBase.NormalizedWordRule(ShouldBeContracted));
            processors.Add(processorBeforeElisionVowel.GrammarProcessor);

            // Assigned only after the whole list is built, so a non-null cache always holds all
            // five processors.
            _grammarProcessors = processors;
        }

        /// <summary>
        /// True only for a word that begins with a vowel sound, is not an indefinite article, and
        /// is listed in the lexicon's "N" or "P" subclass. For example, "uno" is rejected even
        /// though it starts with a vowel.
        /// </summary>
        private bool ShouldBeContracted(string lowerWord)
        {
            if (BeginsWithVowelSound(lowerWord) && !IndefiniteArticles.Contains(lowerWord))
            {
                if ((Lexicon.IsMemberOfPosSubclass(lowerWord, "N", string.Empty) || Lexicon.IsMemberOfPosSubclass(lowerWord, "P", string.Empty)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Looks only at the first character as returned by GetCharacters, and at two digit
        /// prefixes. Input must be lowercase: "amico", "è", "hotel" and "80" are true, while
        /// "Amico", "casa" and an empty string are false.
        /// </summary>
        private bool BeginsWithVowelSound(string lowerWord)
        {
            if (string.IsNullOrEmpty(lowerWord))
                return false;

            var firstLetter = BasicTokenizer.GetCharacters(lowerWord).First();

            if (Vowels.Contains(firstLetter))
                return true;

            if (DiacriticVowels.Contains(firstLetter))
                return true;

            if (firstLetter == "h")
                return true;

            // Digit prefixes are checked last, with a plain StartsWith on the whole word.
            if (OtherBeginningVowelSounds.Any(s => lowerWord.StartsWith(s)))
                return true;

            return false;
        }

        /// <summary>
        /// True for a lexicon "V" subclass member, a word starting with a LoFollowers prefix, an
        /// "s" followed by a non-vowel, or a vowel first letter. Null or empty input is false.
        /// </summary>
        private bool BeginsWithLoFollower(string lowerWord)
        {
            if (string.IsNullOrEmpty(lowerWord))
                return false;

            // The lexicon check runs before any spelling rule, so a "V" member is accepted
            // whatever its spelling.
            if (Lexicon.IsMemberOfPosSubclass(lowerWord, "V", string.Empty))
                return true;

            if (LoFollowers.Any(x => lowerWord.StartsWith(x)))
                return true;

            var firstLetter = BasicTokenizer.GetCharacters(lowerWord).First();
            var secondLetter = BasicTokenizer.GetCharacters(lowerWord).ElementAtOrDefault(1);

            // The && clause binds tighter than ||. "studente" passes (s then t), "sole" fails (s
            // then a vowel), the single letter "s" fails because its second character is null, and
            // "amico" passes through the vowel clause.
            if (firstLetter == "s" && !Vowels.Contains(secondLetter) && !string.IsNullOrEmpty(secondLetter) || Vowels.Contains(firstLetter))
                return true;

            return false;
        }

        /// <summary>
        /// Requires a plural listing without a singular listing, first for "N" and then for "P". A
        /// word listed both ways in one class, such as "N" "P" together with "N" "S", is not plural
        /// for that class.
        /// </summary>
        private bool IsPlural(string lowerWord)
        {
            if (string.IsNullOrEmpty(lowerWord))
                return false;

            if (Lexicon.IsMemberOfPosSubclass(lowerWord, "N", "P") && !Lexicon.IsMemberOfPosSubclass(lowerWord, "N", "S"))
                return true;
            
            if (Lexicon.IsMemberOfPosSubclass(lowerWord, "P", "P") && !Lexicon.IsMemberOfPosSubclass(lowerWord, "P", "S"))
                return true;

            return false;
        }

        /// <summary>
        /// True when the lexicon lists the word in subclass "NF" or "PPF". Null or empty input is
        /// false without a lookup.
        /// </summary>
        private bool IsFeminine(string lowerWord)
        {
            if (string.IsNullOrEmpty(lowerWord))
                return false;

            if (Lexicon.IsMemberOfPosSubclass(lowerWord, "NF", string.Empty))
                return true;

            if (Lexicon.IsMemberOfPosSubclass(lowerWord, "PPF", string.Empty))
                return true;

            return false;
        }
        #endregion

        #region Inflector Definitions

        /// <summary>
        /// Builds the special mapped inflectors and returns them as one group keyed "SPECIAL". Each
        /// MappedInflector gets a name, a description key and a list of source-to-target subclass
        /// pairs.
        /// </summary>
        protected override IEnumerable<KeyValuePair<string, IEnumerable<IInflector>>> LoadSpecialInflectorGroups()
        {
            // The inflectors are collected in order. The group keeps the same order as the Add
            // calls.
            var items = new List<IInflector>();

            // NOUN_QTY
            var nounqtyinflector = new MappedInflector(this, "SPECIAL:NOUN_QTY", "SPECIAL:NOUN_QTY:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("NMS", "NMP"), 
					 new KeyValuePair<string, string>("NFS", "NFP"), 
					 new KeyValuePair<string, string>("NMP", "NMS"), 
					 new KeyValuePair<string, string>("NFP", "NFS")}, null, false);
            // Number is toggled both ways for the N tags.
            items.Add(nounqtyinflector);

            // PRON_QTY 
            var pronqtyinflector = new MappedInflector(this, "SPECIAL:PRON_QTY", "SPECIAL:PRON_QTY:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("PMS", "PMP"), 
					 new KeyValuePair<string, string>("PFS", "PFP"), 
					 new KeyValuePair<string, string>("PPMS", "PPMP"), 
					 new KeyValuePair<string, string>("PPFS", "PPFP"), 
					 new KeyValuePair<string, string>("PMP", "PMS"), 
					 new KeyValuePair<string, string>("PFP", "PFS"), 
					 new KeyValuePair<string, string>("PPMP", "PPMS"), 
					 new KeyValuePair<string, string>("PPFP", "PPFS")}, null, false);
            // Toggles the last letter between S and P for the "P" and "PP" tags, in both
            // directions. For example, "PFS" and "PFP" swap, and so do "PPMS" and "PPMP".
            items.Add(pronqtyinflector);

            // ADJ_QTY 
            var adjqtyinflector = new MappedInflector(this, "SPECIAL:ADJ_QTY", "SPECIAL:ADJ_QTY:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("JMS", "JMP"), 
					 new KeyValuePair<string, string>("JFS", "JFP"), 
					 new KeyValuePair<string, string>("JMP", "JMS"), 
					 new KeyValuePair<string, string>("JFP", "JFS")}, null, false);
            // Same toggle for the four "J" tags: "JMS" swaps with "JMP" and "JFS" swaps with
            // "JFP".
            items.Add(adjqtyinflector);

            // QTY 
            var qtyinflector = new MappedInflector(this, "SPECIAL:QTY", "SPECIAL:QTY:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("JMS", "JMP"), 
					 new KeyValuePair<string, string>("JFS", "JFP"), 
					 new KeyValuePair<string, string>("VMM2S", "VMM2P"), 
					 new KeyValuePair<string, string>("VPMS", "VPMP"), 
					 new KeyValuePair<string, string>("VPFS", "VPFP"), 
					 new KeyValuePair<string, string>("VIP1S", "VIP1P"), 
					 new KeyValuePair<string, string>("VIP2S", "VIP2P"), 
					 new KeyValuePair<string, string>("VIP3S", "VIP3P"), 
					 new KeyValuePair<string, string>("VII1S", "VII1P"), 
					 new KeyValuePair<string, string>("VII2S", "VII2P"), 
					 new KeyValuePair<string, string>("VII3S", "VII3P"), 
					 new KeyValuePair<string, string>("VIF1S", "VIF1P"), 
					 new KeyValuePair<string, string>("VIF2S", "VIF2P"), 
					 new KeyValuePair<string, string>("VIF3S", "VIF3P"), 
					 new KeyValuePair<string, string>("VIS1S", "VIS1P"), 
					 new KeyValuePair<string, string>("VIS2S", "VIS2P"), 
					 new KeyValuePair<string, string>("VIS3S", "VIS3P"), 
					 new KeyValuePair<string, string>("VIC1S", "VIC1P"), 
					 new KeyValuePair<string, string>("VIC2S", "VIC2P"), 
					 new KeyValuePair<string, string>("VIC3S", "VIC3P"), 
					 new KeyValuePair<string, string>("VSI1S", "VSI1P"), 
					 new KeyValuePair<string, string>("VSI2S", "VSI2P"), 
					 new KeyValuePair<string, string>("VSI3S", "VSI3P"), 
					 new KeyValuePair<string, string>("VSI1S", "VSI1P"), 
					 new KeyValuePair<string, string>("VSI2S", "VSI2P"), 
					 new KeyValuePair<string, string>("VSI3S", "VSI3P"), 
					 new KeyValuePair<string, string>("PMS", "PMP"), 
					 new KeyValuePair<string, string>("PFS", "PFP"), 
					 new KeyValuePair<string, string>("PPMS", "PPMP"), 
					 new KeyValuePair<string, string>("PPFS", "PPFP"), 
					 new KeyValuePair<string, string>("NMS", "NMP"), 
					 new KeyValuePair<string, string>("NFS", "NFP"), 
					 new KeyValuePair<string, string>("JMP", "JMS"), 
					 new KeyValuePair<string, string>("JFP", "JFS"), 
					 new KeyValuePair<string, string>("VMM2P", "VMM2S"), 
					 new KeyValuePair<string, string>("VPMP", "VPMS"), 
					 new KeyValuePair<string, string>("VPFP", "VPFS"), 
					 new KeyValuePair<string, string>("VIP1P", "VIP1S"), 
					 new KeyValuePair<string, string>("VIP2P", "VIP2S"), 
					 new KeyValuePair<string, string>("VIP3P", "VIP3S"), 
					 new KeyValuePair<string, string>("VII1P", "VII1S"), 
					 new KeyValuePair<string, string>("VII2P", "VII2S"), 
					 new KeyValuePair<string, string>("VII3P", "VII3S"), 
					 new KeyValuePair<string, string>("VIF1P", "VIF1S"), 
					 new KeyValuePair<string, string>("VIF2P", "VIF2S"), 
					 new KeyValuePair<string, string>("VIF3P", "VIF3S"), 
					 new KeyValuePair<string, string>("VIS1P", "VIS1S"), 
					 new KeyValuePair<string, string>("VIS2P", "VIS2S"), 
					 new KeyValuePair<string, string>("VIS3P", "VIS3S"), 
					 new KeyValuePair<string, string>("VIC1P", "VIC1S"), 
					 new KeyValuePair<string, string>("VIC2P", "VIC2S"), 
					 new KeyValuePair<string, string>("VIC3P", "VIC3S"), 
					 new KeyValuePair<string, string>("VSI1P", "VSI1S"), 
					 new KeyValuePair<string, string>("VSI2P", "VSI2S"), 
					 new KeyValuePair<string, string>("VSI3P", "VSI3S"), 
					 new KeyValuePair<string, string>("VSI1P", "VSI1S"), 
					 new KeyValuePair<string, string>("VSI2P", "VSI2S"), 
					 new KeyValuePair<string, string>("VSI3P", "VSI3S"), 
					 new KeyValuePair<string, string>("PMP", "PMS"), 
					 new KeyValuePair<string, string>("PFP", "PFS"), 
					 new KeyValuePair<string, string>("PPMP", "PPMS"), 
					 new KeyValuePair<string, string>("PPFP", "PPFS"), 
					 new KeyValuePair<string, string>("NMP", "NMS"), 
					 new KeyValuePair<string, string>("NFP", "NFS")}, null, false);
            // Combines number toggling across the "J", "V", "P", "PP" and "N" tags. The first half
            // maps each S form to its P form and the second half maps back. For example, "VIP1S"
            // maps to "VIP1P" and back.
            items.Add(qtyinflector);

            // GEND 
            var gendinflector = new MappedInflector(this, "SPECIAL:GEND", "SPECIAL:GEND:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("NMS", "NFS"), 
					 new KeyValuePair<string, string>("NMP", "NFP"), 
					 new KeyValuePair<string, string>("JMS", "JFS"), 
					 new KeyValuePair<string, string>("JMP", "JFP"), 
					 new KeyValuePair<string, string>("VPMS", "VPFS"), 
					 new KeyValuePair<string, string>("VPMP", "VPFP"), 
					 new KeyValuePair<string, string>("PMS", "PFS"), 
					 new KeyValuePair<string, string>("PPMS", "PPFS"), 
					 new KeyValuePair<string, string>("PMP", "PFP"), 
					 new KeyValuePair<string, string>("PPMP", "PPFP"), 
					 
					 new KeyValuePair<string, string>("NFS", "NMS"), 
					 new KeyValuePair<string, string>("NFP", "NMP"), 
					 new KeyValuePair<string, string>("JFS", "JMS"), 
					 new KeyValuePair<string, string>("JFP", "JMP"), 
					 new KeyValuePair<string, string>("VPFS", "VPMS"), 
					 new KeyValuePair<string, string>("VPFP", "VPMP"), 
					 new KeyValuePair<string, string>("PFS", "PMS"), 
					 new KeyValuePair<string, string>("PPFS", "PPMS"), 
					 new KeyValuePair<string, string>("PFP", "PMP"), 
					 new KeyValuePair<string, string>("PPFP", "PPMP")}, null, false);
            // Swaps the M and F letters of each tag, in both directions. For example, "NMS" and
            // "NFS" swap, and so do "VPMP" and "VPFP".
            items.Add(gendinflector);

            // NOUN_MASC_SING 
            var nounmascsinginflector = new MappedInflector(this, "SPECIAL:NOUN_MASC_SING", "SPECIAL:NOUN_MASC_SING:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("NFS", "NMS"), 
					 new KeyValuePair<string, string>("NFP", "NMS"), 
					 new KeyValuePair<string, string>("NMP", "NMS")}, null, false);
            // Maps every other "N" tag onto "NMS". "NMS" itself has no entry as a source.
            items.Add(nounmascsinginflector);

            // PRON_MASC_SING  
            var pronmascsinginflector = new MappedInflector(this, "SPECIAL:PRON_MASC_SING", "SPECIAL:PRON_MASC_SING:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("PMP", "PMS"), 
					 new KeyValuePair<string, string>("PFS", "PMS"), 
					 new KeyValuePair<string, string>("PFP", "PMS"), 
					 new KeyValuePair<string, string>("PPMP", "PPMS"), 
					 new KeyValuePair<string, string>("PPFS", "PPMS"), 
					 new KeyValuePair<string, string>("PPFP", "PPMS")}, null, false);
            // Maps the other "P" tags onto "PMS" and the other "PP" tags onto "PPMS". The two
            // families are never mixed.
            items.Add(pronmascsinginflector);

            // ADJ_MASC_SING  
            var adjmascsinginflector = new MappedInflector(this, "SPECIAL:ADJ_MASC_SING", "SPECIAL:ADJ_MASC_SING:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("JFS", "JMS"), 
					 new KeyValuePair<string, string>("JFP", "JMS"), 
					 new KeyValuePair<string, string>("JMP", "JMS")}, null, false);
            // Maps every other "J" tag onto "JMS".
            items.Add(adjmascsinginflector);

            // MASC_SING  
            var mascsinginflector = new MappedInflector(this, "SPECIAL:MASC_SING", "SPECIAL:MASC_SING:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("NFS", "NMS"), 
					 new KeyValuePair<string, string>("NFP", "NMS"), 
					 new KeyValuePair<string, string>("NMP", "NMS"), 
					 new KeyValuePair<string, string>("JFS", "JMS"), 
					 new KeyValuePair<string, string>("JFP", "JMS"), 
					 new KeyValuePair<string, string>("JMP", "JMS"), 
					 new KeyValuePair<string, string>("VPFS", "VPMS"), 
					 new KeyValuePair<string, string>("VPFP", "VPMS"), 
					 new KeyValuePair<string, string>("VPMP", "VPMS"), 
					 new KeyValuePair<string, string>("PMP", "PMS"), 
					 new KeyValuePair<string, string>("PFS", "PMS"), 
					 new KeyValuePair<string, string>("PFP", "PMS"), 
					 new KeyValuePair<string, string>("PPMP", "PPMS"), 
					 new KeyValuePair<string, string>("PPFS", "PPMS"), 
					 new KeyValuePair<string, string>("PPFP", "PPMS")}, null, false);
            // Joins the per-class maps that target "NMS", "JMS", "VPMS", "PMS" and "PPMS" into one
            // inflector, each source staying within its own letter family.
            items.Add(mascsinginflector);

            // NOUN_MASC_PLUR 
            var nounmascpluralinflector = new MappedInflector(this, "SPECIAL:NOUN_MASC_PLUR", "SPECIAL:NOUN_MASC_PLUR:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("NFS", "NMP"), 
					 new KeyValuePair<string, string>("NMS", "NMP"), 
					 new KeyValuePair<string, string>("NFP", "NMP")}, null, false);
            // Maps every other "N" tag onto "NMP".
            items.Add(nounmascpluralinflector);

            // PRON_MASC_PLUR  
            var pronmasculareinflector = new MappedInflector(this, "SPECIAL:PRON_MASC_PLUR", "SPECIAL:PRON_MASC_PLUR:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("PMS", "PMP"), 
					 new KeyValuePair<string, string>("PFS", "PMP"), 
					 new KeyValuePair<string, string>("PFP", "PMP"), 
					 new KeyValuePair<string, string>("PPMS", "PPMP"), 
					 new KeyValuePair<string, string>("PPFS", "PPMP"), 
					 new KeyValuePair<string, string>("PPFP", "PPMP")}, null, false);
            // Maps the other "P" tags onto "PMP" and the other "PP" tags onto "PPMP".
            items.Add(pronmasculareinflector);

            // ADJ_MASC_PLUR  
            var adjmascpluralinflector = new MappedInflector(this, "SPECIAL:ADJ_MASC_PLUR", "SPECIAL:ADJ_MASC_PLUR:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("JFS", "JMP"), 
					 new KeyValuePair<string, string>("JMS", "JMP"), 
					 new KeyValuePair<string, string>("JFP", "JMP")}, null, false);
            // Maps every other "J" tag onto "JMP".
            items.Add(adjmascpluralinflector);

            // MASC_PLUR  
            var mascpluralinflector = new MappedInflector(this, "SPECIAL:MASC_PLUR", "SPECIAL:MASC_PLUR:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("NFS", "NMP"), 
					 new KeyValuePair<string, string>("NMS", "NMP"), 
					 new KeyValuePair<string, string>("NFP", "NMP"), 
					 new KeyValuePair<string, string>("JFS", "JMP"), 
					 new KeyValuePair<string, string>("JMS", "JMP"), 
					 new KeyValuePair<string, string>("JFP", "JMP"), 
					 new KeyValuePair<string, string>("VPFS", "VPMP"), 
					 new KeyValuePair<string, string>("VPMS", "VPMP"), 
					 new KeyValuePair<string, string>("VPFP", "VPMP"), 
					 new KeyValuePair<string, string>("PMS", "PMP"), 
					 new KeyValuePair<string, string>("PFS", "PMP"), 
					 new KeyValuePair<string, string>("PFP", "PMP"), 
					 new KeyValuePair<string, string>("PPMS", "PPMP"), 
					 new KeyValuePair<string, string>("PPFS", "PPMP"), 
					 new KeyValuePair<string, string>("PPFP", "PPMP")}, null, false);
            // Joins the maps that target "NMP", "JMP", "VPMP", "PMP" and "PPMP", each source
            // staying within its own family.
            items.Add(mascpluralinflector);

            // NOUN_FEM_SING 
            var nounfemsinginflector = new MappedInflector(this, "SPECIAL:NOUN_FEM_SING", "SPECIAL:NOUN_FEM_SING:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("NMS", "NFS"), 
					 new KeyValuePair<string, string>("NMP", "NFS"), 
					 new KeyValuePair<string, string>("NFP", "NFS")}, null, false);
            // Maps every other "N" tag onto "NFS".
            items.Add(nounfemsinginflector);

            // PRON_FEM_SING 
            var pronfemsinginflector = new MappedInflector(this, "SPECIAL:PRON_FEM_SING", "SPECIAL:PRON_FEM_SING:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("PMS", "PFS"), 
					 new KeyValuePair<string, string>("PMP", "PFS"), 
					 new KeyValuePair<string, string>("PFP", "PFS"), 
					 new KeyValuePair<string, string>("PPMS", "PPFS"), 
					 new KeyValuePair<string, string>("PPMP", "PPFS"), 
					 new KeyValuePair<string, string>("PPFP", "PPFS")}, null, false);
            // Maps the other "P" tags onto "PFS" and the other "PP" tags onto "PPFS".
            items.Add(pronfemsinginflector);

            // ADJ_FEM_SING 
            var adjfemsinginflector = new MappedInflector(this, "SPECIAL:ADJ_FEM_SING", "SPECIAL:ADJ_FEM_SING:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("JMS", "JFS"), 
					 new KeyValuePair<string, string>("JMP", "JFS"), 
					 new KeyValuePair<string, string>("JFP", "JFS")}, null, false);
            // Maps every other "J" tag onto "JFS".
            items.Add(adjfemsinginflector);

            // FEM_SING
            var femsinginflector = new MappedInflector(this, "SPECIAL:FEM_SING", "SPECIAL:FEM_SING:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("NMS", "NFS"), 
					 new KeyValuePair<string, string>("NMP", "NFS"), 
					 new KeyValuePair<string, string>("NFP", "NFS"), 
					 new KeyValuePair<string, string>("JMS", "JFS"), 
					 new KeyValuePair<string, string>("JMP", "JFS"), 
					 new KeyValuePair<string, string>("JFP", "JFS"), 
					 new KeyValuePair<string, string>("VPMS", "VPFS"), 
					 new KeyValuePair<string, string>("VPMP", "VPFS"), 
					 new KeyValuePair<string, string>("VPFP", "VPFS"), 
					 new KeyValuePair<string, string>("PMS", "PFS"), 
					 new KeyValuePair<string, string>("PMP", "PFS"), 
					 new KeyValuePair<string, string>("PFP", "PFS"), 
					 new KeyValuePair<string, string>("PPMS", "PPFS"), 
					 new KeyValuePair<string, string>("PPMP", "PPFS"), 
					 new KeyValuePair<string, string>("PPFP", "PPFS")}, null, false);
            // Joins the maps that target "NFS", "JFS", "VPFS", "PFS" and "PPFS" into one
            // inflector.
            items.Add(femsinginflector);

            // NOUN_FEM_PLUR 
            var nounfempluralinflector = new MappedInflector(this, "SPECIAL:NOUN_FEM_PLUR", "SPECIAL:NOUN_FEM_PLUR:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("NMS", "NFP"),
					 new KeyValuePair<string, String>("NFS", "NFP"),
					 new KeyValuePair<string, String>("NMP", "NFP")}, null, false);
            // Maps every other "N" tag onto "NFP".
            items.Add(nounfempluralinflector);

            // PRON_FEM_PLUR 
            var pronfempluralinflector = new MappedInflector(this, "SPECIAL:PRON_FEM_PLUR", "SPECIAL:PRON_FEM_PLUR:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("PMS", "PFP"), 
					 new KeyValuePair<string, string>("PMP", "PFP"), 
					 new KeyValuePair<string, string>("PFS", "PFP"), 
					 new KeyValuePair<string, string>("PPMS", "PPFP"), 
					 new KeyValuePair<string, string>("PPMP", "PPFP"), 
					 new KeyValuePair<string, string>("PPFS", "PPFP")}, null, false);
            // Maps the other "P" tags onto "PFP" and the other "PP" tags onto "PPFP".
            items.Add(pronfempluralinflector);

            // ADJ_FEM_PLUR 
            var adjfempluralinflector = new MappedInflector(this, "SPECIAL:ADJ_FEM_PLUR", "SPECIAL:ADJ_FEM_PLUR:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("JMS", "JFP"), 
					 new KeyValuePair<string, string>("JFS", "JFP"), 
					 new KeyValuePair<string, string>("JMP", "JFP")}, null, false);
            // Maps every other "J" tag onto "JFP".
            items.Add(adjfempluralinflector);

            // FEM_PLUR 
            var fempluralinflector = new MappedInflector(this, "SPECIAL:FEM_PLUR", "SPECIAL:FEM_PLUR:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("NMS", "NFP"), 
					 new KeyValuePair<string, string>("NFS", "NFP"), 
					 new KeyValuePair<string, string>("NMP", "NFP"), 
					 new KeyValuePair<string, string>("JMS", "JFP"), 
					 new KeyValuePair<string, string>("JFS", "JFP"), 
					 new KeyValuePair<string, string>("JMP", "JFP"), 
					 new KeyValuePair<string, string>("VPMS", "VPFP"), 
					 new KeyValuePair<string, string>("VPFS", "VPFP"), 
					 new KeyValuePair<string, string>("VPMP", "VPFP"), 
					 new KeyValuePair<string, string>("PMS", "PFP"), 
					 new KeyValuePair<string, string>("PMP", "PFP"), 
					 new KeyValuePair<string, string>("PFS", "PFP"), 
					 new KeyValuePair<string, string>("PPMS", "PPFP"), 
					 new KeyValuePair<string, string>("PPMP", "PPFP"), 
					 new KeyValuePair<string, string>("PPFS", "PPFP")}, null, false);
            // Joins the maps that target "NFP", "JFP", "VPFP", "PFP" and "PPFP" into one
            // inflector.
            items.Add(fempluralinflector);

            // POSS  
            var possinflector = new MappedInflector(this, "SPECIAL:POSS", "SPECIAL:POSS:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("PMS", "PPMS"), 
					 new KeyValuePair<string, string>("PMP", "PPMP"), 
					 new KeyValuePair<string, string>("PFS", "PPFS"), 
					 new KeyValuePair<string, string>("PFP", "PPFP"), 
					 new KeyValuePair<string, string>("PPMS", "PMS"), 
					 new KeyValuePair<string, string>("PPMP", "PMP"), 
					 new KeyValuePair<string, string>("PPFS", "PFS"), 
					 new KeyValuePair<string, string>("PPFP", "PFP")}, null, false);
            // Adds or removes the extra leading "P", in both directions, keeping the rest of the
            // tag. For example, "PMS" and "PPMS" swap, and so do "PFP" and "PPFP".
            items.Add(possinflector);

            // CORE_QTY
            var coreqtyinflector = new MappedInflector(this, "SPECIAL:CORE_QTY", "SPECIAL:CORE_QTY:INFLECTOR_DESCRIPTION", new List<KeyValuePair<string, string>> {
					 new KeyValuePair<string, string>("JMS", "JMP"), 
					 new KeyValuePair<string, string>("JFS", "JFP"), 
					 new KeyValuePair<string, string>("VMM2S", "VMM2P"), 
					 new KeyValuePair<string, string>("VPMS", "VPMP"), 
					 new KeyValuePair<string, string>("VPFS", "VPFP"), 
					 new KeyValuePair<string, string>("VIP1S", "VIP1P"), 
					 new KeyValuePair<string, string>("VIP2S", "VIP2P"), 
					 new KeyValuePair<string, string>("VIP3S", "VIP3P"), 
					 new KeyValuePair<string, string>("VII1S", "VII1P"), 
					 new KeyValuePair<string, string>("VII2S", "VII2P"), 
					 new KeyValuePair<string, string>("VII3S", "VII3P"), 
					 new KeyValuePair<string, string>("VIF1S", "VIF1P"), 
					 new KeyValuePair<string, string>("VIF2S", "VIF2P"), 
					 new KeyValuePair<string, string>("VIF3S", "VIF3P"), 
					 new KeyValuePair<string, string>("VIS1S", "VIS1P"), 
					 new KeyValuePair<string, string>("VIS2S", "VIS2P"), 
					 new KeyValuePair<string, string>("VIS3S", "VIS3P"), 
					 new KeyValuePair<string, string>("VIC1S", "VIC1P"), 
					 new KeyValuePair<string, string>("VIC2S", "VIC2P"), 
					 new KeyValuePair<string, string>("VIC3S", "VIC3P"), 
					 new KeyValuePair<string, string>("VSI1S", "VSI1P"), 
					 new KeyValuePair<string, string>("VSI2S", "VSI2P"), 
					 new KeyValuePair<string, string>("VSI3S", "VSI3P"), 
					 new KeyValuePair<string, string>("VSI1S", "VSI1P"), 
					 new KeyValuePair<string, string>("VSI2S", "VSI2P"), 
					 new KeyValuePair<string, string>("VSI3S", "VSI3P"), 
					 new KeyValuePair<string, string>("PMS", "PMP"), 
					 new KeyValuePair<string, string>("PFS", "PFP"), 
					 new KeyValuePair<string, string>("PPMS", "PPMP"), 
					 new KeyValuePair<string, string>("PPFS", "PPFP"), 
					 new KeyValuePair<string, string>("JMP", "JMS"), 
					 new KeyValuePair<string, string>("JFP", "JFS"), 
					 new KeyValuePair<string, string>("VMM2P", "VMM2S"), 
					 new KeyValuePair<string, string>("VPMP", "VPMS"), 
					 new KeyValuePair<string, string>("VPFP", "VPFS"), 
					 new KeyValuePair<string, string>("VIP1P", "VIP1S"), 
					 new KeyValuePair<string, string>("VIP2P", "VIP2S"), 
					 new KeyValuePair<string, string>("VIP3P", "VIP3S"), 
					 new KeyValuePair<string, string>("VII1P", "VII1S"), 
					 new KeyValuePair<string, string>("VII2P", "VII2S"), 
					 new KeyValuePair<string, string>("VII3P", "VII3S"), 
					 new KeyValuePair<string, string>("VIF1P", "VIF1S"), 
					 new KeyValuePair<string, string>("VIF2P", "VIF2S"), 
					 new KeyValuePair<string, string>("VIF3P", "VIF3S"), 
					 new KeyValuePair<string, string>("VIS1P", "VIS1S"), 
					 new KeyValuePair<string, string>("VIS2P", "VIS2S"), 
					 new KeyValuePair<string, string>("VIS3P", "VIS3S"), 
					 new KeyValuePair<string, string>("VIC1P", "VIC1S"), 
					 new KeyValuePair<string, string>("VIC2P", "VIC2S"), 
					 new KeyValuePair<string, string>("VIC3P", "VIC3S"), 
					 new KeyValuePair<string, string>("VSI1P", "VSI1S"), 
					 new KeyValuePair<string, string>("VSI2P", "VSI2S"), 
					 new KeyValuePair<string, string>("VSI3P", "VSI3S"), 
					 new KeyValuePair<string, string>("VSI1P", "VSI1S"), 
					 new KeyValuePair<string, string>("VSI2P", "VSI2S"), 
					 new KeyValuePair<string, string>("VSI3P", "VSI3S"), 
					 new KeyValuePair<string, string>("PMP", "PMS"), 
					 new KeyValuePair<string, string>("PFP", "PFS"), 
					 new KeyValuePair<string, string>("PPMP", "PPMS"), 
					 new KeyValuePair<string, string>("PPFP", "PPFS")}, null, false);
            // Holds the same pairs as the QTY inflector except the four "N" pairs, so noun tags
            // are not toggled by this one.
            items.Add(coreqtyinflector);

            // Every inflector above is added unconditionally, so the list is never empty when this
            // check runs.
            if (items.Count != 0)
            {
                // The single group is keyed "SPECIAL", matching the "SPECIAL:" prefix on every
                // inflector name in it.
                yield return new KeyValuePair<string, IEnumerable<IInflector>>(
                    "SPECIAL",
                    items
                    );
            }
        }

        #endregion
    }
}
