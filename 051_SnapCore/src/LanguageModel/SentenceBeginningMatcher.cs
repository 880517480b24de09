using System.Linq;
using Briteza.LanguageModel.Core;
using Snap.Core.Common;

namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// Finds the sentence a text begins with, as the language model splits sentences.
    /// </summary>
    public static class SentenceBeginningMatcher
    {
        /// <summary>
        /// Succeeds when the first sentence the model finds in the text is complete; the length
        /// then reaches to the end of its last word. For "Hi. you" in English the match is "Hi.".
        /// </summary>
        public static SentenceBeginningMatch Match(string text, ILanguageModel languageModel)
        {
            var firstSentence = languageModel.SentenceTokenize(text).FirstOrDefault()?.ToList();
            if (firstSentence == null || firstSentence.Count == 0 || !languageModel.IsCompleteSentence(firstSentence, null))
            {
                return new SentenceBeginningMatch(false, 0);
            }

            // The words are found one after the other in the text, so the end of the last one is
            // where the sentence ends.
            var end = 0;
            foreach (var word in firstSentence)
            {
                var index = text.IndexOf(word.Text, end, System.StringComparison.OrdinalIgnoreCase);
                if (index < 0)
                {
                    return new SentenceBeginningMatch(false, 0);
                }
                end = index + word.Text.Length;
            }
            return new SentenceBeginningMatch(true, text.Substring(0, end).GetCodePointLength());
        }
    }
}
