/*
 * Text helpers: a prefix and suffix test for strings that look like internet addresses, and a walk
 * that splits a string into Unicode code points, or into one string per code point.
 */
using System;
using System.Collections.Generic;

namespace Briteza.LanguageModel.Core
{
    public static class Utils
    {
        public static bool IsInternetAddress(string text)
        {
            var lowercaseText = text.ToLower();
            if (lowercaseText.StartsWith("www.")) return true;
            if (lowercaseText.StartsWith("ftp.")) return true;
            if (lowercaseText.StartsWith("http://")) return true;
            if (lowercaseText.StartsWith("https://")) return true;
            if (lowercaseText.StartsWith("ftp://")) return true;
            if (lowercaseText.EndsWith(".com")) return true;
            if (lowercaseText.EndsWith(".edu")) return true;
            if (lowercaseText.EndsWith(".net")) return true;
            if (lowercaseText.EndsWith(".org")) return true;

            return false;
        }

        /// <summary>
        /// Extract Unicode character code points from a text string.
        /// </summary>
        public static IEnumerable<int> GetCodePoints(this string text)
        {
            // A high surrogate moves the index ahead by two, so a pair yields one code point. For
            // "a", a surrogate pair, then "b" (length 4), the loop visits indexes 0, 1 and 3.
            // ConvertToUtf32 throws if a surrogate lacks its partner.
            for (int i = 0; i < text.Length; i += char.IsHighSurrogate(text[i]) ? 2 : 1)
            {
                int utf32 = char.ConvertToUtf32(text, i);
                yield return utf32;
            }
        }

        /// <summary>
        /// Extract Unicode characters from a text string.
        /// </summary>
        public static IEnumerable<string> GetUnicodeChars(this string text)
        {
            var codepoints = GetCodePoints(text);
            foreach (var codepoint in codepoints)
            {
                // Each code point becomes a string of one or two chars, so a surrogate pair stays
                // together.
                yield return char.ConvertFromUtf32(codepoint);
            }
        }
    }
}
