/*
 * Named transliteration that writes converted text to an out parameter and returns a list of
 * four-integer tuples.
 */
using System.Collections.Generic;

namespace Briteza.LanguageModel.Core
{
	public interface ITransliteration
	{
		string Name { get; }

		IReadOnlyList<(int, int, int, int)> Apply(string inputText, out string outputText);
	}
}
