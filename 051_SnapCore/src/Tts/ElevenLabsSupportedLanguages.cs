/*
 * Lists the language codes accepted for ElevenLabs voices. Lookups ignore case, so "EN" and "en"
 * both match.
 */
using System;
using System.Collections.Generic;

namespace Snap.Core.Tts;

public static class ElevenLabsSupportedLanguages
{
    /// <summary>
    /// Most codes have two letters, but "fil" has three, so callers should not assume a fixed
    /// length.
    /// </summary>
    public static readonly IReadOnlyCollection<string> SupportedLanguageCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "en",
        "ja",
        "zh",
        "de",
        "hi",
        "fr",
        "ko",
        "pt",
        "it",
        "es",
        "id",
        "nl",
        "tr",
        "fil",
        "pl",
        "sv",
        "bg",
        "ro",
        "ar",
        "cs",
        "el",
        "fi",
        "hr",
        "ms",
        "sk",
        "da",
        "ta",
        "uk",
        "ru"
    };
}
