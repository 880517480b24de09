/*
 * One search hit as returned to callers: an identifier, a display name and a result type.
 */
using PelteMex.LWData;

namespace PelteMex.Rubicon.Symbols
{
	public class SymbolSearchResult
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public SearchResultType Type { get; set; }
	}
}
