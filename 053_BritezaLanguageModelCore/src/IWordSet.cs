/*
 * Enumerable collection of words with a membership test.
 */
using System.Collections.Generic;

namespace Briteza.LanguageModel.Core
{
	public interface IWordSet : IEnumerable<string>
	{
		bool Contains(string word);
	}
}
