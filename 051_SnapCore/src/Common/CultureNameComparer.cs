using System;
using System.Collections.Generic;
using System.Globalization;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Common
{
    /// <summary>
    /// Orders language codes for display. The primary culture's exact code comes first, then codes
    /// that share its two-letter language, then the rest by native display name.
    /// </summary>
    public class CultureNameComparer : IComparer<string>
    {
        //defaults to CurrentUICulture if not specified. Client interested in a specific CultureInfo can pass in a custom
        //CultureInfo to be used when sorting.
        private readonly CultureInfo _primaryCulture;

        /// <summary>
        /// Second-chance primary cultures for regional variants. With primary en-CA, en-US and
        /// en-GB both match English and tie. The fallback to en-US then puts en-US ahead.
        /// </summary>
        private static readonly Dictionary<string, string> KnownFallbackRegionCultureCodes =
            new Dictionary<string, string>
            {
                {"en-CA", "en-US"},
                {"en-AU", "en-GB"},
                {"es-MX", "es-US"},
                {"es-US", "es-MX"},
            };

        public CultureNameComparer() : this(CultureInfo.CurrentUICulture)
        {
        }

        public CultureNameComparer(CultureInfo primaryCulture)
        {
            // Null is accepted here. It is resolved to CurrentUICulture at each comparison, not at
            // construction.
            _primaryCulture = primaryCulture;
        }

        public int Compare(string languageCodeX, string languageCodeY)
        {
            return SortByCulture(languageCodeX, languageCodeY, null, _primaryCulture);
        }

        public static int SortByCulture(string languageCodeX, string languageCodeY,
            Func<string, string> displayTextProvider = null, CultureInfo primaryCulture = null)
        {
            // conform the incoming language codes to the ".NET" format.  This means no more underscores; and proper
            // capitalization; etc.
            languageCodeX = LanguageUtilities.ConformToDotNet(languageCodeX);
            languageCodeY = LanguageUtilities.ConformToDotNet(languageCodeY);

            // Codes that are equal after conforming compare as 0 before any culture rule is
            // applied.
            if (string.Equals(languageCodeX, languageCodeY, StringComparison.OrdinalIgnoreCase))
                return 0;

            //Option to specify a primary culture to force sorting
            if (primaryCulture == null)
                primaryCulture = CultureInfo.CurrentUICulture;

            var sortByCultureInfoResult = CompareToCultureInfo(languageCodeX, languageCodeY, primaryCulture);
            if (sortByCultureInfoResult != 0)
                return sortByCultureInfoResult;

            // If the culture is one where we have a fallback known region specified;
            // then attempt to sort by that "pseudo" fallback culture
            if (KnownFallbackRegionCultureCodes.TryGetValue(primaryCulture.Name, out var fallbackCultureName))
            {
                sortByCultureInfoResult =
                    CompareToCultureInfo(languageCodeX, languageCodeY, new CultureInfo(fallbackCultureName));
                if (sortByCultureInfoResult != 0)
                    return sortByCultureInfoResult;
            }

            if (displayTextProvider == null)
                displayTextProvider = GetCultureDisplayName;

            // A code with no known culture gets a null name. string.Compare orders null before any
            // string, so such codes sort ahead of recognized languages at this stage.
            return string.Compare(displayTextProvider(languageCodeX), displayTextProvider(languageCodeY),
                StringComparison.InvariantCultureIgnoreCase);
        }

        private static int CompareToCultureInfo(string languageCodeX, string languageCodeY, CultureInfo primaryCulture)
        {
            if (string.Equals(languageCodeX, languageCodeY, StringComparison.OrdinalIgnoreCase))
                return 0;

            //Option to specify a primary culture to force sorting
            if (primaryCulture == null)
                primaryCulture = CultureInfo.CurrentUICulture;

            //If the default or primary language is one of the two then it is always preferred
            if (string.Equals(languageCodeX, primaryCulture.Name, StringComparison.OrdinalIgnoreCase))
                return -1;
            if (string.Equals(languageCodeY, primaryCulture.Name, StringComparison.OrdinalIgnoreCase))
                return 1;

            var localeXMatchesCulture = MatchesCurrentLanguage(languageCodeX, primaryCulture);
            var localeYMatchesCulture = MatchesCurrentLanguage(languageCodeY, primaryCulture);

            //If one of the two languages refer to the current language then they should have priority
            if (localeXMatchesCulture && !localeYMatchesCulture)
                return -1;
            if (!localeXMatchesCulture && localeYMatchesCulture)
                return 1;

            // If neither X nor Y match the primary culture; then we can't use this as the basis of a sort.
            return 0;
        }

        private static bool MatchesCurrentLanguage(string language, CultureInfo currentCulture)
        {
            // A code that cannot be resolved yields null and never counts as a match.
            return string.Equals(LanguageUtilities.TryGetCultureInfo(language, true)?.TwoLetterISOLanguageName, currentCulture.TwoLetterISOLanguageName,
                StringComparison.OrdinalIgnoreCase);
        }

        private static string GetCultureDisplayName(string languageCode)
        {
            var cultureInfo = LanguageUtilities.TryGetCultureInfo(languageCode, true);
            if (cultureInfo == null)
                return null;

            return cultureInfo.NativeName;
        }
    }
}
