/*
 * Supplies Polish settings for the shared tokenizer: it inherits all tokenizing behavior from
 * BasicTokenizer, overrides only its abbreviation table, and passes the given culture straight to
 * the base constructor.
 */
using System.Collections.Generic;
using System.Globalization;
using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.Polish
{
    /// <summary>
    /// Tokenizer for Polish language.
    /// </summary>
    public class PolishTokenizer : BasicTokenizer
    {
        /// <summary>
        /// Keys are matched exactly with the default case-sensitive comparer, and some, such as
        /// "mgr" and "nr", have no trailing period; the first seven entries are flagged true and
        /// the rest false, and the base class decides what the flag means.
        /// </summary>
        protected override Dictionary<string, bool> Abbreviations { get; } =
            new Dictionary<string, bool>
            {
                {"dr.", true },
                {"dyr.", true },
                {"lic.", true },
                {"mgr", true },
                {"p.", true },
                {"prof.", true },
                {"p.o.", true },

                {"br.", false },
                {"cd.", false },
                {"cdn.", false },
                {"godz.", false },
                {"itp.", false },
                {"itd.", false },
                {"jw.", false },
                {"m.in.", false },
                {"min", false },
                {"np.", false },
                {"nr", false },
                {"pt.", false },
                {"r.", false },
                {"tj.", false },
                {"tzn.", false },
                {"tzw.", false },
                {"ul.", false },
            };

        /// <summary>
        /// Initializes a new instance of the <see cref="T:PolishTokenizer"/> class.
        /// </summary>
        /// <param name="cultureInfo">The culture information.</param>
        public PolishTokenizer(CultureInfo cultureInfo) : base(cultureInfo)
        {
        }
    }
}
