/*
 * Predicate that tests whether a tagged token counts as a match.
 */
namespace Briteza.LanguageModel.Core
{
	public interface ITaggedTokenMatcher
	{
		bool IsMatch(ITaggedToken token);
	}
}
