/*
 * Decides whether a voice matches a typed search query. The query is normalized by removing
 * accents, lower-casing and turning other characters into single spaces, then split into distinct
 * tokens. The voice's name, description, age, gender and many language and region names become
 * normalized searchable terms. A voice matches when every token is the start of some word in some
 * term, so an empty query matches all voices. Tokenize and BuildSearchableTerms are public and
 * their results feed the list overload of Matches, so terms built once can be tested against many
 * queries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Briteza.LanguageModel.Core;
using Snap.Core.Locale;
using Snap.Core.Services;
using Briteza.Tts;

namespace Snap.Core.Common
{
    public static class VoiceSearchMatcher
    {
        public const int SearchDebounceMilliseconds = 250;

        public static bool Matches(
            string searchQuery,
            string displayName,
            string languageCode,
            VoiceAge age,
            VoiceGender gender,
            string descriptionText = null,
            ILanguageDisplayNameProvider displayNameProvider = null)
        {
            var queryTokens = Tokenize(searchQuery);
            // A query of only spaces or punctuation normalizes to nothing and yields no tokens, so
            // every voice matches.
            if (queryTokens.Count == 0)
            {
                return true;
            }

            var searchableTerms = BuildSearchableTerms(
                displayName,
                languageCode,
                age,
                gender,
                descriptionText,
                displayNameProvider);
            return Matches(queryTokens, searchableTerms);
        }

        public static bool Matches(IReadOnlyList<string> queryTokens, IReadOnlyList<string> searchableTerms)
        {
            if (queryTokens == null || queryTokens.Count == 0)
            {
                return true;
            }

            // Non-empty tokens against null terms never match.
            if (searchableTerms == null)
            {
                return false;
            }

            // AND across tokens, OR across terms: tokens ["ann","eng"] match terms
            // ["anna","english"], since each token starts a word in one of them, but fail against
            // ["anna"] alone because "eng" finds nothing.
            foreach (var token in queryTokens)
            {
                var hasMatch = false;
                for (var i = 0; i < searchableTerms.Count; i++)
                {
                    if (StartsAnyWord(searchableTerms[i], token))
                    {
                        hasMatch = true;
                        break;
                    }
                }

                if (!hasMatch)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tests the whole term and then the text after each space, with exact character comparison
        /// that relies on both sides being normalized. For term "anna smith", token "smi" fails at
        /// "anna smith", moves on to "smith" and succeeds; token "nna" never matches because only
        /// word starts are tested.
        /// </summary>
        private static bool StartsAnyWord(string term, string token)
        {
            // Walk word boundaries with a ReadOnlySpan slice instead of Split(' ') so
            // typing while the bottom-bar search panel is active doesn't alloc a
            // fresh string[] per keypress per voice.
            var remainder = term.AsSpan();
            while (!remainder.IsEmpty)
            {
                if (remainder.StartsWith(token.AsSpan()))
                {
                    return true;
                }

                var spaceIndex = remainder.IndexOf(' ');
                if (spaceIndex < 0)
                {
                    return false;
                }

                remainder = remainder.Slice(spaceIndex + 1);
            }

            return false;
        }

        public static IReadOnlyList<string> BuildSearchableTerms(
            string displayName,
            string languageCode,
            VoiceAge age,
            VoiceGender gender,
            string descriptionText,
            ILanguageDisplayNameProvider displayNameProvider)
        {
            // Ordinal set of normalized values, so duplicates collapse, e.g. an English name and a
            // display name that both normalize to "english" become one term; enum names are
            // normalized as written, without splitting at capitals.
            var terms = new HashSet<string>(StringComparer.Ordinal);

            AddNormalizedTerm(terms, displayName);
            AddNormalizedTerm(terms, descriptionText);

            if (age != VoiceAge.Unknown)
            {
                AddNormalizedTerm(terms, age.ToString());
            }

            if (gender != VoiceGender.Unknown)
            {
                AddNormalizedTerm(terms, gender.ToString());
            }

            foreach (var term in GetLanguageSearchTerms(languageCode, displayNameProvider))
            {
                AddNormalizedTerm(terms, term);
            }

            return terms.ToList();
        }

        private static IReadOnlyList<string> GetLanguageSearchTerms(string languageCode, ILanguageDisplayNameProvider displayNameProvider)
        {
            var rawLanguageCode = languageCode ?? string.Empty;
            // The raw code and its .NET-conformed form are both kept, so a query can match either
            // spelling.
            var dotNetCode = string.IsNullOrWhiteSpace(rawLanguageCode)
                ? string.Empty
                : LanguageUtilities.ConformToDotNet(rawLanguageCode);

            if (string.IsNullOrWhiteSpace(rawLanguageCode) && string.IsNullOrWhiteSpace(dotNetCode))
            {
                return Array.Empty<string>();
            }

            var terms = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            AddRawTerm(terms, rawLanguageCode);
            AddRawTerm(terms, dotNetCode);

            // Culture names and ISO codes are added only when a culture can be resolved; otherwise
            // the codes alone remain.
            var cultureInfo = LanguageUtilities.TryGetCultureInfo(rawLanguageCode, checkForKnownInvalidCodes: true);
            if (cultureInfo != null)
            {
                AddRawTerm(terms, cultureInfo.Name);
                AddRawTerm(terms, cultureInfo.DisplayName);
                AddRawTerm(terms, cultureInfo.EnglishName);
                AddRawTerm(terms, cultureInfo.NativeName);
                AddRawTerm(terms, cultureInfo.TwoLetterISOLanguageName);
                AddRawTerm(terms, cultureInfo.ThreeLetterISOLanguageName);

                // The region is the last hyphen-separated segment of the culture name, e.g. "GB"
                // from "en-GB", adding country names and ISO region codes. A segment RegionInfo
                // cannot parse throws ArgumentException, which is caught so the language terms
                // already added are kept.
                if (cultureInfo.Name.IndexOf('-') >= 0)
                {
                    var regionCode = cultureInfo.Name.Split('-').LastOrDefault();
                    if (!string.IsNullOrWhiteSpace(regionCode))
                    {
                        try
                        {
                            var regionInfo = new RegionInfo(regionCode);
                            AddRawTerm(terms, regionInfo.Name);
                            AddRawTerm(terms, regionInfo.EnglishName);
                            AddRawTerm(terms, regionInfo.NativeName);
                            AddRawTerm(terms, regionInfo.TwoLetterISORegionName);
                            AddRawTerm(terms, regionInfo.ThreeLetterISORegionName);
                        }
                        catch (ArgumentException)
                        {
                            // Ignore malformed region codes embedded in culture names.
                        }
                    }
                }
            }

            // With dotNetCode "de" and a UI culture of "en-US", the provider is asked for names
            // with target "de" and then with "en-US"; the second request is skipped when the UI
            // culture equals the code.
            if (displayNameProvider != null && !string.IsNullOrWhiteSpace(dotNetCode))
            {
                AddRawTerm(terms, displayNameProvider.GetDisplayNameForTargetLanguage(dotNetCode, dotNetCode));

                var currentLanguageCode = Strings.Culture?.Name ?? CultureInfo.CurrentUICulture?.Name;
                if (!string.IsNullOrEmpty(currentLanguageCode) &&
                    !string.Equals(currentLanguageCode, dotNetCode, StringComparison.OrdinalIgnoreCase))
                {
                    AddRawTerm(
                        terms,
                        displayNameProvider.GetDisplayNameForTargetLanguage(dotNetCode, currentLanguageCode));
                }
            }

            // These raw values are normalized later by BuildSearchableTerms; the case-insensitive
            // set only drops case-only duplicates early.
            return terms.ToList();
        }

        /// <summary>
        /// E.g. "  Café-Au  café " normalizes to "cafe au cafe", splits into ["cafe","au","cafe"]
        /// and deduplicates to ["cafe","au"].
        /// </summary>
        public static IReadOnlyList<string> Tokenize(string input)
        {
            return Normalize(input)
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Distinct(StringComparer.Ordinal)
                .ToList();
        }

        private static void AddRawTerm(HashSet<string> terms, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            terms.Add(value);
        }

        private static void AddNormalizedTerm(HashSet<string> terms, string value)
        {
            var normalized = Normalize(value);
            if (string.IsNullOrWhiteSpace(normalized))
            {
                return;
            }

            terms.Add(normalized);
        }

        /// <summary>
        /// Null or whitespace gives an empty string. Any character that is not a letter or digit,
        /// except a dropped non-spacing mark, acts as a word separator.
        /// </summary>
        private static string Normalize(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return string.Empty;
            }

            // Decompose then drop combining marks (NFD): "Téd" / "ted" / "TED" all collide.
            var decomposed = input.Normalize(NormalizationForm.FormD);
            var builder = new StringBuilder(decomposed.Length);
            // Starting true means leading separators emit nothing, and each run of separators
            // collapses to one space; Trim removes the single trailing space that can remain.
            var lastWasSeparator = true;

            foreach (var ch in decomposed)
            {
                var category = CharUnicodeInfo.GetUnicodeCategory(ch);
                if (category == UnicodeCategory.NonSpacingMark)
                {
                    continue;
                }

                if (char.IsLetterOrDigit(ch))
                {
                    builder.Append(char.ToLowerInvariant(ch));
                    lastWasSeparator = false;
                    continue;
                }

                if (!lastWasSeparator)
                {
                    builder.Append(' ');
                    lastWasSeparator = true;
                }
            }

            return builder.ToString().Trim();
        }
    }
}
