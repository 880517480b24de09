/*
 * A plain data holder for one symbol library: its names, its family, its composite name list, its
 * active and read-only flags and its symbol count.
 */
using System.Collections.Generic;

namespace PelteMex.Rubicon.Symbols
{
	public class SymbolLibrary
	{
		public string LibraryName { get; set; }
		public string DisplayName { get; set; }
		public string FamilyName { get; set; }
		public List<string> CompositeNameList { get; set; }
		public bool IsActive { get; set; }
		public bool IsReadOnly { get; set; }
		public int SymbolCount { get; set; }
	}
}
