/*
 * Picks one voice display name at random and a display name for a language, using installed and
 * downloadable voices and a primary culture. The first overload flattens both voice lists into
 * VoiceEntry pairs of name and language code. The second prefers voices whose code begins with the
 * culture's two-letter language code and falls back to all voices when none do. The language name
 * comes from the culture rather than the chosen voice, so the two can differ when no voice matches
 * the culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Briteza.Tts;

namespace Snap.Core.Common
{
    public static class VoiceSearchPlaceholderHelper
    {
        public readonly struct VoiceEntry
        {
            public VoiceEntry(string displayName, string language)
            {
                DisplayName = displayName;
                Language = language;
            }

            public string DisplayName { get; }
            public string Language { get; }
        }

        public static void PickCandidates(
            IReadOnlyList<TtsVoiceInfo> installedVoices,
            IReadOnlyList<DownloadableTtsVoiceInfo> downloadableVoices,
            CultureInfo primaryCulture,
            ILanguageDisplayNameProvider displayNameProvider,
            out string voiceName,
            out string languageName)
        {
            var entries = new List<VoiceEntry>();

            if (installedVoices != null)
            {
                foreach (var voice in installedVoices)
                {
                    entries.Add(new VoiceEntry(voice.DisplayName, voice.Language));
                }
            }

            if (downloadableVoices != null)
            {
                foreach (var voice in downloadableVoices)
                {
                    entries.Add(new VoiceEntry(voice.DisplayName, voice.LanguageCode));
                }
            }

            PickCandidates(entries, primaryCulture, displayNameProvider, out voiceName, out languageName);
        }

        public static void PickCandidates(
            IReadOnlyList<VoiceEntry> entries,
            CultureInfo primaryCulture,
            ILanguageDisplayNameProvider displayNameProvider,
            out string voiceName,
            out string languageName)
        {
            voiceName = null;
            languageName = null;

            // With no voices both outputs are null, even when a culture is given.
            if (entries == null || entries.Count == 0)
            {
                return;
            }

            var languageTag = primaryCulture?.TwoLetterISOLanguageName;
            IReadOnlyList<VoiceEntry> pickFrom = entries;
            if (!string.IsNullOrEmpty(languageTag))
            {
                // A plain prefix test on the code string, ignoring case: culture "fr-CA" gives tag
                // "fr", so voices coded "fr-FR" and "fr-CA" both qualify.
                var familyMatch = entries
                    .Where(e => !string.IsNullOrEmpty(e.Language)
                        && e.Language.StartsWith(languageTag, StringComparison.OrdinalIgnoreCase))
                    .ToList();
                if (familyMatch.Count > 0)
                {
                    pickFrom = familyMatch;
                }
            }

            // Next(n) returns 0 to n-1, and n is at least 1 here; a fresh Random is created on
            // each call, so the choice can change between calls.
            var chosen = pickFrom[new Random().Next(pickFrom.Count)];
            voiceName = chosen.DisplayName;
            languageName = GetLanguageDisplayName(primaryCulture, displayNameProvider);
        }

        private static string GetLanguageDisplayName(CultureInfo culture, ILanguageDisplayNameProvider displayNameProvider)
        {
            if (culture == null)
            {
                return null;
            }

            // A specific culture such as "pt-BR" is replaced by its parent "pt", so the language
            // is named rather than a regional variant; a neutral culture is used as it is.
            var baseCulture = culture.IsNeutralCulture ? culture : culture.Parent ?? culture;
            var uiCode = Strings.Culture?.Name ?? CultureInfo.CurrentUICulture?.Name;

            var translated = displayNameProvider?.GetDisplayNameForTargetLanguage(baseCulture.Name, uiCode);
            // The provider's answer is used only when it is non-empty and not just the code echoed
            // back, e.g. "pt"; otherwise the base culture's EnglishName is used, or the original
            // culture's when that is empty.
            if (!string.IsNullOrEmpty(translated)
                && !string.Equals(translated, baseCulture.Name, StringComparison.OrdinalIgnoreCase))
            {
                return translated;
            }

            return string.IsNullOrEmpty(baseCulture.EnglishName) ? culture.EnglishName : baseCulture.EnglishName;
        }
    }
}
