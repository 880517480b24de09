/*
 * Builds a Finnish language model by passing the base class the "fi" code, a new FinnishTokenizer
 * and the injected services unchanged. The nested tokenizer gives BasicTokenizer a Finnish "fi"
 * culture, split delegates for punctuation marks inside words, and an abbreviation table.
 */
using System.Collections.Generic;
using System.Globalization;

using SQLite.Net.Interop;

using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;
using Briteza.LanguageModel.Core.EntityModel;

namespace Briteza.LanguageModel.Finnish
{
    /// <summary>
    /// Provides word completion support for Finnish language.
    /// </summary>
    public class FinnishLanguageModel : LiteLanguageModel
    {
        /// <summary>
        /// Every argument except the tokenizer and the fixed "fi" code is forwarded as given. The
        /// base takes name before the language code, which is a different order from this
        /// constructor.
        /// </summary>
        public FinnishLanguageModel(string rootPath,
            IWordPredictor wordPredictor, ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode,
            DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name) :
            base(rootPath, wordPredictor, sqlitePlatform, sqliteUnicode, name, "fi", deepInflectionPredictorModelFactory,
                new FinnishTokenizer(), false)
        {
        }

        protected override string LanguageTagName { get { return "Finnish"; } }

        /// <summary>
        /// Implements tokenization of Finnish text.
        /// </summary>
        public class FinnishTokenizer : BasicTokenizer
        {
            /// <summary>
            /// Each key is a punctuation mark found between word characters, mapped to the split
            /// delegates supplied for it: "." has three, "," one and ":" two.
            /// </summary>
            protected override Dictionary<string, TokenSplitDelegate[]> InterwordPunctuationSplitDelegates{ get; } = 
                new Dictionary<string, TokenSplitDelegate[]>
                {
                    { ".", new TokenSplitDelegate[]
                        { DoNotSplitNumbersDelegate, DoNotSplitInternetAddressDelegate, DoNotSplitDateDelegate } },
                    { ",", new TokenSplitDelegate[] { DoNotSplitNumbersDelegate } },
                    { ":", new TokenSplitDelegate[] { DoNotSplitTimeDelegate, DoNotSplitInternetAddressDelegate } }
                };

            /// <summary>
            /// Keys include the trailing period. Only "joht." maps to true; every other entry maps
            /// to false.
            /// </summary>
            protected override Dictionary<string, bool> Abbreviations { get; } = new Dictionary<string, bool>
            {
                { "krs.", false }, { "n.", false }, { "nro.", false }, { "os.", false }, { "p.", false }, { "puh.", false },
                { "ap.", false }, { "ip.", false }, { "v.", false }, { "joht.", true }, { "esim.", false }, { "jne.", false },
                { "mm.", false }, { "t.", false }, { "ts.", false }, { "nk.", false }, { "siht.", false }
            };

            public FinnishTokenizer() : base(new CultureInfo("fi"))
            {
            }
        }
    }
}
