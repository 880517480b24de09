/*
 * Chooses a word predictor for a language tag. Supported tags are language and region codes joined
 * by an underscore, and a bare language code maps to one default region. CreateWordPredictor
 * resolves the tag through the base class. It then builds a dedicated predictor for Chinese and
 * Japanese, a generic one for any other supported tag, and a shared stub for anything unsupported.
 */
using System;
using System.Collections.Generic;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Services.Impl
{
    public class SwiftKeyResourceMap : LanguageResourceMap
    {
        /// <summary>
        /// Tags that need a dedicated predictor type. Each type is built by reflection, so it needs
        /// a public constructor taking the static path, the dynamic path and the language tag as
        /// three strings, in that order.
        /// </summary>
        private readonly Dictionary<string, Type> _swiftKeyTypeMap = new Dictionary<string, Type>
        {
            {"zh_CN", typeof(ChineseSwiftKeyWordPredictor)},
            {"ja_JP", typeof(JapaneseSwiftKeyWordPredictor)}
        };

        /// <summary>
        /// Several languages list more than one region, such as en_GB and en_US or pt_BR and pt_PT;
        /// each is its own supported tag.
        /// </summary>
        protected override HashSet<string> SupportedLanguagesHashSet { get; set; } = new HashSet<string>
        {
            "ar_SA",
            "bg_BG",
            "ca_ES",
            "cs_CZ",
            "da_DK",
            "de_DE",
            "en_GB",
            "en_US",
            "es_ES",
            "es_LA",
            "es_US",
            "eu_ES",
            "fi_FI",
            "fr_CA",
            "fr_FR",
            "ga_IE",
            "he_IL",
            "hi_IN",
            "hr_HR",
            "hu_HU",
            "is_IS",
            "it_IT",
            "ja_JP",
            "lt_LT",
            "lv_LV",
            "nb_NO",
            "nl_NL",
            "pl_PL",
            "pt_BR",
            "pt_PT",
            "ro_RO",
            "ru_RU",
            "sl_SI",
            "sv_SE",
            "tr_TR",
            "uk_UA",
            "zh_CN"
        };

        /// <summary>
        /// Default region for a bare language code, for example "es" maps to es_LA rather than
        /// es_ES, and "pt" to pt_BR. Every value here is also in the supported set.
        /// </summary>
        protected override IReadOnlyDictionary<string, string> CultureInvariantMap { get; set; } =
            new Dictionary<string, string>
            {
                {"ar", "ar_SA"},
                {"bg", "bg_BG"},
                {"ca", "ca_ES"},
                {"cs", "cs_CZ"},
                {"da", "da_DK"},
                {"de", "de_DE"},
                {"en", "en_US"},
                {"es", "es_LA"},
                {"eu", "eu_ES"},
                {"fi", "fi_FI"},
                {"fr", "fr_FR"},
                {"ga", "ga_IE"},
                {"he", "he_IL"},
                {"hi", "hi_IN"},
                {"hr", "hr_HR"},
                {"hu", "hu_HU"},
                {"is", "is_IS"},
                {"it", "it_IT"},
                {"ja", "ja_JP"},
                {"lt", "lt_LT"},
                {"lv", "lv_LV"},
                {"nb", "nb_NO"},
                {"nl", "nl_NL"},
                {"pl", "pl_PL"},
                {"pt", "pt_BR"},
                {"ro", "ro_RO"},
                {"ru", "ru_RU"},
                {"sl", "sl_SI"},
                {"sv", "sv_SE"},
                {"tr", "tr_TR"},
                {"uk", "uk_UA"},
                {"zh", "zh_CN"}
            };

        /// <summary>
        /// One stub instance is shared by all maps and returned for every unsupported language.
        /// </summary>
        private static readonly IWordPredictor StubWordPredictor = new StubWordPredictor();

        /// <summary>
        ///     Create a SwiftKey word predictor instance that responds to the supplied language
        /// </summary>
        /// <param name="language">Language tag for which predictor instance should respond to - no other</param>
        /// <param name="staticSwiftKeyModelsDirectoryPath">Path pointing to the root directory of all SwiftKey static models</param>
        /// <param name="dynamicSwiftKeyModelsDirectoryPath">Path pointing to the root directory of all SwiftKey dynamic models</param>
        /// <returns>A SwiftKey word predictor, or a stub predictor if the language is not supported</returns>
        public IWordPredictor CreateWordPredictor(string language, string staticSwiftKeyModelsDirectoryPath,
            string dynamicSwiftKeyModelsDirectoryPath)
        {
            // A null result from the base lookup means the tag cannot be served.
            var supportedLanguage = GetSupportedLanguage(language);
            if (supportedLanguage == null)
            {
                return StubWordPredictor;
            }

            // Dedicated types get the same three arguments as the generic predictor; a supported
            // tag not in the type map, such as de_DE, gets GenericSwiftKeyWordPredictor.
            return _swiftKeyTypeMap.TryGetValue(supportedLanguage, out var type)
                ? (IWordPredictor) Activator.CreateInstance(type, staticSwiftKeyModelsDirectoryPath,
                    dynamicSwiftKeyModelsDirectoryPath, supportedLanguage)
                : new GenericSwiftKeyWordPredictor(staticSwiftKeyModelsDirectoryPath, dynamicSwiftKeyModelsDirectoryPath,
                    supportedLanguage);
        }
    }
}
