/*
 * Filters for a symbol search: the color scheme, an optional language (null keeps the current one)
 * and the kind of match.
 */
using Charity;
using PelteMex.LWData;

namespace PelteMex.Rubicon.Symbols
{
	public class SymbolSearchFilterOptions
	{
		public SymbolColorScheme ColorScheme { get; set; }
		public LanguageID? Language { get; set; }
		public SearchTypeEnum SearchType { get; set; }
	}
}
