using System.Collections.Generic;
using System.Globalization;
using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.Russian
{
    /// <summary>
    /// Russian-specialized tokenizer.
    /// </summary>
    public class RussianTokenizer : BasicTokenizer
    {
        /// <summary>
        /// Split delegates for potentially missplitted tokens.
        ///
        /// Russian language may write specially formatted input inside terminal words,
        /// and the main BasicTokenizer(BaseTokenizer) may consider that a split is needed.
        ///
        /// This dictionary contains split functions, that can fix this missbehaviour for this language.
        /// </summary>
        protected override Dictionary<string, TokenSplitDelegate[]> InterwordPunctuationSplitDelegates
        { get; } = new Dictionary<string, TokenSplitDelegate[]>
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
                new TokenSplitDelegate[]
                {
                    DoNotSplitNumbersDelegate
                }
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
        /// Tokenizer should not split terminal representations on a language,
        /// for example b.
        /// </summary>
        protected override Dictionary<string, bool> Abbreviations
        { get; } = new Dictionary<string, bool>
        {
            { 
                "б.",
                false
            },
            {
                "б.г.",
                false
            },
            {
                " б.м.",
                false 
            },
            { 
                " в.т.ч.",
                false 
            },
            {
                "B.",
                false
            },
            { 
                "вм.",
                true
            },
            {
                "г.",
                false
            },
            { 
                "гл.",
                false 
            },
            {
                "гл.обр.",
                false
            },
            { 
                "и др.",
                false 
            }
        };

        /// <summary>
        /// The overridden dictionaries above are instance auto-property initializers, which C# runs
        /// before this base constructor call, so they are already filled if the base constructor
        /// reads them. Each instance builds its own copies of both dictionaries, so changing one
        /// tokenizer's tables leaves other instances untouched. The neutral culture "ru" carries no
        /// region and matches the language code that RussianLanguageModel passes to its base.
        /// </summary>
        public RussianTokenizer()
            : base(new CultureInfo("ru"))
        {
        }
    }
}
