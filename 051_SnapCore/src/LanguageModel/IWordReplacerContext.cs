using System.Collections.Generic;
using Briteza.DataStructures;

namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// Provides the context of a word being replaced when using a WordReplacementTokenSequence.
    /// </summary>
    public interface IWordReplacerContext
    {
        /// <summary>The word being replaced.</summary>
        string Word { get; }

        /// <summary>The sequence of sentence tokens.</summary>
        IReadOnlyList<WordTokenSequence> Sequence { get; }

        /// <summary>A range within the <see cref="Sequence" /> positions, but linked to the
        /// <see cref="Word" /> being replaced. Useful for replacement functions that need to
        /// know where the <see cref="Word" /> is in the <see cref="Sequence" />.
        /// </summary>
        IReadOnlyList<(int sentenceIdx, BritezaRange<int> wordRange)> WordPositionsInSequence { get; }
    }
}
