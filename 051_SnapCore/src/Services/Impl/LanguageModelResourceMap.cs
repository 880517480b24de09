/*
 * Maps language codes to the language model type that serves them, and answers per-language
 * feature questions. The overridden DefaultLanguage, SupportedLanguagesHashSet and
 * CultureInvariantMap feed the base class's GetSupportedLanguageOrDefault. CreateLanguageModel
 * takes the code that lookup returns and instantiates the matching type from _languageModelTypeMap
 * by reflection. The automorph checks work only on the bare language part of a code, the text
 * before the first '_' after LanguageUtilities.ConformToIso. Adding a language means adding its
 * code to both the supported set and the type map, because CreateLanguageModel indexes the type
 * map directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using SQLite.Net.Interop;
using Briteza.LanguageModel.Basque;
using Briteza.LanguageModel.English;
using Briteza.LanguageModel.Spanish;
using Briteza.LanguageModel.Norwegian;
using Briteza.LanguageModel.Swedish;
using Briteza.LanguageModel.German;
using Briteza.LanguageModel.French;
using Briteza.LanguageModel.Dutch;
using Briteza.LanguageModel.Danish;
using Briteza.LanguageModel.Polish;
using Briteza.LanguageModel.SimplifiedChinese;
using Briteza.LanguageModel.Portuguese;
using Briteza.LanguageModel.Italian;
using Briteza.LanguageModel.Czech;
using Briteza.LanguageModel.Arabic;
using Briteza.LanguageModel.Icelandic;
using Briteza.LanguageModel.Japanese;
using Briteza.LanguageModel.Bulgarian;
using Briteza.LanguageModel.Lithuanian;
using Briteza.LanguageModel.Finnish;
using Briteza.LanguageModel.Hebrew;
using Briteza.LanguageModel.Turkish;
using Briteza.LanguageModel.Catalan;
using Briteza.LanguageModel.Latvian;
using Briteza.LanguageModel.Croatian;
using Briteza.LanguageModel.Irish;
using Briteza.LanguageModel.Slovenian;
using Briteza.LanguageModel.Ukrainian;
using Briteza.LanguageModel.Korean;
using Briteza.LanguageModel.Russian;
using Briteza.LanguageModel.Hungarian;
using Briteza.LanguageModel.Vietnamese;

namespace Snap.Core.Services.Impl
{
    public class LanguageModelResourceMap : LanguageResourceMap
    {
        /// <summary>
        /// CreateLanguageModel indexes _languageModelTypeMap with whatever code
        /// GetSupportedLanguageOrDefault returns, so this value must stay a key of that map.
        /// </summary>
        public override string DefaultLanguage { get; set; } = "en_US";

        /// <summary>
        /// Holds full codes, regional variants included. The set has 38 entries, exactly the keys
        /// of _languageModelTypeMap, so each code accepted here has a type to instantiate.
        /// </summary>
        protected override HashSet<string> SupportedLanguagesHashSet { get; set; } = new HashSet<string>
        {
            "en_US",
            "en_GB",
            "en_AU",
            "en_NZ",
            "es_US",
            "es_ES",
            "nb",
            "da",
            "sv",
            "de",
            "de_CH",
            "fr",
            "nl",
            "pl",
            "zh_Hans",
            "pt_BR",
            "pt_PT",
            "it",
            "cs",
            "ar",
            "is",
            "ja",
            "fi",
            "he",
            "tr",
            "bg",
            "lt",
            "eu",
            "ca",
            "lv",
            "hr",
            "ga",
            "sl",
            "uk",
            "ko",
            "ru",
            "hu",
            "vi"
        };

        /// <summary>
        /// Maps a bare two-letter code to one full supported code, for example "pt" to "pt_BR",
        /// "es" to "es_US" and "en" to "en_US". Every value is a member of
        /// SupportedLanguagesHashSet. Regional variants such as en_GB, es_ES, pt_PT and de_CH are
        /// never targets here.
        /// </summary>
        protected override IReadOnlyDictionary<string, string> CultureInvariantMap { get; set; } = new Dictionary<string, string>()
        {
            ["en"] = "en_US",
            ["es"] = "es_US",
            ["nb"] = "nb",
            ["de"] = "de",
            ["sv"] = "sv",
            ["fr"] = "fr",
            ["nl"] = "nl",
            ["da"] = "da",
            ["pl"] = "pl",
            ["zh"] = "zh_Hans",
            ["pt"] = "pt_BR",
            ["it"] = "it",
            ["cs"] = "cs",
            ["ar"] = "ar",
            ["is"] = "is",
            ["ja"] = "ja",
            ["fi"] = "fi",
            ["he"] = "he",
            ["tr"] = "tr",
            ["bg"] = "bg",
            ["lt"] = "lt",
            ["eu"] = "eu",
            ["ca"] = "ca",
            ["lv"] = "lv",
            ["hr"] = "hr",
            ["ga"] = "ga",
            ["sl"] = "sl",
            ["uk"] = "uk",
            ["ko"] = "ko",
            ["ru"] = "ru",
            ["hu"] = "hu",
            ["vi"] = "vi",
        };

        /// <summary>
        /// Each type listed must have a public constructor taking (string, IWordPredictor,
        /// ISQLitePlatform, ISqliteUnicode, DeepInflectionPredictorModelFactory, string) in that
        /// order. If one doesn't, Activator.CreateInstance in CreateLanguageModel throws
        /// MissingMethodException.
        /// </summary>
        private readonly Dictionary<string, Type> _languageModelTypeMap = new Dictionary<string, Type>
        {
            { "en_US", typeof(UsEnglishLanguageModel) },
            { "en_GB", typeof(UkEnglishLanguageModel) },
            { "en_AU", typeof(AustralianEnglishLanguageModel) },
            { "en_NZ", typeof(NewZealandEnglishLanguageModel) },
            { "es_US", typeof(UsSpanishLanguageModel) },
            { "es_ES", typeof(CastilianSpanishLanguageModel) },
            { "nb", typeof(NorwegianLanguageModel) },
            { "sv", typeof(SwedishLanguageModel) },
            { "de", typeof(GermanLanguageModel) },
            { "de_CH", typeof(SwissGermanLanguageModel) },
            { "fr", typeof(FrenchLanguageModel) },
            { "nl", typeof(DutchLanguageModel) },
            { "da", typeof(DanishLanguageModel) },
            { "pl", typeof(PolishLanguageModel) },
            { "zh_Hans", typeof(SimplifiedChineseLanguageModel) },
            { "pt_BR", typeof(BrazilianPortugueseLanguageModel) },
            { "pt_PT", typeof(BrazilianPortugueseLanguageModel) },
            { "it", typeof(ItalianLanguageModel) },
            { "cs", typeof(CzechLanguageModel) },
            { "ar", typeof(ArabicLanguageModel) },
            { "is", typeof(IcelandicLanguageModel) },
            { "ja", typeof(JapaneseLanguageModel) },
            { "fi", typeof(FinnishLanguageModel) },
            { "he", typeof(HebrewLanguageModel) },
            { "tr", typeof(TurkishLanguageModel) },
            { "bg", typeof(BulgarianLanguageModel) },
            { "lt", typeof(LithuanianLanguageModel) },
            { "eu", typeof(BasqueLanguageModel) },
            { "ca", typeof(CatalanLanguageModel) },
            { "lv", typeof(LatvianLanguageModel) },
            { "hr", typeof(CroatianLanguageModel) },
            { "ga", typeof(IrishLanguageModel) },
            { "sl", typeof(SlovenianLanguageModel) },
            { "uk", typeof(UkrainianLanguageModel) },
            { "ko", typeof(KoreanLanguageModel) },
            { "ru", typeof(RussianLanguageModel) },
            { "hu", typeof(HungarianLanguageModel) },
            { "vi", typeof(VietnameseLanguageModel) },
        };

        /// <summary>
        /// Holds bare codes only. They are compared against the part of a code before the first
        /// '_', so a regional code such as "de_CH" qualifies through "de".
        /// </summary>
        private static readonly HashSet<string> _automorphingSupportedLanguages = new HashSet<string>
        {
            "en",
            "es",
            "nb",
            "de",
            "sv",
            "fr",
            "nl",
            "da"
        };

        public ILanguageModel CreateLanguageModel(string rootPath, string language, IWordPredictor wordPredictor,
            ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode, DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory)
        {
            // The dictionary indexer throws KeyNotFoundException if the resolved code isn't a key.
            // The last constructor argument is the caller's original language string, not the
            // resolved key, so an input such as "en" reaches the model as "en" while the chosen
            // type is the one for the resolved code.
            return (ILanguageModel)Activator.CreateInstance(_languageModelTypeMap[GetSupportedLanguageOrDefault(language)], rootPath, wordPredictor, sqlitePlatform, sqliteUnicode, deepInflectionPredictorModelFactory, language);
        }

        public bool LanguageSupportsAutomorphing(string languageCode)
        {
            // For example, if ConformToIso yields "es_US", splitting on '_' gives "es", which is
            // in the set, so the result is true. A result of "ja" gives false.
            var isoCode = LanguageUtilities.ConformToIso(languageCode).Split('_').FirstOrDefault();
            return _automorphingSupportedLanguages.Contains(isoCode);
        }

        public bool LanguageSupportsFormingContractions(string languageCode)
        {
            // Returns true for every code, including codes that are not supported.
            return true;
        }

        public int GetPreferredAutomorphModel(string languageCode)
        {
            var sentence = LanguageUtilities.ConformToIso(languageCode).Split('_').FirstOrDefault();
            // Compares case-insensitively. A prefix of "en" (from en_US, en_GB, en_AU, en_NZ)
            // returns 1, and any other language, such as "de" from "de_CH", returns 0.
            return string.Equals(sentence, "en", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
        }
    }
}
