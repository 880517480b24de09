/*
 * Symbol filters All (0), HideExplicit and HideWords, held by SymbolMaturityFilter in settings.
 */
namespace Briteza.Atlas.Interfaces
{
	public enum BritezaAtlasSymbolMaturityFilter
	{
		All = 0,
		HideExplicit,
		HideWords
	}
}
