using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Briteza.LanguageModel.Core;

namespace Briteza.LanguageModel.German
{
    public partial class GermanLanguageModel
    {
        /// <summary>
        /// Joins two nouns into one compound noun when the lexicon knows the compound: "Haus" and
        /// "Tür" give "Haustür", "Kinder" and "Zimmer" give "Kinderzimmer".
        /// </summary>
        private class CompoundContractionModel : IContractionModel
        {
            /// <summary>
            /// The linking letters between the parts of a compound, tried in this order.
            /// </summary>
            private static readonly IReadOnlyList<string> Joiners = new List<string> { "", "s", "n", "en", "es", "er", "e" };

            private static readonly TextInfo GermanTextInfo = new CultureInfo("de").TextInfo;

            private readonly ILexicon _lexicon;

            public CompoundContractionModel(ILexicon lexicon)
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

                // The first part is the first word's noun lemma; the second keeps its form, so it
                // gives the compound its number and case.
                var firstWordNounLemma = _lexicon.Lemmatize(firstWord).FirstOrDefault(t => t.Item2 == "NOUN")?.Item1;

                if (firstWordNounLemma == null || !IsNoun(secondWord))
                {
                    return null;
                }

                var secondPart = GermanTextInfo.ToLower(secondWord);
                var compound = Joiners.Select(j => firstWordNounLemma + j + secondPart).FirstOrDefault(IsNoun);

                if (compound == null)
                {
                    return null;
                }

                usage = ContractionUsage.Common;
                resymbolate = true;
                return compound;
            }

            public IEnumerable<string> GetMorphemes(string word)
            {
                return null;
            }

            private bool IsNoun(string word)
            {
                return _lexicon.Lemmatize(word).Any(t => t.Item2 == "NOUN");
            }
        }
    }
}
