using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// Maps requested language codes to the codes it supports, using sets and a map loaded from
    /// JSON.
    /// </summary>
    public class LanguageResourceMap
    {
        /// <summary>
        /// Gets a collection of ISO "xx-YY" language codes of languages supported by this map.
        /// </summary>
        public IEnumerable<string> SupportedLanguages => SupportedLanguagesHashSet;

        /// <summary>
        /// Gets or sets the default language code. Typically just "xx" (ISO 639-1) form.
        /// </summary>
        public virtual string DefaultLanguage { get; set; }

        protected virtual HashSet<string> SupportedLanguagesHashSet { get; set; } = new HashSet<string>();

        protected virtual IReadOnlyDictionary<string, string> CultureInvariantMap { get; set; } = 
            new Dictionary<string, string>();

        /// <summary>
        /// Determines whether a specified language code describes a language that is supported by this map.
        /// </summary>
        /// <param name="language">A language code in "xx" (neutral) format or "xx-YY" (specific) format.</param>
        /// <returns>True ifthe specified language is supported; otherwise, false.</returns>
        public bool IsLanguageSupported(string language)
        {
            return GetSupportedLanguage(language) != null;
        }

        /// <summary>
        /// Returns the supported language code corresponding to a specified language code.
        /// </summary>
        /// <param name="requestedLanguage">
        /// A language code that might be supported, such as "xx", "xx_YY", "xx-YY", or "XX-YY".
        /// </param>
        /// <returns>
        /// The supported language code corresponding to 
        /// the specified language code if it is supported;
        /// otherwise, null.
        /// </returns>
        public string GetSupportedLanguage(string requestedLanguage)
        {
            // Keeps the text before the first underscore, so "en_GB" gives "en". A code without an
            // underscore is returned unchanged.
            string ConformToNeutral(string x) => x.Split('_').First();

            /* Attempt to match as-is */
            var isoLanguage = LanguageUtilities.ConformToIso(requestedLanguage);
            if (SupportedLanguagesHashSet.Contains(isoLanguage))
                return isoLanguage;

            /* Attempt to match a neutral language */
            var neutralLanguage = ConformToNeutral(isoLanguage);
            // Matching is tried in order: the exact code, then the neutral code, then the
            // invariant map keyed by the neutral code. A value from the invariant map is returned
            // without checking SupportedLanguages.
            if (SupportedLanguagesHashSet.Contains(neutralLanguage))
                return neutralLanguage;

            /* Attempt to apply a culture- or country-invariant negotiation */
            if (CultureInvariantMap.TryGetValue(neutralLanguage, out string invariantLanguage))
                return invariantLanguage;

            return null;
        }

        /// <summary>
        /// Determines whether a specified language code describes a language that is supported by this map.
        /// If it is not supported, the map's default language is returned.
        /// </summary>
        /// <param name="requestedLanguage">
        /// A language code that might be supported, such as "xx", "xx_YY", "xx-YY", or "XX-YY".
        /// </param>
        /// <returns>
        /// The supported language code corresponding to 
        /// the specified language code if it is supported; otherwise,
        /// the map's default language code.
        /// </returns>
        public string GetSupportedLanguageOrDefault(string requestedLanguage)
        {
            // This can still return null when DefaultLanguage is absent from the JSON.
            return GetSupportedLanguage(requestedLanguage) ?? DefaultLanguage;
        }

        private class JsonContainer
        {
            public Dictionary<string, string> CultureInvariantMap { get; set; }
            public List<string> SupportedLanguages { get; set; }
            public string DefaultLanguage { get; set; }
        }

        public static LanguageResourceMap FactoryFromJsonStream(Stream stream)
        {
            // Disposing the reader closes the caller's stream.
            using (var reader = new StreamReader(stream))
            using (var jsonReader = new JsonTextReader(reader))
            {
                var ser = new JsonSerializer();  
                // SupportedLanguages must be present in the JSON, because building a HashSet from
                // null throws. Duplicate codes collapse into one.
                var jsonContainer = ser.Deserialize<JsonContainer>(jsonReader);
                return new LanguageResourceMap
                {
                    DefaultLanguage = jsonContainer.DefaultLanguage,
                    SupportedLanguagesHashSet =
                        new HashSet<string>(jsonContainer.SupportedLanguages),
                    CultureInvariantMap = jsonContainer.CultureInvariantMap
                };
            }
        }

        public void WriteToJsonStream(Stream stream)
        {
            var jsonContainer = new JsonContainer()
            {
                DefaultLanguage = DefaultLanguage,
                SupportedLanguages = SupportedLanguages.ToList(),
                CultureInvariantMap = CultureInvariantMap.ToDictionary(
                    kvp => kvp.Key, kvp => kvp.Value)
            };

            // Disposing the writer closes the caller's stream. Languages are written in set
            // enumeration order, not the order they were loaded in.
            using (var writer = new StreamWriter(stream))
            using (var jsonWriter = new JsonTextWriter(writer))
            {
                jsonWriter.Formatting = Formatting.Indented;
                var ser = new JsonSerializer();
                ser.Serialize(jsonWriter, jsonContainer);
                jsonWriter.Flush();
            }
        }
    }
}
