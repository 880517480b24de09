/*
 * Speech highlight modes from None (0) to HighlightSentenceAndWord, held by TextHighlightType in
 * settings.
 */
namespace Briteza.Atlas.Interfaces
{
	public enum BritezaAtlasTTSHighlightType
	{
		None = 0,
		HighlightWord,
		HighlightWordAndSymbol,
		HighlightSentence,
		HighlightSentenceAndWord
	}
}
