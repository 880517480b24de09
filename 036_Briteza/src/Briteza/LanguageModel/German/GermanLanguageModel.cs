/*
 * Builds a German language model by wiring a culture-aware token normalizer, a SQLite lexicon,
 * inflector strings, a chain of contraction models, a tokenizer and a part-of-speech tagger, then
 * passing them to the base Init. Three tables map tag strings to category names, and the TagMap
 * and PosTaggerPosClassNameMap overrides each pick one of them. Word sets for forms of "haben" and
 * "sein" are built from the lexicon on first read. To predict a token's part of speech, the model
 * tries an override map first, then the lexicon's lemmatizer, then compound splitting.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Impl;
using SQLite.Net.Interop;

namespace Briteza.LanguageModel.German
{
    public partial class GermanLanguageModel : Core.Impl.LanguageModel
    {
        /// <summary>
        /// Does no setup. A subclass that uses this constructor must call Init itself; otherwise
        /// _germanInflectionPredictor and _germanGrammarProcessors stay null, and the overrides
        /// that delegate to them throw NullReferenceException.
        /// </summary>
        protected GermanLanguageModel()
        {
        }

        /// <summary>
        /// The name parameter (default "de") sets the culture and the key for the inflector
        /// strings. The four resource tags are fixed to "de". For example, name "de-CH" would give
        /// that culture but still load the "de" lexicon, tagger and inflector files.
        /// </summary>
        public GermanLanguageModel(string rootPath, IWordPredictor wordPredictor, ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode, DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name = "de")
        {
            // Init takes the four tags separately, so a subclass calling the protected Init can
            // point each resource at a different language folder while reusing the rest of this
            // wiring.
            const string lexiconLanguageTagName = "de";
            const string inflectorStringsLanguageTagName = "de";
            const string posTaggerLanguageTagName = "de";
            const string inflectorPredictorLanguageTagName = "de";

            Init(rootPath, name, lexiconLanguageTagName, inflectorStringsLanguageTagName, posTaggerLanguageTagName, inflectorPredictorLanguageTagName, wordPredictor, sqlitePlatform, sqliteUnicode, deepInflectionPredictorModelFactory);
        }

        protected override string LanguageTagName => "German";

        /// <summary>
        /// Builds each component and then hands them all to the base Init in a single call at the
        /// end. The inflection predictor and grammar processors are created here with a reference
        /// to this model, before that base call runs.
        /// </summary>
        protected void Init(string rootPath, string name, string lexiconLanguage, string inflectorStringsLanguage, string posTaggerLanguage, string inflectorPredictorLanguage, IWordPredictor wordPredictor, ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode, DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory)
        {
            // The name is converted with ConformToDotNet before it reaches CultureInfo. The
            // CultureInfo constructor throws CultureNotFoundException for a name it does not
            // recognize, so a bad name fails here, before any resource is opened.
            var cultureInfo = new CultureInfo(name.ConformToDotNet());

            // The first delegate lower-cases with the model's culture, so "Haus" becomes "haus".
            // The second reports whether a word is unchanged by lower-casing: "haus" passes,
            // "Haus" does not.
            var tokenNormalizer = new ConcreteTokenNormalizer(word => cultureInfo.TextInfo.ToLower(word), word => word.Equals(CultureInfo.TextInfo.ToLower(word)));

            // The lexicon database file is always named "Lexicon.db3". Only the root path and the
            // lexicon tag change where it is found.
            var lexiconPath = LanguageUtilities.GetStaticLanguageResourcePath(rootPath, lexiconLanguage, "Lexicon.db3");
            // The callback receives the lexicon's database connection and registers a Unicode
            // case-insensitive collation for this culture's name on it.
            var lexicon = new Lexicon(sqlitePlatform, lexiconPath, db => sqliteUnicode.EnableUnicodeNoCaseCollation(db, cultureInfo.Name));

            // The file name embeds the inflector-strings tag, giving "InflectorStrings-de.json"
            // for "de". The loaded strings are stored under the model name, not the tag.
            _inflectorStrings[name] = LoadInflectorStrings(LanguageUtilities.GetStaticLanguageResourcePath(rootPath, inflectorStringsLanguage,
                $"InflectorStrings-{inflectorStringsLanguage}.json"));

            // The lexicon serves as the first contraction model itself. The compound and
            // verb-prefix models are built over that same lexicon instance, so all three read one
            // database.
            var contractionModel = new ContractionModelCollection(new IContractionModel[] { lexicon, new CompoundContractionModel(lexicon), new GermanHyphenContractionModel(), new GermanVerbPrefixContractionModel(lexicon) });

            var tokenizer = new GermanTokenizer(cultureInfo);

            // The tagger reads its own "PosTagger.db3", found through the tagger tag, and shares
            // the SQLite platform with the lexicon.
            var posTagger = new PosTagger(LanguageUtilities.GetStaticLanguageResourcePath(rootPath, posTaggerLanguage, "PosTagger.db3"), sqlitePlatform);

            // The predictor keeps a reference to this model. GetPredictedInflectors below depends
            // on this field, so it must be set before any prediction is requested.
            _germanInflectionPredictor = new GermanInflectionPredictor(this);

            // Supplies the German-specific processors that GetGrammarProcessors appends after the
            // base ones.
            _germanGrammarProcessors = new GermanGrammarProcessors(this);

            // Built from the same culture as the normalizer and tokenizer, together with
            // Modifier1Map.
            var keyboardKeyModifier = new KeyboardKeyModifier(cultureInfo, Modifier1Map);

            // The base Init receives every component built above, plus the original name and the
            // culture made from it.
            Init(name, cultureInfo, keyboardKeyModifier, tokenNormalizer, lexicon, contractionModel, tokenizer, posTagger, wordPredictor, deepInflectionPredictorModelFactory);
        }

        /// <summary>
        /// The three backing fields below start null and are filled on first read by the matching
        /// properties.
        /// </summary>
        private IWordSet _habenForms;
        private IWordSet _LM1SpecialSeinFollowers;
        private IWordSet _seinForms;
        /// <summary>
        /// The "??" assignment queries the lexicon only once. It collects every word form of the
        /// lemma "haben" tagged "VERB" and wraps them in a WordSet; later reads return the cached
        /// set.
        /// </summary>
        private IWordSet HabenForms => _habenForms ?? (_habenForms = new WordSet(Lexicon.GetAllWordForms("haben", "VERB")));
        /// <summary>
        /// Same caching pattern as HabenForms, for the forms of "sein" tagged "VERB".
        /// </summary>
        private IWordSet SeinForms => _seinForms ?? (_seinForms = new WordSet(Lexicon.GetAllWordForms("sein", "VERB")));
        /// <summary>
        /// Unlike the two sets above, this one is loaded as a named word set from the lexicon
        /// instead of being generated from a lemma, and is then wrapped in a WordSet.
        /// </summary>
        private IWordSet LM1SpecialSeinFollowers => _LM1SpecialSeinFollowers ?? (_LM1SpecialSeinFollowers = new WordSet(Lexicon.GetWordSet("LM1SpecialSeinFollowers")));

        private GermanGrammarProcessors _germanGrammarProcessors;
        private GermanInflectionPredictor _germanInflectionPredictor;

        /// <summary>
        /// Passes the preceding context and model key unchanged to the German inflection predictor.
        /// The model key defaults to 0.
        /// </summary>
        protected override IEnumerable<IInflector> GetPredictedInflectors(IReadOnlyList<ITaggedToken> precedingContextMorphemes, int modelKey = 0) => _germanInflectionPredictor.GetPredictedInflectors(precedingContextMorphemes, modelKey);
        /// <summary>
        /// Base processors come first and German ones after them. Concat is lazy, so the German
        /// list is enumerated only when the caller walks past the base items.
        /// </summary>
        protected override IEnumerable<GrammarProcessor> GetGrammarProcessors() => base.GetGrammarProcessors().Concat(_germanGrammarProcessors.GetGrammarProcessors());

        /// <summary>
        /// "VT" is in this list because ComplexPosTaggerPosClassNameMap sends "VVPP" to "VT". A
        /// past participle is therefore searched under its own category, not under "VERB".
        /// </summary>
        protected override IReadOnlyList<string> SymbolSearchPosCategoryNames { get; } = new List<string> { "ADJ", "VT", "ADV", "NOUN", "VERB" };

        /// <summary>
        /// Tag to lexicon category for symbol lookup: the complex map, which sends VVPP to VT.
        /// </summary>
        protected override IReadOnlyDictionary<string, string> TagMap => ComplexPosTaggerPosClassNameMap;

        /// <summary>
        /// The tagger's class names come from the HDT table, whose names ("ADJ", "ADV", "PREP")
        /// differ from those in the table TagMap uses ("ADJECTIVE", "ADVERB", "PREPOSITION").
        /// </summary>
        protected override IReadOnlyDictionary<string, string> PosTaggerPosClassNameMap => HdtPosTaggerPosClassNameMap;

        /// <summary>
        /// Keys are bare tags with no feature suffix, such as "NN" or "VVFIN". Each maps to a broad
        /// class, and articles fall under "OTHER".
        /// </summary>
        private IReadOnlyDictionary<string, string> SimplePosTaggerPosClassNameMap { get; } = new Dictionary<string, string>
        {
            {"$(", "OTHER"},
            {"$,", "OTHER"},
            {"$.", "OTHER"},
            {"ADJA", "ADJECTIVE"},
            {"ADJD", "ADJECTIVE"},
            {"ADV", "ADVERB"},
            {"APPO", "PREPOSITION"},
            {"APPR", "PREPOSITION"},
            {"APPRART", "PREPOSITION"},
            {"APZR", "PREPOSITION"},
            {"ART", "OTHER"},
            {"CARD", "OTHER"},
            {"FM", "OTHER"},
            {"ITJ", "OTHER"},
            {"KOKOM", "CONJUNCTION"},
            {"KON", "CONJUNCTION"},
            {"KOUI", "CONJUNCTION"},
            {"KOUS", "CONJUNCTION"},
            {"NE", "NOUN"},
            {"NN", "NOUN"},
            {"NNE", "NOUN"},
            {"PDAT", "PRONOUN"},
            {"PDS", "PRONOUN"},
            {"PIAT", "PRONOUN"},
            {"PIS", "PRONOUN"},
            {"PPER", "PRONOUN"},
            {"PPOSAT", "PRONOUN"},
            {"PPOSS", "PRONOUN"},
            {"PRELAT", "PRONOUN"},
            {"PRELS", "PRONOUN"},
            {"PRF", "PRONOUN"},
            {"PROAV", "ADVERB"},
            {"PTKA", "OTHER"},
            {"PTKANT", "OTHER"},
            {"PTKNEG", "OTHER"},
            {"PTKVZ", "OTHER"},
            {"PTKZU", "OTHER"},
            {"PWAT", "PRONOUN"},
            {"PWAV", "PRONOUN"},
            {"PWS", "PRONOUN"},
            {"TRUNC", "OTHER"},
            {"VAFIN", "VERB"},
            {"VAIMP", "VERB"},
            {"VAINF", "VERB"},
            {"VAPP", "VERB"},
            {"VMFIN", "VERB"},
            {"VMINF", "VERB"},
            {"VMPP", "VERB"},
            {"VVFIN", "VERB"},
            {"VVIMP", "VERB"},
            {"VVINF", "VERB"},
            {"VVIZU", "VERB"},
            {"VVPP", "VERB"},
            {"XY", "OTHER"}
        };

        /// <summary>
        /// Keys carry a colon and a feature suffix, for example "NN:S", "NN:P" and "NN:*", or
        /// "VVFIN:IP3S". In this dictionary "*" is an ordinary character of the key, so "NN:*" only
        /// matches that exact string. Articles map to "ARTICLE", and "VVPP" alone maps to "VT".
        /// </summary>
        private IReadOnlyDictionary<string, string> ComplexPosTaggerPosClassNameMap { get; } = new Dictionary<string, string>
        {
            {"$(", "OTHER"},
            {"$,", "OTHER"},
            {"$.", "OTHER"},
            {"ADJA:*", "ADJECTIVE"},
            {"ADJA:P", "ADJECTIVE"},
            {"ADJA:S", "ADJECTIVE"},
            {"ADJD", "ADJECTIVE"},
            {"ADV", "ADVERB"},
            {"APPO", "PREPOSITION"},
            {"APPR", "PREPOSITION"},
            {"APPRART:*", "PREPOSITION"},
            {"APPRART:S", "PREPOSITION"},
            {"APZR", "PREPOSITION"},
            {"ART:*", "ARTICLE"},
            {"ART:P", "ARTICLE"},
            {"ART:S", "ARTICLE"},
            {"CARD", "OTHER"},
            {"FM", "OTHER"},
            {"ITJ", "OTHER"},
            {"KOKOM", "CONJUNCTION"},
            {"KON", "CONJUNCTION"},
            {"KOUI", "CONJUNCTION"},
            {"KOUS", "CONJUNCTION"},
            {"NE:*", "NOUN"},
            {"NE:P", "NOUN"},
            {"NE:S", "NOUN"},
            {"NN:*", "NOUN"},
            {"NN:P", "NOUN"},
            {"NN:S", "NOUN"},
            {"PDAT:*", "PRONOUN"},
            {"PDAT:P", "PRONOUN"},
            {"PDAT:S", "PRONOUN"},
            {"PDS:*", "PRONOUN"},
            {"PDS:P", "PRONOUN"},
            {"PDS:S", "PRONOUN"},
            {"PIAT:*", "PRONOUN"},
            {"PIAT:P", "PRONOUN"},
            {"PIAT:S", "PRONOUN"},
            {"PIS:*", "PRONOUN"},
            {"PIS:P", "PRONOUN"},
            {"PIS:S", "PRONOUN"},
            {"PPER:1P", "PRONOUN"},
            {"PPER:1S", "PRONOUN"},
            {"PPER:2P", "PRONOUN"},
            {"PPER:2S", "PRONOUN"},
            {"PPER:3*", "PRONOUN"},
            {"PPER:3P", "PRONOUN"},
            {"PPER:3S", "PRONOUN"},
            {"PPOSAT:*", "PRONOUN"},
            {"PPOSAT:P", "PRONOUN"},
            {"PPOSAT:S", "PRONOUN"},
            {"PPOSS:P", "PRONOUN"},
            {"PPOSS:S", "PRONOUN"},
            {"PRELAT:*", "PRONOUN"},
            {"PRELAT:P", "PRONOUN"},
            {"PRELAT:S", "PRONOUN"},
            {"PRELS:P", "PRONOUN"},
            {"PRELS:S", "PRONOUN"},
            {"PRF:1P", "PRONOUN"},
            {"PRF:1S", "PRONOUN"},
            {"PRF:2P", "PRONOUN"},
            {"PRF:2S", "PRONOUN"},
            {"PRF:3*", "PRONOUN"},
            {"PRF:3P", "PRONOUN"},
            {"PRF:3S", "PRONOUN"},
            {"PROAV", "ADVERB"},
            {"PTKA", "OTHER"},
            {"PTKANT", "OTHER"},
            {"PTKNEG", "OTHER"},
            {"PTKVZ", "OTHER"},
            {"PTKZU", "OTHER"},
            {"PWAT:*", "PRONOUN"},
            {"PWAT:P", "PRONOUN"},
            {"PWAT:S", "PRONOUN"},
            {"PWAV", "PRONOUN"},
            {"PWS:*", "PRONOUN"},
            {"PWS:P", "PRONOUN"},
            {"PWS:S", "PRONOUN"},
            {"TRUNC", "OTHER"},
            {"VAFIN:IP1P", "VERB"},
            {"VAFIN:IP1S", "VERB"},
            {"VAFIN:IP2P", "VERB"},
            {"VAFIN:IP2S", "VERB"},
            {"VAFIN:IP3P", "VERB"},
            {"VAFIN:IP3S", "VERB"},
            {"VAFIN:IS1P", "VERB"},
            {"VAFIN:IS1S", "VERB"},
            {"VAFIN:IS2P", "VERB"},
            {"VAFIN:IS2S", "VERB"},
            {"VAFIN:IS3P", "VERB"},
            {"VAFIN:IS3S", "VERB"},
            {"VAFIN:SP1P", "VERB"},
            {"VAFIN:SP1S", "VERB"},
            {"VAFIN:SP2P", "VERB"},
            {"VAFIN:SP2S", "VERB"},
            {"VAFIN:SP3P", "VERB"},
            {"VAFIN:SP3S", "VERB"},
            {"VAFIN:SS1P", "VERB"},
            {"VAFIN:SS1S", "VERB"},
            {"VAFIN:SS2P", "VERB"},
            {"VAFIN:SS2S", "VERB"},
            {"VAFIN:SS3P", "VERB"},
            {"VAFIN:SS3S", "VERB"},
            {"VAIMP:M2P", "VERB"},
            {"VAIMP:M2S", "VERB"},
            {"VAINF", "VERB"},
            {"VAPP", "VERB"},
            {"VMFIN:IP1P", "VERB"},
            {"VMFIN:IP1S", "VERB"},
            {"VMFIN:IP2P", "VERB"},
            {"VMFIN:IP2S", "VERB"},
            {"VMFIN:IP3P", "VERB"},
            {"VMFIN:IP3S", "VERB"},
            {"VMFIN:IS1P", "VERB"},
            {"VMFIN:IS1S", "VERB"},
            {"VMFIN:IS2P", "VERB"},
            {"VMFIN:IS2S", "VERB"},
            {"VMFIN:IS3P", "VERB"},
            {"VMFIN:IS3S", "VERB"},
            {"VMFIN:SP1P", "VERB"},
            {"VMFIN:SP1S", "VERB"},
            {"VMFIN:SP2P", "VERB"},
            {"VMFIN:SP2S", "VERB"},
            {"VMFIN:SP3P", "VERB"},
            {"VMFIN:SP3S", "VERB"},
            {"VMFIN:SS1P", "VERB"},
            {"VMFIN:SS1S", "VERB"},
            {"VMFIN:SS2P", "VERB"},
            {"VMFIN:SS2S", "VERB"},
            {"VMFIN:SS3P", "VERB"},
            {"VMFIN:SS3S", "VERB"},
            {"VMINF", "VERB"},
            {"VMPP", "VERB"},
            {"VVFIN:IP1P", "VERB"},
            {"VVFIN:IP1S", "VERB"},
            {"VVFIN:IP2P", "VERB"},
            {"VVFIN:IP2S", "VERB"},
            {"VVFIN:IP3P", "VERB"},
            {"VVFIN:IP3S", "VERB"},
            {"VVFIN:IS1P", "VERB"},
            {"VVFIN:IS1S", "VERB"},
            {"VVFIN:IS2P", "VERB"},
            {"VVFIN:IS2S", "VERB"},
            {"VVFIN:IS3P", "VERB"},
            {"VVFIN:IS3S", "VERB"},
            {"VVFIN:SP1P", "VERB"},
            {"VVFIN:SP1S", "VERB"},
            {"VVFIN:SP2P", "VERB"},
            {"VVFIN:SP2S", "VERB"},
            {"VVFIN:SP3P", "VERB"},
            {"VVFIN:SP3S", "VERB"},
            {"VVFIN:SS1P", "VERB"},
            {"VVFIN:SS1S", "VERB"},
            {"VVFIN:SS2P", "VERB"},
            {"VVFIN:SS2S", "VERB"},
            {"VVFIN:SS3P", "VERB"},
            {"VVFIN:SS3S", "VERB"},
            {"VVIMP:M2P", "VERB"},
            {"VVIMP:M2S", "VERB"},
            {"VVINF", "VERB"},
            {"VVIZU", "VERB"},
            {"VVPP", "VT"},
            {"XY", "OTHER"}
        };

        /// <summary>
        /// Keys are exact tagged strings with no "*" entries, and this table adds "PIDAT" and the
        /// "CP" and "KP" verb codes. Imperatives are written "VVIMP:2S" here but "VVIMP:M2S" in the
        /// complex table, so a tag found in one table can miss in the other. Conjunctions map to
        /// "OTHER", and "VVPP" maps to "VERB".
        /// </summary>
        private IReadOnlyDictionary<string, string> HdtPosTaggerPosClassNameMap { get; } = new Dictionary<string, string>
        {
            {"$(", "OTHER"},
            {"$,", "OTHER"},
            {"$.", "OTHER"},
            {"ADJA", "ADJ"},
            {"ADJD", "ADJ"},
            {"ADV", "ADV"},
            {"APPO", "PREP"},
            {"APPR", "PREP"},
            {"APPRART", "PREP"},
            {"APZR", "PREP"},
            {"ART:P", "OTHER"},
            {"ART:S", "OTHER"},
            {"CARD", "OTHER"},
            {"FM", "OTHER"},
            {"ITJ", "OTHER"},
            {"KOKOM", "OTHER"},
            {"KON", "OTHER"},
            {"KOUI", "OTHER"},
            {"KOUS", "OTHER"},
            {"NE:P", "NOUN"},
            {"NE:S", "NOUN"},
            {"NN:P", "NOUN"},
            {"NN:S", "NOUN"},
            {"PDAT:P", "PRONOUN"},
            {"PDAT:S", "PRONOUN"},
            {"PDS:P", "PRONOUN"},
            {"PDS:S", "PRONOUN"},
            {"PIAT:P", "PRONOUN"},
            {"PIAT:S", "PRONOUN"},
            {"PIDAT:P", "PRONOUN"},
            {"PIDAT:S", "PRONOUN"},
            {"PIS:P", "PRONOUN"},
            {"PIS:S", "PRONOUN"},
            {"PPER:1P", "PRONOUN"},
            {"PPER:1S", "PRONOUN"},
            {"PPER:2P", "PRONOUN"},
            {"PPER:2S", "PRONOUN"},
            {"PPER:3P", "PRONOUN"},
            {"PPER:3S", "PRONOUN"},
            {"PPOSAT:P", "PRONOUN"},
            {"PPOSAT:S", "PRONOUN"},
            {"PPOSS:S", "PRONOUN"},
            {"PRELAT", "PRONOUN"},
            {"PRELS:P", "PRONOUN"},
            {"PRELS:S", "PRONOUN"},
            {"PRF:1P", "PRONOUN"},
            {"PRF:1S", "PRONOUN"},
            {"PRF:2P", "PRONOUN"},
            {"PRF:2S", "PRONOUN"},
            {"PRF:3P", "PRONOUN"},
            {"PROAV", "ADV"},
            {"PTKA", "OTHER"},
            {"PTKANT", "OTHER"},
            {"PTKNEG", "OTHER"},
            {"PTKVZ", "OTHER"},
            {"PTKZU", "OTHER"},
            {"PWAT:P", "PRONOUN"},
            {"PWAT:S", "PRONOUN"},
            {"PWAV", "PRONOUN"},
            {"PWS:P", "PRONOUN"},
            {"PWS:S", "PRONOUN"},
            {"TRUNC", "OTHER"},
            {"VAFIN:CP1P", "VERB"},
            {"VAFIN:CP1S", "VERB"},
            {"VAFIN:CP2S", "VERB"},
            {"VAFIN:CP3P", "VERB"},
            {"VAFIN:CP3S", "VERB"},
            {"VAFIN:IP1P", "VERB"},
            {"VAFIN:IP1S", "VERB"},
            {"VAFIN:IP2P", "VERB"},
            {"VAFIN:IP2S", "VERB"},
            {"VAFIN:IP3P", "VERB"},
            {"VAFIN:IP3S", "VERB"},
            {"VAFIN:IS1P", "VERB"},
            {"VAFIN:IS1S", "VERB"},
            {"VAFIN:IS2P", "VERB"},
            {"VAFIN:IS3P", "VERB"},
            {"VAFIN:IS3S", "VERB"},
            {"VAFIN:KP1P", "VERB"},
            {"VAFIN:KP1S", "VERB"},
            {"VAFIN:KP2S", "VERB"},
            {"VAFIN:KP3P", "VERB"},
            {"VAFIN:KP3S", "VERB"},
            {"VAIMP:2P", "VERB"},
            {"VAIMP:2S", "VERB"},
            {"VAINF", "VERB"},
            {"VAPP", "VERB"},
            {"VMFIN:CP1P", "VERB"},
            {"VMFIN:CP1S", "VERB"},
            {"VMFIN:CP2S", "VERB"},
            {"VMFIN:CP3P", "VERB"},
            {"VMFIN:CP3S", "VERB"},
            {"VMFIN:IP1P", "VERB"},
            {"VMFIN:IP1S", "VERB"},
            {"VMFIN:IP2P", "VERB"},
            {"VMFIN:IP2S", "VERB"},
            {"VMFIN:IP3P", "VERB"},
            {"VMFIN:IP3S", "VERB"},
            {"VMFIN:IS1P", "VERB"},
            {"VMFIN:IS1S", "VERB"},
            {"VMFIN:IS2P", "VERB"},
            {"VMFIN:IS3P", "VERB"},
            {"VMFIN:IS3S", "VERB"},
            {"VMFIN:KP1P", "VERB"},
            {"VMFIN:KP1S", "VERB"},
            {"VMFIN:KP2P", "VERB"},
            {"VMFIN:KP2S", "VERB"},
            {"VMFIN:KP3P", "VERB"},
            {"VMFIN:KP3S", "VERB"},
            {"VMPP", "VERB"},
            {"VVFIN:CP1P", "VERB"},
            {"VVFIN:CP1S", "VERB"},
            {"VVFIN:CP2P", "VERB"},
            {"VVFIN:CP3P", "VERB"},
            {"VVFIN:CP3S", "VERB"},
            {"VVFIN:IP1P", "VERB"},
            {"VVFIN:IP1S", "VERB"},
            {"VVFIN:IP2P", "VERB"},
            {"VVFIN:IP2S", "VERB"},
            {"VVFIN:IP3P", "VERB"},
            {"VVFIN:IP3S", "VERB"},
            {"VVFIN:IS1P", "VERB"},
            {"VVFIN:IS1S", "VERB"},
            {"VVFIN:IS2P", "VERB"},
            {"VVFIN:IS3P", "VERB"},
            {"VVFIN:IS3S", "VERB"},
            {"VVFIN:KP1P", "VERB"},
            {"VVFIN:KP1S", "VERB"},
            {"VVFIN:KP3P", "VERB"},
            {"VVFIN:KP3S", "VERB"},
            {"VVIMP:2P", "VERB"},
            {"VVIMP:2S", "VERB"},
            {"VVINF", "VERB"},
            {"VVIZU", "VERB"},
            {"VVPP", "VERB"},
            {"XY", "VERB"}
        };

        /// <summary>
        /// Uses only the token at index; the rest of the sentence is ignored. The index is not
        /// range-checked here. Each source is tried in turn, and the first non-empty result is
        /// returned.
        /// </summary>
        public override string GetPredictedPartOfSpeechForTokenAtIndex(IReadOnlyList<IWordToken> sentenceTokens, int index)
        {
            // A WordToken is looked up by its KeyText. Any other token type, or a WordToken whose
            // KeyText is null, falls back to Text.
            var key = (sentenceTokens[index] as WordToken)?.KeyText ?? sentenceTokens[index].Text;

            // The override map wins over every other source, so adding an entry there changes the
            // result even for words the lexicon knows.
            if (PredictedTagOverrideMap.TryGetValue(key, out var predictedTag))
            {
                return predictedTag;
            }

            // Only the second item of the first lemmatization result is used. An empty result
            // sequence gives null, which is turned into an empty string.
            var lemmaInfo = Lexicon.Lemmatize(key).FirstOrDefault()?.Item2 ?? string.Empty;
            if (!string.IsNullOrEmpty(lemmaInfo))
            {
                return lemmaInfo;
            }

            // Runs only when the lexicon gave nothing. The POS of the first part returned by
            // compound splitting is used, with null turned into an empty string.
            var posInfo = GermanTokenizer.TrySeparateCompoundedWords(key).FirstOrDefault().POS ?? string.Empty;
            if (!string.IsNullOrEmpty(posInfo))
            {
                return posInfo;
            }

            // An empty string means no source produced a prediction.
            return string.Empty;
        }
    }
}
