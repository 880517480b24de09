using System.Collections.Generic;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Services
{
    /// <summary>
    /// Builds language models and answers capability questions for each language; every query is
    /// keyed by a language code string, so callers must pass the same code form to each method.
    /// </summary>
    public interface ILanguageService
    {
        /// <summary>
        /// Factories the language model.
        /// </summary>
        /// <param name="requestedLanguage">The requested language.</param>
        /// <param name="staticSwiftKeyModelsDirectoryPath">Folder where SwiftKey installs downloadable static language models</param>
        /// <param name="dynamicSwiftKeyModelsDirectoryPath">Folder where SwiftKey writes dynamic language models (learned words)</param>
        /// <returns></returns>
        ILanguageModel FactoryLanguageModel(string requestedLanguage, string staticSwiftKeyModelsDirectoryPath, string dynamicSwiftKeyModelsDirectoryPath);
        /// <summary>
        /// Gets all languages.
        /// </summary>
        /// <returns></returns>
        IEnumerable<LanguageInfo> GetAllLanguages();
        /// <summary>
        /// Gets the neutral language information.
        /// </summary>
        /// <returns></returns>
        LanguageInfo GetNeutralLanguageInfo();
        /// <summary>
        /// Determines whether [language supports automorphing] [the specified language code].
        /// </summary>
        /// <param name="languageCode">The language code.</param>
        /// <returns>
        ///   <c>true</c> if [language supports automorphing] [the specified language code]; otherwise, <c>false</c>.
        /// </returns>
        bool LanguageSupportsAutomorphing(string languageCode);
        /// <summary>
        /// Asked separately from automorphing, so a language can support one and not the other.
        /// </summary>
        bool LanguageSupportsFormingContractions(string languageCode);
        /// <summary>
        /// Returns an int model choice for the given language code rather than a bool, unlike the
        /// capability checks above.
        /// </summary>
        int GetPreferredAutomorphModel(string languageCode);
    }
}
