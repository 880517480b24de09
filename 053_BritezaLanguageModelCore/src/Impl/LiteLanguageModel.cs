/*
 * Sets up a minimal language model for one culture. It builds a lower-casing token normalizer,
 * opens the read-only lexicon database, loads the inflector strings, and chooses a contraction
 * model, a tokenizer and a placeholder part-of-speech tagger. It then hands all of these to Init.
 * Every tag from the placeholder tagger maps to the single category OTHER, and inflection is
 * reported as unsupported.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SQLite.Net;
using SQLite.Net.Interop;

using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Impl.Stubs;

namespace Briteza.LanguageModel.Core.Impl
{
    /// <summary>
    /// Abstract implementation of a language model with a bare-bones stubbed implementation.
    /// </summary>
    public abstract class LiteLanguageModel : LanguageModel
    {
        protected override IReadOnlyDictionary<string, string> TagMap { get; } = new Dictionary<string, string>();

        protected override IReadOnlyList<string> SymbolSearchPosCategoryNames { get; } = new List<string>() { "OTHER" };

        /// <summary>
        /// The placeholder tagger's unknown tag is the only key, so every token lands in OTHER,
        /// which is also the only symbol-search category.
        /// </summary>
        protected override IReadOnlyDictionary<string, string> PosTaggerPosClassNameMap { get; } =
            new Dictionary<string, string>() { {StubPosTagger.UnkownTag, "OTHER"} };

        protected LiteLanguageModel(string rootPath,
            IWordPredictor wordPredictor, ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode,
            string name, string resourceName, DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, ITokenizer tokenizer = null, 
            bool useEnglishLexicon = false, bool normalizeText = false)
        {
            var cultureInfo = new CultureInfo(name.ConformToDotNet());

            // With normalizeText, words are also brought to composed Unicode form (NFC), so that
            // accented letters typed as base letter and combining mark match the lexicon.
            var tokenNormalizer = new ConcreteTokenNormalizer(word => cultureInfo.TextInfo.ToLower(normalizeText ? word.Normalize(NormalizationForm.FormC) : word),
                word => word.Equals(CultureInfo.TextInfo.ToLower(normalizeText ? word.Normalize(NormalizationForm.FormC) : word)));

            // Under useEnglishLexicon only the lexicon switches to the en_US resources; the
            // inflector strings below still come from resourceName.
            var lexiconPath = LanguageUtilities.GetStaticLanguageResourcePath(rootPath, useEnglishLexicon ? "en_US" : resourceName, "Lexicon.db3");
            // The connection callback registers a case-insensitive Unicode collation for this
            // culture's name on the read-only lexicon database.
            var lexicon = new Lexicon(sqlitePlatform, lexiconPath, db => sqliteUnicode.EnableUnicodeNoCaseCollation(db, cultureInfo.Name), SQLiteOpenFlags.ReadOnly);

            // The strings are stored under the model name, not under resourceName.
            _inflectorStrings[name] = LoadInflectorStrings(LanguageUtilities.GetStaticLanguageResourcePath(rootPath, resourceName, "InflectorStrings-" + resourceName + ".json"));
            // With the English lexicon, the contraction model is built without a lexicon.
            IContractionModel contractionModel = useEnglishLexicon ? new ContractionModelCollection() : new ContractionModelCollection(lexicon);
            if (tokenizer == null)
                tokenizer = new StubTokenizer(cultureInfo);
            var posTagger = new StubPosTagger();
            var keyModifier = new KeyboardKeyModifier(cultureInfo, null, null);

            // Init runs last, once every component passed to it exists.
            Init(name, cultureInfo, keyModifier, tokenNormalizer, lexicon, contractionModel, tokenizer, posTagger,
                wordPredictor, deepInflectionPredictorModelFactory);
        }

        public override bool SupportsInflection => false;
    }
}
