/*
 * Adapts the basic tokenizer to Czech text. It provides the punctuation-specific exceptions to
 * splitting, a short abbreviation table and Czech culture for the base.
 */
using System.Collections.Generic;

using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;
using System.Globalization;

namespace Briteza.LanguageModel.Czech
{
    public class CzechTokenizer : BasicTokenizer
    {
        /// <summary>
        /// Keyed by punctuation mark. Each delegate covers a case where that mark inside text does
        /// not split it, so "." has three cases and "," only numbers.
        /// </summary>
        protected override Dictionary<string, TokenSplitDelegate[]> InterwordPunctuationSplitDelegates { get; } = new Dictionary<string, TokenSplitDelegate[]>
        {
            { ".", new [] { DoNotSplitNumbersDelegate, DoNotSplitInternetAddressDelegate, DoNotSplitDateDelegate } },
            { ",", new [] { DoNotSplitNumbersDelegate } },
            { ":", new [] { DoNotSplitTimeDelegate, DoNotSplitInternetAddressDelegate } },
        };

        /// <summary>
        /// Each key keeps its trailing period, and every entry maps to false.
        /// </summary>
        protected override Dictionary<string, bool> Abbreviations { get; } = new Dictionary<string, bool>
        {
            { "např.", false },
            { "tj.", false },
            { "atd.", false }, //and so on
            { "apod.", false }, //and so on
            { "r.", false } //year
        };

        public CzechTokenizer() : base(new CultureInfo("cs")) { }
    }
}
