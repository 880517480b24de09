/*
 * Sets up a Turkish tokenizer by giving the base tokenizer the Turkish culture, per-punctuation
 * split delegates and known abbreviations.
 */
using System.Collections.Generic;
using System.Globalization;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.Turkish
{
    public class TurkishTokenizer : BasicTokenizer
    {
        /// <summary>
        /// Maps each interword punctuation mark to its split delegates: "." gets the number,
        /// internet-address and date checks, "," only the number check, and ":" the time and
        /// address checks.
        /// </summary>
        protected override Dictionary<string, BasicTokenizer.TokenSplitDelegate[]> InterwordPunctuationSplitDelegates { get; } =
            new Dictionary<string, BasicTokenizer.TokenSplitDelegate[]>()
            {                
                {".", new[]{DoNotSplitNumbersDelegate, DoNotSplitInternetAddressDelegate, DoNotSplitDateDelegate } },
                {",", new[]{DoNotSplitNumbersDelegate } },
                {":", new[]{DoNotSplitTimeDelegate, DoNotSplitInternetAddressDelegate } }
            };
        /// <summary>
        /// Each abbreviation keeps its trailing dot; only "dr." and "prof." are flagged true.
        /// </summary>
        protected override Dictionary<string, bool> Abbreviations { get; } = new Dictionary<string, bool>()
            {
                {"bkz.", false},
                {"dr.", true },
                {"yy.", false },
                {"T.C.", false}, {"prof.", true }
            };
        public TurkishTokenizer() : base(new CultureInfo("tr")) { }
    }
}
