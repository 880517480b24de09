using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Briteza.LanguageModel.Core;

namespace Briteza.LanguageModel.German
{
    public partial class GermanLanguageModel
    {
        /// <summary>
        /// Joins a verb prefix typed as a word of its own (GermanTokenizer.VerbPrefixes) to the
        /// verb after it when the lexicon knows the joined verb: "auf" and "räumen" give
        /// "aufräumen", "ver" and "stehe" give "verstehe".
        /// </summary>
        private class GermanVerbPrefixContractionModel : IContractionModel
        {
            private static readonly TextInfo GermanTextInfo = new CultureInfo("de").TextInfo;

            private readonly ILexicon _lexicon;

            public GermanVerbPrefixContractionModel(ILexicon lexicon)
            {
                _lexicon = lexicon;
            }

            public string GetContraction(string firstWord, string secondWord, out ContractionUsage usage, out bool resymbolate)
            {
                usage = ContractionUsage.Avoid;
                resymbolate = false;

                if (string.IsNullOrEmpty(firstWord) || string.IsNullOrEmpty(secondWord))
                {
                    return null;
                }

                if (!GermanTokenizer.VerbPrefixes.Contains(GermanTextInfo.ToLower(firstWord)))
                {
                    return null;
                }

                // The prefix keeps its case, so a prefix that starts a sentence starts the verb.
                var verb = firstWord + GermanTextInfo.ToLower(secondWord);

                if (!_lexicon.Lemmatize(verb).Any(t => t.Item2 == "VERB"))
                {
                    return null;
                }

                usage = ContractionUsage.Common;
                resymbolate = true;
                return verb;
            }

            public IEnumerable<string> GetMorphemes(string word)
            {
                return null;
            }
        }
    }
}
