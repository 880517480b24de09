/*
 * Splits text into one token per Unicode code point and joins tokens with no separator. It treats
 * both full-width and ASCII terminators as sentence ends. A sentence boundary follows a terminator
 * or the ellipsis.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.SimplifiedChinese
{
    public class SimplifiedChineseTokenizer : BasicTokenizer
    {
        public SimplifiedChineseTokenizer() : base(new CultureInfo("zh-Hans"))
        {
        }

        public override string UnboundTokenSeparator { get; } = string.Empty;

        protected override HashSet<string> SentenceTerminators { get; } = new HashSet<string>
        {
            "。", "！", "？",
            ".", "!", "?"
        };

        /// <summary>
        /// Closing marks share one flag pair; "(" is the only entry with the flags reversed.
        /// </summary>
        protected override Dictionary<string, bool[]> InterwordPunctuations { get; } =
            new Dictionary<string, bool[]>
            {
                {"。", new[] {true, false}},
                {"！", new[] {true, false}},
                {"？", new[] {true, false}},
                {".", new[] {true, false}},
                {"!", new[] {true, false}},
                {"?", new[] {true, false}},
                {",", new[] {true, false}},
                {":", new[] {true, false}},
                {";", new[] {true, false}},
                {")", new[] {true, false}},
                {"(", new[] {false, true}}
            };

        protected override HashSet<string> OnlyInterwordPunctuationChars { get; } = new HashSet<string>()
        {
            "。", "！", "？",
            "!", "?", ";",
            ")", "("
        };

        /// <summary>
        /// Returns a new empty dictionary on every access.
        /// </summary>
        protected override Dictionary<string, bool> Abbreviations => new Dictionary<string, bool>();
 
        public override IEnumerable<string> WordTokenize(string text)
        {
            // ConvertFromUtf32 turns each code point back into a string, so "你好" yields "你" and
            // "好", and a surrogate pair stays one token.
            return GetCodePoints(text).Select(cp => char.ConvertFromUtf32(cp));
        }

        protected override bool CrossesSentenceBoundary(string token1, string token2)
        {
            // A null first token never crosses a boundary.
            if (token1 == null)
            {
                return false;
            }

            if (IsSentenceTerminator(token1))
            {
                return true;
            }

            // The second token is not consulted; an exact ordinal match with Ellipses is required.
            return token1.Equals(Ellipses, StringComparison.Ordinal);
        }
    }
}
