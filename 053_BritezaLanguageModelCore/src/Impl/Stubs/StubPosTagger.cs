/*
 * Tagger whose only class is UNK: Tag overwrites every token's tag with it, ignoring
 * useExistingTags, and there is no look-ahead or retagging preparation.
 */
using System.Collections.Generic;

namespace Briteza.LanguageModel.Core.Impl.Stubs
{
	public class StubPosTagger : IPosTagger
	{
		public static readonly string UnkownTag = "UNK";

		private readonly List<string> _classes = new List<string>{ UnkownTag };

		public IReadOnlyList<string> Classes => _classes;

		public int NumLookAheadTokens => 0;

		public void PrepareForRetagging(IReadOnlyList<IMutableTaggedToken> taggedTokens)
		{
		}

		public void Tag(IReadOnlyList<IMutableTaggedToken> sentence, bool useExistingTags = false)
		{
			foreach (var taggedToken in sentence)
			{
				// Overwrites any existing tag; an empty sentence leaves nothing changed.
				taggedToken.Tag = UnkownTag;
			}
		}
	}
}
