/*
 * Holds the shared prefix that marks a symbol identifier string.
 */
namespace Snap.Core
{
	public static class LibrarySymbolImageConstants
	{
		public static readonly string SymbolIdentifierPrefix = "SYM:";
	}
}
