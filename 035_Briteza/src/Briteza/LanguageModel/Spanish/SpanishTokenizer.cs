/*
 * Supplies Spanish punctuation and abbreviation tables to BasicTokenizer by overriding its data
 * properties. The constructor only forwards the culture to the base class, which holds any
 * tokenizing logic.
 */
using System.Globalization;
using System.Collections.Generic;
using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.Spanish
{
    public class SpanishTokenizer : BasicTokenizer
    {
        /// <summary>
        /// Each entry holds two flags. Closing marks such as '.', '?' and ')' set only the first
        /// flag, while the opening marks '¡', '¿' and '(' set only the second.
        /// </summary>
        protected override Dictionary<string, bool[]> InterwordPunctuations { get; } =
            new Dictionary<string, bool[]>
            {
                {".", new []{true, false}},
                {"!", new []{true, false}},
                {"¡", new []{false, true}},
                {"?", new []{true, false}},
                {"¿", new []{false, true}},
                {",", new []{true, false}},
                {":", new []{true, false}},
                {";", new []{true, false}},
                {")", new []{true, false}},
                {"(", new []{false, true}}
            };

        /// <summary>
        /// This is a subset of the punctuation above that leaves out '.', ',' and ':'. The '.' also
        /// occurs inside the abbreviation keys below.
        /// </summary>
        protected override HashSet<string> OnlyInterwordPunctuationChars { get; } =
            new HashSet<string>
            {
                "!", "¡", "?", "¿", ";", ")", "("
            };

        /// <summary>
        /// The default string comparer is case-sensitive, so keys such as "Ud." and "Dr." match
        /// only with this casing. True marks title or closing forms such as sr., Dr. and atte.
        /// </summary>
        protected override Dictionary<string, bool> Abbreviations { get; } =
            new Dictionary<string, bool>()
            {
                {"sr.", true},
                {"sra.", true},
                {"srta.", true},
                {"min.", false},
                {"aprox.", false},
                {"etc.", false},
                {"pag.", false},
                {"tel.", false},
                {"Ud.", false},
                {"ej.", false},
                {"P.D.", false},
                {"sig.", false},
                {"atte.", true},
                {"C.P.", false},
                {"a.m.", false},
                {"p.m.", false},
                {"Dr.", true},
                {"Prof.", true},
                {"Mtro.", true}
            };

        /// <summary>
        /// No Spanish-specific setup happens here.
        /// </summary>
        public SpanishTokenizer(CultureInfo cultureInfo)
            : base(cultureInfo)
        {
        }
    }
}
