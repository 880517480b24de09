/*
 * Configures the base tokenizer for Arabic by supplying its punctuation tables and its rule for
 * where a sentence ends, and passes the Arabic culture to the base constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.Arabic
{
    public class ArabicTokenizer : BasicTokenizer
    {
        protected override HashSet<string> SentenceTerminators { get; } = new HashSet<string>
        {
            "؟", "⸮", ".", "!", "?"
        };

        /// <summary>
        /// Each key ends in a period, the same string that is also listed as a sentence terminator.
        /// </summary>
        protected override Dictionary<string, bool> Abbreviations { get; } = new Dictionary<string, bool>
        {
            {"د.", true},
            {"س.", true}
        };

        /// <summary>
        /// Every entry except the opening parenthesis carries the same flags, so the opening
        /// parenthesis is the only one whose second flag is set.
        /// </summary>
        protected override Dictionary<string, bool[]> InterwordPunctuations { get; } = new Dictionary<string, bool[]>
        {
            // <interpunct bool[0], sticky to the preceeding word bool[1]>
            {"،", new[] {true, false}}, // Arabic comma
            {"؟", new[] {true, false}}, // Arabic question mark
            {"⸮", new[] {true, false}}, // Reversed question mark
            {".", new[] {true, false}},
            {"!", new[] {true, false}},
            {"?", new[] {true, false}},
            {",", new[] {true, false}},
            {":", new[] {true, false}},
            {";", new[] {true, false}},
            {")", new[] {true, false}},
            {"(", new[] {false, true}}
        };

        protected override HashSet<string> OnlyInterwordPunctuationChars { get; } = new HashSet<string>
        {
            // Just the punctuation characters that are interword. The other InterwordPunctuationCharacters(".,:;", etc.), are mixed with other characters in one or more Regular Expressions
            "،", "؟", "⸮", "!", "?", ";", ")", "("
        };

        public ArabicTokenizer() : base(new CultureInfo("ar"))
        { }

        /// <summary>
        /// Decides from token1 alone: a null token never crosses, a sentence terminator always
        /// does, and otherwise only an exact match with Ellipses does.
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

            // Because the comparison is ordinal, token1 must match Ellipses character for
            // character, with no culture-aware equivalence.
            return token1.Equals(Ellipses, StringComparison.Ordinal);
        }
    }
}
