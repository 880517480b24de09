using System.Collections.Generic;
using Briteza.LanguageModel.Core;


namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// Class representing a sentence token.
    /// </summary>
	public class SentenceToken : WordTokenSequence
    {
        /// <summary>
        /// The base starts empty so the first token can be inflected before it is appended. Null
        /// tokens leave an empty sentence.
        /// </summary>
        public SentenceToken(ILanguageModel languageModel, IEnumerable<IWordToken> tokens = null, bool autoCapitalize = true) 
            : base(languageModel, null)
        {
            if (tokens == null)
                return;

            // i.e. autoCapitalize applies only to the first word

            using (var enumerator = tokens.GetEnumerator())
            {
                // Only the first word is inflected. Without `autoCapitalize`, the loop below
                // appends every token unchanged.
                if (autoCapitalize && enumerator.MoveNext())
                {
                    LanguageModel.InflectWordTokenForStartOfSentence(enumerator.Current);
                    Append(enumerator.Current);
                }
                while (enumerator.MoveNext())
                    Append(enumerator.Current);
            }
        }

        /// <summary>
        /// Index of the word token the sentence takes its start from (0 for its own first word).
        /// </summary>
        public int SentenceProviderTokenIndex { get; set; }

        /// <summary>
        /// The sentence's word tokens in order.
        /// </summary>
        public IReadOnlyList<IWordToken> WordTokens => this;
    }
}
