using System.Linq;
using Briteza.LanguageModel.Core;

namespace Briteza.LanguageModel.German
{
    public partial class GermanLanguageModel
    {
        /// <summary>
        /// Joins two words when the first ends with a hyphen or the second starts with one, as the
        /// base model does, but keeps one hyphen between them, as German writes such compounds:
        /// "E-" and "Mail" give "E-Mail".
        /// </summary>
        private class GermanHyphenContractionModel : HyphenContractionModel
        {
            public override string GetContraction(string firstWord, string secondWord, out ContractionUsage usage, out bool resymbolate)
            {
                usage = ContractionUsage.Common;
                resymbolate = true;

                if (string.IsNullOrEmpty(firstWord) || string.IsNullOrEmpty(secondWord))
                {
                    return null;
                }

                // Words made only of hyphens, such as "-" or "--", are never joined.
                if (firstWord.StartsWith("-") && firstWord.Distinct().Count() == 1 || secondWord.StartsWith("-") && secondWord.Distinct().Count() == 1)
                {
                    return null;
                }

                var firstEndsWithHyphen = firstWord.Length > 1 && firstWord.EndsWith("-");
                var secondStartsWithHyphen = secondWord.Length > 1 && secondWord.StartsWith("-");

                if (!firstEndsWithHyphen && !secondStartsWithHyphen)
                {
                    return null;
                }

                return firstWord.TrimEnd('-') + "-" + secondWord.TrimStart('-');
            }
        }
    }
}
