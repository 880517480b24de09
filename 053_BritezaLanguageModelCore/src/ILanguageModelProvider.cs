/*
 * Resolves a language model from a requested locale string.
 */
namespace Briteza.LanguageModel.Core
{
	public interface ILanguageModelProvider
	{
		ILanguageModel GetLanguageModel(string requestedLocale);
	}
}
