/*
 * Named inflector bound to a language model; it lists the part-of-speech class names it handles
 * and tries to inflect a word token.
 */
using System.Collections.Generic;

namespace Briteza.LanguageModel.Core
{
	public interface IInflector
    {
		ILanguageModel LanguageModel { get; }
		string Name { get; }
		string Description { get; }
		HashSet<string> PosClassNames { get; }

		IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false);
	}
}
