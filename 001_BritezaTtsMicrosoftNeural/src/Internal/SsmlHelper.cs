/*
 * Builds and escapes SSML. GetSpeechSsml escapes the text, wraps it in speak, voice and prosody
 * tags from the voice info and the rate and pitch fractions, and reports where the text begins.
 * Escape and Unescape convert between plain text and the five XML entities. The entity constants
 * are shared with the offset calculator, so both recognise the same set.
 */
using System;

namespace Briteza.Tts.MicrosoftNeural.Internal;

internal static class SsmlHelper
{
    public const string lt = "&lt;";
    public const string gt = "&gt;";
    public const string quot = "&quot;";
    public const string apos = "&apos;";
    public const string amp = "&amp;";

    /// <summary>
    /// Turns a fraction into a signed percentage with no decimals: 0.5 gives "+50%", -0.25 gives
    /// "-25%", and 0 gives "0%" with no sign.
    /// </summary>
    public static string FormatProsodyValue(float value)
    {
        return $"{(value > 0f ? "+" : string.Empty)}{value * 100:F0}%";
    }

    /// <summary>
    /// For null or empty text it returns an empty string with offset 0. Whitespace-only text is not
    /// escaped and still produces a document. The language and voice key are inserted without
    /// escaping.
    /// </summary>
    public static string GetSpeechSsml(string text, TtsVoiceInfo info, float pitch, float rate,
        out int textStartOffset)
    {
        textStartOffset = 0;
        var escapedText = Escape(text);
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }

        using var builder = new PooledStringBuilder(256);

        builder
            .Append("<speak version=\"1.0\" xmlns=\"http://www.w3.org/2001/10/synthesis\" xml:lang=\"" +
                    info.Language +
                    "\">")
            .Append("<voice name=\"" + info.Key + "\">")
            .Append("<prosody rate=\"" + FormatProsodyValue(rate) +
                    "\" pitch=\"" + FormatProsodyValue(pitch) +
                    "\">");

        // Return offset where actual text starts (after opening speak, voice and prosody tags)
        textStartOffset = builder.Length;

        builder
            .Append(escapedText ?? "")
            .Append("</prosody>")
            .Append("</voice>")
            .Append("</speak>");

        return builder.ToString();
    }

    /// <summary>
    /// Null, empty and whitespace-only text, and text with none of the five characters, are
    /// returned as is.
    /// </summary>
    public static string Escape(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return text;
        }

        if (text.IndexOfAny(['&', '<', '>', '"', '\'']) < 0)
        {
            return text;
        }

        // '&' must be replaced first, or the ampersands added by the later replacements would be
        // escaped again: "<" would become "&amp;lt;".
        return text.Replace("&", amp)
            .Replace("<", lt)
            .Replace(">", gt)
            .Replace("\"", quot)
            .Replace("'", apos);
    }

    /// <summary>
    /// Reverses Escape. Null, whitespace-only and '&amp;'-free text is returned unchanged. A
    /// '&amp;' that starts no known entity is copied as is, so "a&amp;b" stays "a&amp;b".
    /// </summary>
    public static string Unescape(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return text;
        }

        if (text.IndexOf('&') < 0)
        {
            return text;
        }

        using var builder = new PooledStringBuilder(text.Length);

        for (var i = 0; i < text.Length; i++)
        {
            if (text[i] == '&')
            {
                var span = text.AsSpan(i);

                if (span.StartsWith(SsmlHelper.lt.AsSpan()))
                {
                    builder.Append('<');
                    // Skips the rest of the entity; the loop's own increment moves past its last
                    // character, so "&lt;b" gives "<b".
                    i += SsmlHelper.lt.Length - 1;
                    continue;
                }

                if (span.StartsWith(SsmlHelper.gt.AsSpan()))
                {
                    builder.Append('>');
                    i += SsmlHelper.gt.Length - 1;
                    continue;
                }

                if (span.StartsWith(SsmlHelper.quot.AsSpan()))
                {
                    builder.Append('"');
                    i += SsmlHelper.quot.Length - 1;
                    continue;
                }

                if (span.StartsWith(SsmlHelper.apos.AsSpan()))
                {
                    builder.Append('\'');
                    i += SsmlHelper.apos.Length - 1;
                    continue;
                }

                if (span.StartsWith(SsmlHelper.amp.AsSpan()))
                {
                    builder.Append('&');
                    i += SsmlHelper.amp.Length - 1;
                    continue;
                }
            }

            builder.Append(text[i]);
        }

        return builder.ToString();
    }
}
