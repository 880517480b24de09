/*
 * Finds a flag image for a language code, optionally refined by voice engine and display name.
 * GetImageForLanguageCode rejects empty input, asks GetFlagFileName for a file name, logs a
 * warning when none is found, and otherwise loads flags/<name> through the resource service.
 * GetFlagFileName first applies one engine and display-name override. It then searches the
 * case-insensitive map with the code as given, then with the name of the culture it resolves to,
 * and finally with that culture's two-letter language code. The map and a lazily created logger
 * are the only state, and both are static.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Extensions.Logging;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;
using Snap.Core.Common;

namespace Snap.Core.Store
{
    /// <summary>
    /// All members are static, and the map is only read after initialization, so every caller
    /// shares the same lookup data.
    /// </summary>
    public static class ResourceHelper
    {
        // Defer the creation of the ILogger since IoC might not currently be set up.
        private static readonly Lazy<ILogger> _logger =
            new Lazy<ILogger>(() => CoreIoc.Provider.Resolve<ILoggerFactory>().CreateLogger(typeof(ResourceHelper)));

        /// <summary>
        /// Reading this property triggers the deferred creation, which first happens when a warning
        /// is written; Lazy&lt;T&gt; by default lets only one thread run the factory.
        /// </summary>
        private static ILogger Logger => _logger.Value;

        /// <summary>
        /// Keys compare with OrdinalIgnoreCase, so 'EN-us' finds the en-US entry. Region forms
        /// usually pick that country's flag: 'bn' and 'bn-BD' give Bangladesh but 'bn-IN' gives
        /// India. A few bare codes such as 'ca', 'eu' and 'gl' map to .emf images while their -ES
        /// forms map to the Spain flag. 'en-SCT' is reached through the override in GetFlagFileName
        /// or when a caller passes it directly.
        /// </summary>
        private static readonly Dictionary<string, string> _languageFlagMap =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "af-ZA", "flag-south-africa.svg" },
                { "ar", "flag-saudi-arabia.svg" },
                { "ar-AE", "flag-united-arab-emirates.svg" },
                { "ar-BH", "flag-bahrain.svg" },
                { "ar-DZ", "flag-algeria.svg" },
                { "ar-EG", "flag-egypt.svg" },
                { "ar-IQ", "flag-iraq.svg" },
                { "ar-JO", "flag-jordan.svg" },
                { "ar-KW", "flag-kuwait.svg" },
                { "ar-LB", "flag-lebanon.svg" },
                { "ar-LY", "flag-libya.svg" },
                { "ar-MA", "flag-morocco.svg" },
                { "ar-OM", "flag-oman.svg" },
                { "ar-QA", "flag-qatar.svg" },
                { "ar-SA", "flag-saudi-arabia.svg" },
                { "ar-SY", "flag-syria.svg" },
                { "ar-TN", "flag-tunisia.svg" },
                { "ar-YE", "flag-yemen.svg" },
                { "bg", "flag-bulgaria.svg" },
                { "bg-BG", "flag-bulgaria.svg" },
                { "bn", "flag-bangladesh.svg" },
                { "bn-BD", "flag-bangladesh.svg" },
                { "bn-IN", "flag-india.svg" },
                { "ca", "Catalonia.emf" },
                { "ca-ES", "flag-spain.svg" },
                { "cs", "flag-czechia.svg" },
                { "cs-CZ", "flag-czechia.svg" },
                { "cy", "flag-wales.svg" },
                { "cy-GB", "flag-wales.svg" },
                { "da", "flag-denmark.svg" },
                { "da-DK", "flag-denmark.svg" },
                { "de", "flag-germany.svg" },
                { "de-AT", "flag-austria.svg" },
                { "de-CH", "flag-switzerland.svg" },
                { "de-DE", "flag-germany.svg" },
                { "el", "flag-greece.svg" },
                { "el-GR", "flag-greece.svg" },
                { "en", "flag-united-kingdom.svg" },
                { "en-AU", "flag-australia.svg" },
                { "en-CA", "flag-canada.svg" },
                { "en-HK", "flag-hong-kong-sar-china.svg" },
                { "en-IE", "flag-ireland.svg" },
                { "en-IN", "flag-india.svg" },
                { "en-KE", "flag-kenya.svg" },
                { "en-NG", "flag-nigeria.svg" },
                { "en-NZ", "flag-new-zealand.svg" },
                { "en-PH", "flag-philippines.svg" },
                { "en-SG", "flag-singapore.svg" },
                { "en-TZ", "flag-tanzania.svg" },
                { "en-US", "flag-united-states.svg" },
                { "en-ZA", "flag-south-africa.svg" },
                { "en-SCT", "flag-scotland.svg" },
                { "es", "flag-spain.svg" },
                { "es-AR", "flag-argentina.svg" },
                { "es-BO", "flag-bolivia.svg" },
                { "es-CL", "flag-chile.svg" },
                { "es-CO", "flag-colombia.svg" },
                { "es-CR", "flag-costa-rica.svg" },
                { "es-CU", "flag-cuba.svg" },
                { "es-DO", "flag-dominican-republic.svg" },
                { "es-EC", "flag-ecuador.svg" },
                { "es-ES", "flag-spain.svg" },
                { "es-GQ", "flag-equatorial-guinea.svg" },
                { "es-GT", "flag-guatemala.svg" },
                { "es-HN", "flag-honduras.svg" },
                { "es-MX", "flag-mexico.svg" },
                { "es-NI", "flag-nicaragua.svg" },
                { "es-PA", "flag-panama.svg" },
                { "es-PE", "flag-peru.svg" },
                { "es-PR", "flag-puerto-rico.svg" },
                { "es-PY", "flag-paraguay.svg" },
                { "es-SV", "flag-el-salvador.svg" },
                { "es-US", "flag-united-states.svg" },
                { "es-UY", "flag-uruguay.svg" },
                { "es-VE", "flag-venezuela.svg" },
                { "et", "flag-estonia.svg" },
                { "et-EE", "flag-estonia.svg" },
                { "eu", "Basque.emf" },
                { "eu-ES", "flag-spain.svg" },
                { "fa", "flag-iran.svg" },
                { "fa-IR", "flag-iran.svg" },
                { "fi", "flag-finland.svg" },
                { "fi-FI", "flag-finland.svg" },
                { "fo", "flag-faroe-islands.svg" },
                { "fo-FO", "flag-faroe-islands.svg" },
                { "fr", "flag-france.svg" },
                { "fr-BE", "flag-belgium.svg" },
                { "fr-CA", "flag-canada.svg" },
                { "fr-CH", "flag-switzerland.svg" },
                { "fr-FR", "flag-france.svg" },
                { "ga", "flag-ireland.svg" },
                { "ga-IE", "flag-ireland.svg" },
                { "gl", "Galicia.emf" },
                { "gl-ES", "flag-spain.svg" },
                { "he", "flag-israel.svg" },
                { "he-IL", "flag-israel.svg" },
                { "hi", "flag-india.svg" },
                { "hi-IN", "flag-india.svg" },
                { "hr", "flag-croatia.svg" },
                { "hr-HR", "flag-croatia.svg" },
                { "hu", "flag-hungary.svg" },
                { "hu-HU", "flag-hungary.svg" },
                { "id", "flag-indonesia.svg" },
                { "id-ID", "flag-indonesia.svg" },
                { "is", "flag-iceland.svg" },
                { "is-IS", "flag-iceland.svg" },
                { "it", "flag-italy.svg" },
                { "it-IT", "flag-italy.svg" },
                { "ja", "flag-japan.svg" },
                { "ja-JP", "flag-japan.svg" },
                { "kn", "Kannada.emf" },
                { "kn-IN", "flag-india.svg" },
                { "ko", "flag-south-korea.svg" },
                { "ko-KR", "flag-south-korea.svg" },
                { "lt", "flag-lithuania.svg" },
                { "lt-LT", "flag-lithuania.svg" },
                { "lv", "flag-latvia.svg" },
                { "lv-LV", "flag-latvia.svg" },
                { "ms", "flag-malaysia.svg" },
                { "ms-MY", "flag-malaysia.svg" },
                { "mr", "Marathi.emf" },
                { "mr-IN", "flag-india.svg" },
                { "mt", "flag-malta.svg" },
                { "mt-MT", "flag-malta.svg" },
                { "nb", "flag-norway.svg" },
                { "nb-NO", "flag-norway.svg" },
                { "nl", "flag-netherlands.svg" },
                { "nl-BE", "flag-belgium.svg" },
                { "nl-NL", "flag-netherlands.svg" },
                { "pl", "flag-poland.svg" },
                { "pl-PL", "flag-poland.svg" },
                { "pt", "flag-portugal.svg" },
                { "pt-BR", "flag-brazil.svg" },
                { "pt-PT", "flag-portugal.svg" },
                { "ro", "flag-romania.svg" },
                { "ro-RO", "flag-romania.svg" },
                { "ru", "flag-russia.svg" },
                { "ru-RU", "flag-russia.svg" },
                { "se-NO", "flag-norway.svg" },
                { "sk", "flag-slovakia.svg" },
                { "sk-SK", "flag-slovakia.svg" },
                { "sl", "flag-slovenia.svg" },
                { "sl-SI", "flag-slovenia.svg" },
                { "sv", "flag-sweden.svg" },
                { "sv-FI", "flag-finland.svg" },
                { "sv-SE", "flag-sweden.svg" },
                { "ta", "flag-india.svg" },
                { "ta-IN", "flag-india.svg" },
                { "te", "flag-india.svg" },
                { "te-IN", "flag-india.svg" },
                { "th", "flag-thailand.svg" },
                { "th-TH", "flag-thailand.svg" },
                { "tr", "flag-turkey.svg" },
                { "tr-TR", "flag-turkey.svg" },
                { "uk", "flag-ukraine.svg" },
                { "uk-UA", "flag-ukraine.svg" },
                { "ur-IN", "flag-india.svg" },
                { "ur-PK", "flag-pakistan.svg" },
                { "vi", "flag-vietnam.svg" },
                { "vi-VN", "flag-vietnam.svg" },
                { "wuu-CN", "flag-china.svg" },
                { "yue-CN", "flag-china.svg" },
                { "yue-HK", "flag-hong-kong-sar-china.svg" },
                { "zh-CN", "flag-china.svg" },
                { "zh-HK", "flag-hong-kong-sar-china.svg" },
                { "zh-TW", "flag-taiwan.svg" }
            };

        /// <summary>
        /// Get a flag image for the given language code. A specific voice engine and display name may select
        /// a particular flag.  If a language flag is not found the check is made again with the culture name
        /// and then without the culture specifier.
        /// </summary>
        /// <param name="language">The language in IETF format</param>
        /// <param name="displayName">The voice display name</param>
        /// <param name="engineId">The engine UUID</param>
        /// <param name="resourceService">if null, defaults to CoreIoc resourceService</param>
        /// <returns>An IBritezaImage for the language or null if an image can't be found or determined</returns>
        public static IBritezaImage GetImageForLanguageCode(string language, string displayName, string engineId, IResourceService resourceService = null)
        {
            // Null or empty input returns null before any lookup and without logging.
            if (string.IsNullOrEmpty(language))
                return null;

            // The result is one of the map's values or null; no file name is ever built from the
            // code itself.
            var flagName = GetFlagFileName(language, displayName, engineId);
            if (string.IsNullOrEmpty(flagName))
            {
                // The {language} placeholder is filled from the argument as a structured logging
                // value.
                Logger.LogWarning("Unable to determine flag for '{language}' language", language);
                return null;
            }

            // A service passed in by the caller wins; otherwise the container is asked on every
            // call, with nothing cached here.
            resourceService = resourceService ?? CoreIoc.Provider.Resolve<IResourceService>();
            // Map values are relative to the flags folder, so 'de-AT' loads
            // 'flags/flag-austria.svg'; whatever GetImage returns is passed straight back.
            return resourceService.GetImage($"flags/{flagName}");
        }

        /// <summary>
        /// Requires a non-empty language and a non-null engineId, since Equals is called on
        /// engineId.
        /// </summary>
        private static string GetFlagFileName(string language, string displayName, string engineId)
        {
            // Applies only when the engine id matches this GUID ignoring case and the display name
            // matches exactly, case-sensitively. It replaces whatever language was passed, so the
            // first lookup below then finds the en-SCT entry.
            if (engineId.Equals("C4BB4E8D-2065-4AA5-9D6C-0215F186663E", StringComparison.OrdinalIgnoreCase) &&
                displayName == "Fiona")
                language = "en-SCT";

            // An exact hit on the caller's code wins over any fallback, which is why 'sv-FI' gets
            // Finland rather than the Sweden flag that 'sv' gives.
            if (_languageFlagMap.TryGetValue(language, out var fileName))
                return fileName;

            CultureInfo culture = LanguageUtilities.TryGetCultureInfo(language, true);
            // If no culture can be found for the code, there is no further fallback, and the
            // caller logs a warning.
            if (culture == null)
                return null;

            var cultureName = culture.Name;
            // Catches codes that the culture lookup resolves to a different name than the text
            // passed in; for a code already spelled as a culture name, this repeats the first
            // lookup.
            if (_languageFlagMap.TryGetValue(cultureName, out fileName))
                return fileName;

            var twoByteCoutnry = culture.TwoLetterISOLanguageName;
            // The last attempt drops the region. For 'de-LU', neither lookup of 'de-LU' hits, so
            // 'de' gives flag-germany.svg, provided a culture was resolved for it; every regional
            // variant without its own entry falls back to its bare-language flag.
            if (_languageFlagMap.TryGetValue(twoByteCoutnry, out fileName))
                return fileName;

            return null; // Who knows what this culture name is?
        }
    }
}
