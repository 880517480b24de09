/*
 * Exposes a sentence list as a secondary display token sequence and does no parsing. Null becomes
 * an empty sequence. IsEmpty and enumeration both walk the stored sequence, so a lazy source is
 * enumerated again each time.
 */
using System.Collections.Generic;
using System.Linq;

namespace Snap.Core.Services
{
	public class SentenceTokenSequenceParser : ISecondaryDisplayTokenSequence
	{
		private readonly IEnumerable<string> _sentences;

		public SentenceTokenSequenceParser(IEnumerable<string> sentences)
		{
			_sentences = sentences ?? Enumerable.Empty<string>();
		}

		public bool IsEmpty => !_sentences.Any();

		public IEnumerator<string> GetEnumerator()
		{
			return _sentences.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
