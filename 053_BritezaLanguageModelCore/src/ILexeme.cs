/*
 * A lexeme exposes its lemma and class, sense ids overall, per inflection subclass and per word,
 * and forms indexed by subclass.
 */
using System.Collections.Generic;

namespace Briteza.LanguageModel.Core
{
	public interface ILexeme
	{
		string Lemma { get; }
		IPosClass PosClass { get; }
		IReadOnlyList<int> GetSenseIds();
		IReadOnlyList<int> GetInflectionSenseIds(IPosSubclass posSubclass);

		IEnumerable<int> GetSenseIds(string word);

		string this[IPosSubclass posSubclass] { get; }
	}
}
