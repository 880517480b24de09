namespace Briteza.LanguageModel.Core
{
	/// <summary>
	/// A word as the language models and the message window pass it around. Only the text is
	/// shared; each model's own token type carries the rest.
	/// </summary>
	public interface IWordToken : IToken
	{
	}
}
