/*
 * Configures BasicTokenizer for Hungarian. It supplies a table of split delegates for punctuation
 * marks inside words, a table of abbreviations, and the "hu" culture passed to the base
 * constructor. Property initializers build both tables once per instance, and nothing here changes
 * them afterwards.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Briteza.LanguageModel.Hungarian
{
    using Core.Impl;

    public class HungarianTokenizer : BasicTokenizer
    {
        /// <summary>
        /// Keyed by the punctuation mark itself. Only ".", "," and ":" have entries, so a lookup
        /// for any other mark finds no delegates. Each value is an array, which keeps the delegates
        /// in the order written here.
        /// </summary>
        protected override Dictionary<string, TokenSplitDelegate[]>
            InterwordPunctuationSplitDelegates
        { get; } =
            new Dictionary<string, TokenSplitDelegate[]>
            {
                {
                    ".", new TokenSplitDelegate[] {
                        DoNotSplitNumbersDelegate,
                        DoNotSplitInternetAddressDelegate,
                        DoNotSplitDateDelegate }
                },
                {
                    ",", new TokenSplitDelegate[] {
                        DoNotSplitNumbersDelegate }
                },
                {
                    ":", new TokenSplitDelegate[] {
                        DoNotSplitTimeDelegate,
                        DoNotSplitInternetAddressDelegate }
                }
            };

        /// <summary>
        /// Each key includes its trailing period. The dictionary uses the default ordinal,
        /// case-sensitive string comparison, so "dr." would not match "Dr.". Only "Dr." and "prof."
        /// map to true.
        /// </summary>
        protected override Dictionary<string, bool>
            Abbreviations
        { get; } =
            new Dictionary<string, bool>
            {
                { "aug.", false },
                { "ált.", false },
                { "ápr.", false },
                { "c.", false },
                { "dec.", false },
                { "Dr.", true },
                { "du.", false },
                { "e.", false },
                { "febr.", false },
                { "gimn.", false },
                { "jan.", false },
                { "júl.", false },
                { "jún.", false },
                { "kb.", false },
                { "köv.", false },
                { "máj.", false },
                { "márc.", false },
                { "nov.", false },
                { "okt.", false },
                { "pl.", false },
                { "prof.", true },
                { "stb.", false },
                { "szept.", false },
                { "ti.", false },
                { "u.", false },
                { "ua.", false },
            };

        /// <summary>
        /// Uses the neutral Hungarian culture.
        /// </summary>
        public HungarianTokenizer()
            : base(new CultureInfo("hu"))
        {
        }
    }
}
