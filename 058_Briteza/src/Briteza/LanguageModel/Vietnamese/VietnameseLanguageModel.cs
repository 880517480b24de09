/*
 * Sets up a Vietnamese language model on top of LiteLanguageModel. It hands every dependency to
 * the base constructor together with the fixed code "vi", and it reports "Vietnamese" as its tag
 * name. A nested tokenizer built on BasicTokenizer fills in Vietnamese tables: which split
 * delegates go with each punctuation mark between words, and a list of abbreviations with a flag
 * for each.
 */
using System.Collections.Generic;
using System.Globalization;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;
using ISqliteUnicode = Briteza.LanguageModel.Core.EntityModel.ISqliteUnicode;

namespace Briteza.LanguageModel.Vietnamese
{
    public class VietnameseLanguageModel: LiteLanguageModel
    {
        public VietnameseLanguageModel(
            string rootPath,
            IWordPredictor wordPredictor,
            SQLite.Net.Interop.ISQLitePlatform sqlitePlatform,
            ISqliteUnicode sqliteUnicode,
            DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory,
            string name = null)
            : base(rootPath, wordPredictor, sqlitePlatform, sqliteUnicode, name, "vi", deepInflectionPredictorModelFactory)
        {

        }

        protected override string LanguageTagName => "Vietnamese";

        public class VietnameseTokenizer : BasicTokenizer
        {
            /// <summary>
            /// Each key is a single punctuation mark, and it maps to the delegates BasicTokenizer
            /// checks for that mark: three for a period, one for a comma and two for a colon.
            /// </summary>
            protected override Dictionary<string, TokenSplitDelegate[]> InterwordPunctuationSplitDelegates
            { get; } = new Dictionary<string, TokenSplitDelegate[]>
            {
                {
                    ".", new TokenSplitDelegate[]
                    {
                        DoNotSplitNumbersDelegate,
                        DoNotSplitInternetAddressDelegate,
                        DoNotSplitDateDelegate
                    }
                },
                {
                    ",", new TokenSplitDelegate[]
                    {
                        DoNotSplitNumbersDelegate
                    }
                },
                {
                    ":", new TokenSplitDelegate[]
                    {
                        DoNotSplitTimeDelegate,
                        DoNotSplitInternetAddressDelegate
                    }
                },
            };

            /// <summary>
            /// Keys include their trailing period and are matched case-sensitively, since the
            /// default Dictionary comparer is used; only "bs." is flagged true.
            /// </summary>
            protected override Dictionary<string, bool> Abbreviations { get; } = new Dictionary<string, bool>
            {
                { "bs.", true },
                { "Đ.", false },
                { "h.", false },
                { "p.", false },
                { "q.", false },
                { "sg.", false },
                { "t.", false },
                { "tr.", false },
            };

            /// <summary>
            /// Builds the base tokenizer with the "vi" culture.
            /// </summary>
            public VietnameseTokenizer()
                : base(new CultureInfo("vi"))
            {
                
            }
        }
    }
}
