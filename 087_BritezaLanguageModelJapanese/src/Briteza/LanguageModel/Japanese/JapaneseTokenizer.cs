using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.Japanese
{
    public class JapaneseTokenizer : BasicTokenizer
    {
        public JapaneseTokenizer() : base(new CultureInfo("ja"))
        {
        }

        /// <summary>
        /// Empty because Japanese is written with no spaces between words, so tokens are single
        /// characters.
        /// </summary>
        public override string UnboundTokenSeparator { get; } = string.Empty;

        /// <summary>
        /// Both full-width and ASCII forms end a sentence, so mixed input is split either way.
        /// </summary>
        protected override HashSet<string> SentenceTerminators { get; } = new HashSet<string>
        {
            "。", "！", "？",
            ".", "!", "?"
        };

        /// <summary>
        /// "、" is the Japanese comma and binds like ",".
        /// </summary>
        protected override Dictionary<string, bool[]> InterwordPunctuations { get; } =
            new Dictionary<string, bool[]>
            {
                {"。", new[] {true, false}},
                {"！", new[] {true, false}},
                {"？", new[] {true, false}},
                {"、", new[] {true, false}},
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
            "。", "！", "？", "、",
            "!", "?", ";",
            ")", "("
        };

        protected override Dictionary<string, bool> Abbreviations => new Dictionary<string, bool>();

        public override IEnumerable<string> WordTokenize(string text)
        {
            // One token per code point, so a character above U+FFFF stays whole.
            return GetCodePoints(text).Select(cp => char.ConvertFromUtf32(cp));
        }

        /// <summary>
        /// Only the first token decides: a terminator or ellipsis ends the sentence whatever
        /// follows.
        /// </summary>
        protected override bool CrossesSentenceBoundary(string token1, string token2)
        {
            if (token1 == null)
            {
                return false;
            }

            if (IsSentenceTerminator(token1))
            {
                return true;
            }

            return token1.Equals(Ellipses, StringComparison.Ordinal);
        }
    }
}
