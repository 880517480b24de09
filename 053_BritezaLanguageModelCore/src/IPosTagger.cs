/*
 * Part-of-speech tagger that writes a tag into each token of a sentence in place, and reports its
 * classes and look-ahead count.
 */
using System.Collections.Generic;

namespace Briteza.LanguageModel.Core
{
	public interface IPosTagger
	{
        IReadOnlyList<string> Classes { get; }

        int NumLookAheadTokens { get; }

        void PrepareForRetagging(IReadOnlyList<IMutableTaggedToken> taggedTokens);

        void Tag(IReadOnlyList<IMutableTaggedToken> sentence, bool useExistingTags = false);
	}
}
