/*
 * Configures the shared BasicTokenizer for Norwegian. It supplies the rules for when punctuation
 * inside a word may split it, plus a list of abbreviations, and passes the culture to the base.
 * All tokenizing is done by the base class using these tables.
 */
using System.Collections.Generic;
using System.Globalization;
using Briteza.LanguageModel.Core.Impl;
using static Briteza.LanguageModel.Core.Impl.BasicTokenizer;

namespace Briteza.LanguageModel.Norwegian
{
    public class NorwegianTokenizer : BasicTokenizer
    {
        /// <summary>
        /// For each punctuation mark, the listed delegates can stop a split. A "." is kept inside
        /// numbers, internet addresses and dates, a "," only inside numbers, and a ":" inside times
        /// and internet addresses.
        /// </summary>
        protected override Dictionary<string, TokenSplitDelegate[]> InterwordPunctuationSplitDelegates { get; } =
            new Dictionary<string, TokenSplitDelegate[]>
            {
                {
                    ".",
                    new TokenSplitDelegate[]
                    {
                        DoNotSplitNumbersDelegate,
                        DoNotSplitInternetAddressDelegate,
                        DoNotSplitDateDelegate
                    }
                },
                {
                    ",",
                    new TokenSplitDelegate[] {DoNotSplitNumbersDelegate}
                },
                {
                    ":",
                    new TokenSplitDelegate[]
                    {
                        DoNotSplitTimeDelegate,
                        DoNotSplitInternetAddressDelegate
                    }
                }
            };

        /// <summary>
        /// Each entry is keyed with its trailing period, and some contain inner periods (such as
        /// "f.eks.") or mixed case ("e.Kr."). Every entry has the value false.
        /// </summary>
        protected override Dictionary<string, bool> Abbreviations { get; } = new Dictionary<string, bool>
        {
            { "b.m.", false },
            { "bto.", false },
            { "d.d.", false },
            { "d.m.", false },
            { "d.y.", false },
            { "div.", false },
            { "dvs.", false },
            { "e.Kr.", false },
            { "eg.", false },
            { "el.", false },
            { "f.eks.", false },
            { "m.m.", false },
            { "ma.", false },
            { "mva.", false },
            { "n.å.", false },
            { "ndf.", false },
            { "nov.", false },
            { "nr.", false },
            { "nto.", false },
            { "nyno.", false },
            { "pga.", false },
            { "rv.", false }
        };

        public NorwegianTokenizer(CultureInfo cultureInfo) : base(cultureInfo)
        {
        }
    }
}
