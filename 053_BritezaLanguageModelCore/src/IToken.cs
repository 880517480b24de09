/*
 * Base token carrying only its text; tagged tokens extend it.
 */
namespace Briteza.LanguageModel.Core
{
	public interface IToken
	{
        string Text { get; }
    }
}
