/*
 * Settable IWordReplacerContext, so one instance can be refilled for each word before it is handed
 * to a replacement function.
 */
using System.Collections.Generic;
using Briteza.DataStructures;

namespace Snap.Core.LanguageModel
{
    public class MutableWordReplacerContext : IWordReplacerContext
    {
        public string Word { get; set; }

        public IReadOnlyList<WordTokenSequence> Sequence { get; set; }

        public IReadOnlyList<(int sentenceIdx, BritezaRange<int> wordRange)> WordPositionsInSequence { get; set; }
    }
}
