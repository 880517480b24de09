/*
 * Answers language questions by combining two static resource maps: LanguageModelResourceMap
 * builds language models and reports per-language features, and SwiftKeyResourceMap builds word
 * predictors. FactoryLanguageModel first gets a word predictor for the requested language. It then
 * passes that predictor, together with the app root directory and the SQLite services resolved
 * from CoreIoc, to the language-model map. GetAllLanguages reports, for each code in a fixed list,
 * which of the two maps supports it.
 */
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Ioc;
using SQLite.Net.Interop;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Impl;
using Briteza.LanguageModel.TFInflectionPredictor;
using IOPath = System.IO.Path;

namespace Snap.Core.Services.Impl
{
    public class LanguageService : ILanguageService
    {
        /// <summary>
        /// Resolved when the service is constructed, so CoreIoc must be set up before any instance
        /// is created.
        /// </summary>
        private readonly IAppPaths _appPaths = CoreIoc.Provider.Resolve<IAppPaths>();

        /// <summary>
        /// Gets a <see cref="LanguageModelResourceMap"/> for language model resources.
        /// This is the <see cref="ILanguageService"/>'s resource map for language models.
        /// </summary>
        private static readonly LanguageModelResourceMap LanguageModelResourceMap = 
            new LanguageModelResourceMap();

        /// <summary>
        /// Static, so all instances share one map.
        /// </summary>
        private static readonly SwiftKeyResourceMap SwiftKeyResourceMap = new SwiftKeyResourceMap();

        public ILanguageModel FactoryLanguageModel(
            string requestedLanguage,
            string staticSwiftKeyModelsDirectoryPath,
            string dynamicSwiftKeyModelsDirectoryPath)
        {
            var wordPredictor = GetWordPredictor(
                requestedLanguage, 
                staticSwiftKeyModelsDirectoryPath, 
                dynamicSwiftKeyModelsDirectoryPath);
            return LanguageModelResourceMap.CreateLanguageModel(
                _appPaths.AppRootDir, 
                requestedLanguage, 
                wordPredictor,
                CoreIoc.Provider.Resolve<ISQLitePlatform>(),
                CoreIoc.Provider.Resolve<ISqliteUnicode>(),
                DeepInflectionPredictorFactory.FactoryDeepInflectionPredictorModel);
        }

        /// <summary>
        /// The codes mix underscore and hyphen forms, such as de-DE and de-CH. Each code is passed
        /// to both maps' IsLanguageSupported as written.
        /// </summary>
        private static readonly HashSet<string> AllLanguageCodes = new HashSet<string>
        {
            "en_US", "en_GB", "en_CA", "en_AU", "ar_SA", "bg_BG", "ca_ES", "cs_CZ", "da_DK", "de-DE", "de-CH", "es_ES", "es_MX",
            "es_US", "eu_ES", "fi_FI", "fr_CA", "fr_FR", "ga_IE", "he_IL", "ja_JP", "lt_LT", "lv_LV", "hr_HR", "hu_HU", "is_IS",
            "it_IT", "nb_NO", "nl_NL", "pl_PL", "pt_BR", "pt_PT", "ro_RO", "ru_RU", "sl_SI", "sv_SE", "tr_TR", "uk_UA", "zh_Hans" 
        };

        /// <summary>
        /// The Select is lazy and reruns on every enumeration, building one flag set per code. For
        /// example, a code both maps support gets LanguageModel | SwiftKey, and one neither
        /// supports gets None.
        /// </summary>
        public IEnumerable<LanguageInfo> GetAllLanguages() => AllLanguageCodes.Select(lc =>
        {
            var support = LanguageSupport.None;

            if (LanguageModelResourceMap.IsLanguageSupported(lc))
                support |= LanguageSupport.LanguageModel;

            if (SwiftKeyResourceMap.IsLanguageSupported(lc))
                support |= LanguageSupport.SwiftKey;

            return new LanguageInfo(lc, support);
        });

        /// <summary>
        /// The neutral pseudo-language is always reported with full support.
        /// </summary>
        public LanguageInfo GetNeutralLanguageInfo() => 
            new LanguageInfo(NeutralLanguageModel.NeutralLanguageModelName, LanguageSupport.All);

        public bool LanguageSupportsAutomorphing(string languageCode) =>
            LanguageModelResourceMap.LanguageSupportsAutomorphing(languageCode);

        public bool LanguageSupportsFormingContractions(string languageCode) =>
            LanguageModelResourceMap.LanguageSupportsFormingContractions(languageCode);

        public int GetPreferredAutomorphModel(string languageCode) => 
            LanguageModelResourceMap.GetPreferredAutomorphModel(languageCode);

        public IWordPredictor GetWordPredictor(
            string language,
            string staticSwiftKeyModelsDirectoryPath,
            string dynamicSwiftKeyModelsDirectoryPath)
            => SwiftKeyResourceMap.CreateWordPredictor(language, staticSwiftKeyModelsDirectoryPath, 
                dynamicSwiftKeyModelsDirectoryPath);

        /// <summary>
        /// Combine with a single argument returns that path, so this is simply the app root
        /// directory.
        /// </summary>
        public string LanguageResourceRootPath() => IOPath.Combine(_appPaths.AppRootDir);
    }
}
