/*
 * Maps a word to its normalized form and tests whether a word is already normalized.
 */
namespace Briteza.LanguageModel.Core
{
	public interface ITokenNormalizer
	{
		string Normalize(string word);
		bool IsNormalized(string word);
	}
}
