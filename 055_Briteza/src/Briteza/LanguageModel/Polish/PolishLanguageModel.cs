/*
 * Builds the Polish language model: the constructor loads the lexicon and inflector strings from
 * the "pl" resource directory under rootPath. It also creates a tokenizer, normalizer, stub tagger
 * and key modifier, then hands them all to the base Init.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SQLite.Net.Interop;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Impl;
using Briteza.LanguageModel.Core.Impl.Stubs;

namespace Briteza.LanguageModel.Polish
{
    public class PolishLanguageModel : Briteza.LanguageModel.Core.Impl.LanguageModel
    {
        /// <summary>
        /// Left empty, so this model has no tag mappings.
        /// </summary>
        protected override IReadOnlyDictionary<string, string> TagMap { get; } = new Dictionary<string, string>();

        protected override IReadOnlyList<string> SymbolSearchPosCategoryNames { get; } = new List<string>()
        {
            "NOUN", "VERB", "PRONOUN", "ADJ", "DET"
        };

        protected override IReadOnlyDictionary<string, string> PosTaggerPosClassNameMap { get; } =
            new Dictionary<string, string>();

        public PolishLanguageModel(string rootPath, IWordPredictor wordPredictor,
            ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode,
            DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name = "pl")
        {
            var resourcesDirName = "pl";
            var culture = new CultureInfo(LanguageUtilities.ConformToDotNet(name));
            // Lowercases words with the culture built from name; the second lambda treats a word
            // as normalized when it already equals its lowercase form.
            var tokenNormalizer = new ConcreteTokenNormalizer(
                word => culture.TextInfo.ToLower(word),
                word => word.Equals(base.CultureInfo.TextInfo.ToLower(word)));
            var lexiconPath = LanguageUtilities.GetStaticLanguageResourcePath(
                rootPath,
                resourcesDirName,
                "Lexicon.db3");
            // The database is opened read-only, and the callback adds a Unicode no-case collation
            // for culture.Name on the connection.
            var lexicon = new Lexicon(
                sqlitePlatform,
                lexiconPath,
                db => { sqliteUnicode.EnableUnicodeNoCaseCollation(db, culture.Name); },
                SQLite.Net.Interop.SQLiteOpenFlags.ReadOnly);
            var inflectorStringsDirName = "pl";
            // The file name is always InflectorStrings-pl.json, but it is stored under name, so a
            // name such as "pl-PL" still gets the Polish strings.
            _inflectorStrings[name] = LoadInflectorStrings(
                LanguageUtilities.GetStaticLanguageResourcePath(
                    rootPath,
                    inflectorStringsDirName,
                    "InflectorStrings-" + inflectorStringsDirName + ".json"));
            // The lexicon is the only contraction source.
            var contractionModel = new ContractionModelCollection(new IContractionModel[] { lexicon });
            var tokenizer = new PolishTokenizer(culture);
            var posTagger = new StubPosTagger();
            var keyboardKeyModifier = new KeyboardKeyModifier(culture, null, null);
            // Called last, once every component exists.
            Init(name, culture, keyboardKeyModifier, tokenNormalizer, lexicon,
                contractionModel, tokenizer, posTagger, wordPredictor,
                deepInflectionPredictorModelFactory);
        }

        public override bool SupportsInflection { get { return true; } }

        protected override string LanguageTagName { get { return "Polish"; } }
    }
}
