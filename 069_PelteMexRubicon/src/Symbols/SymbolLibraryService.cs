/*
 * Exposes library data held by the LWDataManager language manager. It copies each library record
 * into a SymbolLibrary, lists the library families, and passes a reload of library files from a
 * source folder to a target folder on to LWDataManager.
 */
using System.Collections.Generic;
using System.Linq;
using PelteMex.LWData;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Symbols
{
	[RubiconObjectProxyable]
	public class SymbolLibraryService
	{
		public List<SymbolLibrary> GetSymbolLibraries()
		{
			// Libraries whose LibraryName is exactly "None" are left out of the result.
			return LWDataManager.LanguageManager.GetLibraryList(true)
				.Where(lib => lib.LibraryName != "None")
				.Select(lib => new SymbolLibrary
				{
					LibraryName = lib.LibraryName,
					DisplayName = lib.DisplayName,
					FamilyName = lib.FamilyName,
					IsActive = lib.IsActive,
					IsReadOnly = lib.IsReadOnly,
					CompositeNameList = lib.CompositeNameList,
					SymbolCount = lib.SymbolCount
				}).ToList();
		}

		public List<string> GetLibraryFamilies()
		{
			return LWDataManager.LanguageManager.GetFamilyList(true);
		}

		public void RefreshSymbolLibraryFiles(string sourceLibraryFolderPath, string targetLibraryFolderPath)
		{
			LWDataManager.ReloadLibraryFiles(sourceLibraryFolderPath, targetLibraryFolderPath);
		}
	}
}
