/*
 * Builds the Norwegian language model on the shared LanguageModel base. The constructor resolves
 * every resource file under rootPath, creates the lexicon, tokenizer, POS tagger and normalizer,
 * and hands them to Init. Only after that does it create the inflection predictor and the four
 * pronoun and noun inflectors, so those fields stay null until construction finishes.
 * GetPredictedInflectors asks the predictor for part-of-speech subclasses from the preceding
 * context and turns each one into matching inflectors. LoadSpecialInflectorGroups separately
 * offers one "SPECIAL" group of genitive, number, definiteness and gender inflectors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using SQLite.Net.Interop;
using Briteza.LanguageModel.Core.Impl;
using static Briteza.LanguageModel.Core.Impl.LanguageModel;

namespace Briteza.LanguageModel.Norwegian
{
    public class NorwegianLanguageModel : Core.Impl.LanguageModel
    {
        /// <summary>
        /// Maps each subject pronoun to its object form, and maps each object form to itself, so
        /// input that is already an object pronoun passes through unchanged (for example "vi" gives
        /// "oss" and "oss" also gives "oss").
        /// </summary>
        private static readonly IWordMap SubObj;
        /// <summary>
        /// Reverse of SubObj: object forms map to subject forms and subject forms map to
        /// themselves, so "dem" gives "de" and "de" gives "de".
        /// </summary>
        private static readonly IWordMap ObjSub;
        /// <summary>
        /// The five fields below are set only in InitInflectionPredictor, which the constructor
        /// calls last; GetPredictedInflectors reads them and would yield nulls if called before
        /// that.
        /// </summary>
        private IInflector _defNounInflector;
        private IInflector _indNounInflector;
        private IInflectionPredictor _inflectionPredictor;
        private IInflector _objectPronounInflector;
        private IInflector _subjectPronounInflector;

        /// <summary>
        /// Converts the verb subclass names produced by the inflection predictor into the tag names
        /// used to look up dictionary inflectors. The indexer throws KeyNotFoundException for any
        /// verb subclass name not listed here.
        /// </summary>
        private static readonly
            IReadOnlyDictionary<string, string>
            VerbInflectionMap
            = new Dictionary<string, string>
            {
                {"INF", "VVI"},
                {"PRS", "VVP"},
                {"PRT", "VVT"},
                {"PRP", "VPP"}
            };

        static NorwegianLanguageModel()
        {
            // "den", "det", "man" and "dere" have one form, so they map to themselves in both
            // tables.
            var subObj = new WordMap();
            subObj.Add("jeg", "meg");
            subObj.Add("du", "deg");
            subObj.Add("han", "ham");
            subObj.Add("hun", "henne");
            subObj.Add("den", "den");
            subObj.Add("det", "det");
            subObj.Add("man", "man");
            subObj.Add("vi", "oss");
            subObj.Add("dere", "dere");
            subObj.Add("de", "dem");
            subObj.Add("meg", "meg");
            subObj.Add("deg", "deg");
            subObj.Add("ham", "ham");
            subObj.Add("henne", "henne");
            subObj.Add("oss", "oss");
            subObj.Add("dem", "dem");
            SubObj = subObj;

            var objSub = new WordMap();
            objSub.Add("meg", "jeg");
            objSub.Add("deg", "du");
            objSub.Add("ham", "han");
            objSub.Add("henne", "hun");
            objSub.Add("den", "den");
            objSub.Add("det", "det");
            objSub.Add("man", "man");
            objSub.Add("oss", "vi");
            objSub.Add("dere", "dere");
            objSub.Add("dem", "de");
            objSub.Add("jeg", "jeg");
            objSub.Add("du", "du");
            objSub.Add("han", "han");
            objSub.Add("hun", "hun");
            objSub.Add("vi", "vi");
            objSub.Add("de", "de");
            ObjSub = objSub;
        }

        /// <summary>
        /// Appends an "s" to a word, producing a genitive form. It belongs to the special group and
        /// does not use any tag mapping.
        /// </summary>
        private class GenitiveInflector : IInflector
        {
            private readonly NorwegianLanguageModel _languageModel;

            public GenitiveInflector(NorwegianLanguageModel norwegianLanguageModel)
            {
                _languageModel = norwegianLanguageModel;
            }

            public HashSet<string> PosClassNames { get; } = new HashSet<string>();

            public ILanguageModel LanguageModel => _languageModel;

            public string Name => "SPECIAL:GENITIVE";

            public string Description => "SPECIAL:GENITIVE:INFLECTOR_DESCRIPTION";

            /// <summary>
            /// Works on the list of Unicode elements from Core.Utils.GetUnicodeChars, so the last
            /// letter is read as one whole element. It returns null for empty text, for text
            /// already ending in "s" or "S", and when the last element does not start with a
            /// letter. For example, "bil" becomes "bils", while "hus" and "bil." give null. The
            /// token to change comes from the language model, with noInPlace passed through.
            /// </summary>
            public IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
            {
                var unicodeChars = Core.Utils.GetUnicodeChars(wordToken.Text).ToList();
                if (unicodeChars.Count == 0) return null;
                var last = unicodeChars[unicodeChars.Count - 1];
                // char.IsLetter(last, 0) looks only at the first char of the last element, which
                // covers elements made of several chars.
                if (last == "s" || last == "S" || !char.IsLetter(last, 0)) return null;
                unicodeChars.Add("s");
                var inflectedWordToken = _languageModel.GetWordToken(wordToken, noInPlace);
                inflectedWordToken.Text = string.Join(string.Empty, unicodeChars);
                return inflectedWordToken;
            }
        }

        /// <summary>
        /// Yields lazily, so the predictor runs only when the caller enumerates the result. Each
        /// predicted subclass can add at most one inflector.
        /// </summary>
        protected override IEnumerable<IInflector> GetPredictedInflectors(
            IReadOnlyList<ITaggedToken> precedingContextMorphemes, int modelKey = 0)
        {
            string predictedInflection;
            var inflection = _inflectionPredictor.PredictInflection(precedingContextMorphemes, out predictedInflection);

            foreach (var posSubclass in inflection)
            {
                // Without braces, each else binds to the inner if. A PRONOUN subclass named "SUB"
                // selects the subject inflector, which maps through ObjSub to give subject forms;
                // "OBJ" selects the object inflector.
                if (posSubclass.ClassName == "PRONOUN")
                    if (posSubclass.Name == "SUB")
                        yield return _subjectPronounInflector;
                    else if (posSubclass.Name == "OBJ")
                        yield return _objectPronounInflector;
                // "DEF" selects the inflector that changes NNIS and NNIP into the NNDS and NNDP
                // tags; "IND" selects the reverse.
                if (posSubclass.ClassName == "NOUN")
                    if (posSubclass.Name == "DEF")
                        yield return _defNounInflector;
                    else if (posSubclass.Name == "IND")
                        yield return _indNounInflector;
                // Because && short-circuits, VerbInflectionMap is indexed only for VERB
                // subclasses. If no dictionary inflector is registered for the mapped tag, TryGet
                // returns false and nothing is yielded.
                DictionaryInflector d;
                if (posSubclass.ClassName == "VERB" &&
                    _dictionaryInflectorCollection.TryGet(posSubclass.ClassName,
                        VerbInflectionMap[posSubclass.Name],
                        out d))
                    yield return d;
            }
        }

        private void InitInflectionPredictor(string inflectionPredictorModelDbPath, ISQLitePlatform sqlitePlatform)
        {
            _inflectionPredictor = new InflectionPredictor(inflectionPredictorModelDbPath, sqlitePlatform);

            // Both WordMapInflector instances are built the same way and differ only in the map.
            // The object-to-subject map produces the subject form.
            _subjectPronounInflector = new WordMapInflector(
                this,
                ObjSub,
                string.Empty,
                string.Empty,
                Enumerable.Empty<string>(),
                true);

            _objectPronounInflector = new WordMapInflector(
                this,
                SubObj,
                string.Empty,
                string.Empty,
                Enumerable.Empty<string>(),
                true);

            // Uses "ANONYMOUS" for both name and description. These noun inflectors are reached
            // only through GetPredictedInflectors and are not part of the special group.
            _defNounInflector = new MappedInflector(
                this,
                "ANONYMOUS", "ANONYMOUS",
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("NNIS",
                        "NNDS"),
                    new KeyValuePair<string, string>("NNIP", "NNDP")
                });

            _indNounInflector = new MappedInflector(
                this,
                "ANONYMOUS", "ANONYMOUS",
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("NNDS",
                        "NNIS"),
                    new KeyValuePair<string, string>("NNDP", "NNIP")
                });
        }

        /// <summary>
        /// Every source tag listed here maps to the single class "OTHER".
        /// </summary>
        protected override IReadOnlyDictionary<string, string> TagMap { get; } =
            new Dictionary<string, string>
            {
                { "adv", "OTHER" },
                { "symb", "OTHER" },
                { "<strek>", "OTHER" },
                { "inf-merke", "OTHER" },
                { "<anf>", "OTHER" },
                { "<komma>", "OTHER" },
                { "sbu", "OTHER" },
                { "ukjent", "OTHER" },
                { "det", "OTHER" },
                { "konj", "OTHER" },
                { "clb", "OTHER" },
                { "pron", "OTHER" },
                { "subst", "OTHER" },
                { "verb", "OTHER" },
                { "<parentes-beg>", "OTHER" },
                { "interj", "OTHER" },
                { "<parentes-slutt>", "OTHER" },
                { "adj", "OTHER" },
                { "prep", "OTHER" }
            };

        protected override IReadOnlyList<string> SymbolSearchPosCategoryNames { get; } = new List<string>();

        protected override IReadOnlyDictionary<string, string>
            PosTaggerPosClassNameMap { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The name parameter affects only the culture, the model name passed to Init and the key
        /// for the inflector strings. Resource folders are always taken from the fixed "nb"
        /// constant below.
        /// </summary>
        public NorwegianLanguageModel(
            string rootPath,
            IWordPredictor wordPredictor,
            ISQLitePlatform sqlitePlatform,
            ISqliteUnicode sqliteUnicode,
            Core.DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory,
            string name = "nb")
        {
            const string dotNetLanguageModelName = "nb";
            var staticResourcePath = dotNetLanguageModelName;
            var inflectorPath = dotNetLanguageModelName;
            var inflectionPredictionPath = dotNetLanguageModelName;
            // LanguageUtilities.ConformToDotNet turns name into a culture name that CultureInfo
            // accepts. An unknown culture makes the CultureInfo constructor throw.
            var cultureInfo = new CultureInfo(LanguageUtilities.ConformToDotNet(name));

            // The first delegate lowercases with the Norwegian culture's text rules.
            var tokenNormalizer = new ConcreteTokenNormalizer(
                word => cultureInfo.TextInfo.ToLower(word),
                word => word.Equals(CultureInfo.TextInfo.ToLower(word)));

            var lexiconDbPath = LanguageUtilities.GetStaticLanguageResourcePath(rootPath, staticResourcePath,
                "Lexicon.db3");
            // The callback registers a case-insensitive Unicode collation for this culture on the
            // lexicon database connection.
            var lexicon = new Lexicon(sqlitePlatform, lexiconDbPath, db =>
            {
                sqliteUnicode.EnableUnicodeNoCaseCollation(db, cultureInfo.Name);
            });

            // Reads "InflectorStrings-nb.json" and stores it under name, so a different name still
            // loads the "nb" file.
            _inflectorStrings[name] = LoadInflectorStrings(
                LanguageUtilities.GetStaticLanguageResourcePath(rootPath, inflectorPath,
                    $"InflectorStrings-{inflectorPath}.json"));

            // The lexicon doubles as the only contraction model.
            var contractionModelCollection = new ContractionModelCollection(new IContractionModel[] {lexicon});

            var tokenizer = new NorwegianTokenizer(cultureInfo);

            var posTaggerDbPath =
                LanguageUtilities.GetStaticLanguageResourcePath(rootPath, dotNetLanguageModelName, "PosTagger.db3");
            var posTagger = new PosTagger(posTaggerDbPath, sqlitePlatform);

            var keyboardKeyModifier = new KeyboardKeyModifier(cultureInfo);
            // Init receives all the components built above. The inflection predictor setup below
            // runs only after it returns.
            Init(name,
                cultureInfo,
                keyboardKeyModifier,
                tokenNormalizer,
                lexicon,
                contractionModelCollection,
                tokenizer,
                posTagger,
                wordPredictor,
                deepInflectionPredictorModelFactory);

            var iPredictionModelDbPath = LanguageUtilities.GetStaticLanguageResourcePath(
                rootPath, inflectionPredictionPath,
                "InflectionPrediction.db3");
            InitInflectionPredictor(iPredictionModelDbPath, sqlitePlatform);
        }

        protected override string LanguageTagName => "Norwegian";

        /// <summary>
        /// Returns a single group named "SPECIAL" with four inflectors in this order: genitive,
        /// quantity, definite/indefinite and gender.
        /// </summary>
        protected override IEnumerable<KeyValuePair<string, IEnumerable<IInflector>>> LoadSpecialInflectorGroups()
        {
            var quantityGroup = new List<IInflector>
            {
                new GenitiveInflector(this)
            };

            // Swaps singular and plural noun tags in both directions. JJU and JJN both map to JJP,
            // but JJP maps back only to JJU, so JJN changed to JJP comes back as JJU.
            var qtyInflector = new MappedInflector(
                this,
                "SPECIAL:QTY",
                "SPECIAL:QTY:INFLECTOR_DESCRIPTION",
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

            quantityGroup.Add(qtyInflector);

            // Toggles noun definiteness both ways and toggles JJS with JJSD. The JJU/JJN/JJP
            // entries behave as in the quantity inflector, with the same one-way return to JJU.
            var defIndInflector = new MappedInflector(
                this,
                "SPECIAL:DEFIND",
                "SPECIAL:DEFIND:INFLECTOR_DESCRIPTION",
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("NNIS",
                        "NNDS"),
                    new KeyValuePair<string, string>("NNIP", "NNDP"),
                    new KeyValuePair<string, string>("JJU", "JJP"),
                    new KeyValuePair<string, string>("JJN", "JJP"),
                    new KeyValuePair<string, string>("JJS",
                        "JJSD"),
                    new KeyValuePair<string, string>("NNDS",
                        "NNIS"),
                    new KeyValuePair<string, string>("NNDP", "NNIP"),
                    new KeyValuePair<string, string>("JJSD",
                        "JJS"),
                    new KeyValuePair<string, string>("JJP", "JJU")
                });

            quantityGroup.Add(defIndInflector);

            // Swaps the two adjective tags JJU and JJN in both directions.
            var genInflector = new MappedInflector(
                this,
                "SPECIAL:GEND",
                "SPECIAL:GEND:INFLECTOR_DESCRIPTION",
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("JJU", "JJN"),
                    new KeyValuePair<string, string>("JJN", "JJU")
                });

            quantityGroup.Add(genInflector);

            if (quantityGroup.Count == 0)
                yield break;
            yield return new KeyValuePair<string, IEnumerable<IInflector>>(
                "SPECIAL",
                quantityGroup);
        }
    }
}
