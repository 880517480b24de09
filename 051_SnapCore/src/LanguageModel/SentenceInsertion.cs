using System.Collections.Generic;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;

namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// What <see cref="SentenceTokenSequence.CommitInsert(IAttributedText, int)"/> put into the sentences.
    /// </summary>
    public class SentenceInsertion
    {
        /// <summary>
        /// The new word tokens in text order.
        /// </summary>
        public IReadOnlyList<IWordToken> WordTokens { get; set; }

        /// <summary>
        /// Code-point range in Text from the start of the first new word to the end of the last.
        /// </summary>
        public BritezaRange<int> CharacterRange { get; set; }

        /// <summary>
        /// Sentence and token index of each new word, in the same order as WordTokens.
        /// </summary>
        public IReadOnlyList<(int SentenceIndex, int TokenIndex)> TokenPositions { get; set; }

        /// <summary>
        /// The sentences that hold the new words, each once.
        /// </summary>
        public IReadOnlyList<SentenceToken> SentenceTokens { get; set; }
    }
}
