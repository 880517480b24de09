/*
 * Sets up an Icelandic language model by passing the base LiteLanguageModel the language code
 * "is", a nested Icelandic tokenizer and text normalization turned on. The tokenizer fills two
 * tables that BasicTokenizer reads: split delegates for each punctuation mark found inside words,
 * and a list of abbreviations.
 */
using System.Collections.Generic;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;
using System.Globalization;
using SQLite.Net.Interop;

namespace Briteza.LanguageModel.Icelandic
{
    public class IcelandicLanguageModel : LiteLanguageModel
    {
        public IcelandicLanguageModel(string rootPath, IWordPredictor wordPredictor, ISQLitePlatform sqlitePlatform, Core.EntityModel.ISqliteUnicode sqliteUnicode, DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name)
            : base(rootPath, wordPredictor, sqlitePlatform, sqliteUnicode, name, "is", deepInflectionPredictorModelFactory, new IcelandicTokenizer(), normalizeText: true)
        {

        }

        protected override string LanguageTagName => "Icelandic";


        public class IcelandicTokenizer : BasicTokenizer
        {
            /// <summary>
            /// The initializer runs once per tokenizer instance, so each instance gets its own
            /// dictionary.
            /// </summary>
            protected override Dictionary<string, TokenSplitDelegate[]> InterwordPunctuationSplitDelegates { get; } = new Dictionary<string, TokenSplitDelegate[]> // NOT static!
            {
                ["."] = new TokenSplitDelegate[] { DoNotSplitNumbersDelegate, DoNotSplitInternetAddressDelegate, DoNotSplitDateDelegate },
                [","] = new TokenSplitDelegate[] { DoNotSplitNumbersDelegate },
                [":"] = new TokenSplitDelegate[] { DoNotSplitTimeDelegate, DoNotSplitInternetAddressDelegate }
            };

            /// <summary>
            /// Each key includes its trailing period.
            /// </summary>
            protected override Dictionary<string, bool> Abbreviations { get; } = new Dictionary<string, bool>
            {
                [("fr.")] = true,
                [("fyrrv.")] = false,
                [("m.a.")] = false,
                [("þús.")] = false
            };

            public IcelandicTokenizer() : base(new CultureInfo("is"))
            {
            }
        }
    }
}
