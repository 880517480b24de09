using System;
using System.Collections.Generic;
using System.Linq;

using BSearch = global::BrevitySearch;
using BEngine = global::Brevity;

using PelteMex.LWData;

namespace PelteMex.AtlasCore.NetStandard.BrevitySearch
{
	/// <summary>
	///  Override to accommodate for code provider differences in Brevity.
	/// </summary>
	class BrevityConfig : BSearch.BrevityBase
	{
		public BrevityConfig(string dataPath) : base(dataPath)
		{
		}
		/// <summary>
		/// Applies the Atlas library/style/etc preferences to the Brevity engine
		/// </summary>
		/// <param name="languageBoss">Whatever's active at the moment. Preferably for the active user.</param>
		public static BSearch.SymbolSearchPreferences BuildPreferencesFromAtlas(LanguageBoss languageBoss)
		{
			// Load up active libraries
			Dictionary<string, bool> librarySettings = languageBoss.GetLibrarySettings();
			IEnumerable<string> libraries = languageBoss.SymbolDataManagers.SelectMany(l => { return l.CompositeNameList; }).ToList()
							.Where((string l) => { return !librarySettings.ContainsKey(l) || librarySettings[l]; });

			return new BSearch.SymbolSearchPreferences
			{
				LibraryInfo = string.Join("|", libraries.Select(r => r.Replace("Library:", ""))),
				StyleInfo = string.Join("|", languageBoss.GetFamilyList(true)),
				IncludeExplicit = (languageBoss.MaturityFilter == MaturityFilterEnum.HideExplicit || languageBoss.MaturityFilter == MaturityFilterEnum.HideWords),
				IncludeMature = (languageBoss.MaturityFilter == MaturityFilterEnum.HideWords),
				OrderInfo = string.Join("|", languageBoss.LocalSearchBoss.TertiaryOrderList)
			};
		}
		/// <summary>
		/// Preferences are applied before static filtering so the filter uses the new settings.
		/// </summary>
		public void SetPreferences(Brevity.SearchBoss searchBoss, BSearch.SymbolSearchPreferences symbolSearchPreferences)
		{
			ConfigureSearchBoss(searchBoss, symbolSearchPreferences);
			searchBoss.FilterTokensStatically();
		}
	}
	/// <summary>
	///  Atlas's instance of the engine Search Boss.
	///  
	///  The reason this class needs to be overridden is that Atlas uses Charity symbols and this is the only way to extract them.
	/// </summary>
	class BrevitySearchBoss : BEngine.SearchBoss
	{
		public BrevitySearchBoss(BEngine.LanguageModel model, BEngine.TokenTypeEnum tokenType, bool isMultiThreaded) : base(model, tokenType, isMultiThreaded)
		{
		}
		/// <remarks>
		/// Function overrides default symbol extraction to support Charity symbol names
		/// </remarks>
		public override void AddSymbolateResults(BEngine.SearchEntry searchEntry)
		{
			SymbolatePrefs prefs = CultureBoss.EffectiveSearchLanguage.SymbolatePrefs;

			if (searchEntry.SearchType == BEngine.SearchTypeEnum.SymbolatePrefs || searchEntry.SearchRegex != null)
				return;

			List<SymbolReference> symbols = prefs.GetSymbolRefListFromPrefs(searchEntry.SearchTerm);
			if (symbols == null || symbols.Count == 0)
			{
				if (searchEntry.LiteralSearchTerm != null && searchEntry.SearchTerm != searchEntry.LiteralSearchTerm)
				{
					symbols = prefs.GetSymbolRefListFromPrefs(searchEntry.LiteralSearchTerm);
				}
			}

			if (symbols == null || symbols.Count == 0)
				return;

			// Each added symbol scores 0.001 below the previous one (5.1, 5.099, 5.098), keeping
			// the preference order. The step is taken only when both symbol and sense resolve.
			float baseDegreeOfMatch = 5.1f;

			foreach (SymbolReference symbolRef in symbols)
			{
				if (symbolRef.HasBlankSymbol)
					continue;

				string primaryLabel = searchEntry.SearchTerm;
				Charity.Symbol matchedSymbol = symbolRef.GetSymbol();
				Charity.Sense sense = symbolRef.GetSense();
				if (CultureBoss.Line1Language == null)
				{
					// Set empty string so that line1 is not populated from the the result
					// of matchedSymbol.GetBestLabel because SimultaneousSettings might indicate
					// that we want line1 to be a non-speakable text (i.e NameOfSymbol).
					primaryLabel = "";
				}
				// not using the language of the primaryLabel as there might be a bug.if the selected language is alphabet
				// and the search is for a chinese character, The language of the primaryLabel will be English instead of chinese.
				else if ((int?)CultureBoss.Line1Language?.ID != (int?)SearchLanguage?.ID)
				{
					primaryLabel = matchedSymbol.GetBestLabel(sense, CultureBoss.Line1Language.ISOName, false);
					if (primaryLabel == null)
						primaryLabel = "";
				}
				if (CultureBoss.Line2Language != null)
				{
					string line2 = matchedSymbol.GetBestLabel(sense, CultureBoss.Line2Language.ISOName, false);
					if (string.IsNullOrEmpty(line2) == false)
						primaryLabel += "\r\n" + line2;
				}

				// The symbol and sense are looked up by ID in the engine's model; entries it lacks
				// are skipped.
				Brevity.Symbol symbol = ParentModel.GetSymbol(matchedSymbol.ID);
				Brevity.Sense senseBrevity = ParentModel.GetSense(symbolRef.SenseId);
				if (symbol != null && senseBrevity != null)
				{
					BEngine.SearchResult result = AddSymbolResult(symbol, senseBrevity, null, baseDegreeOfMatch, primaryLabel, false);

					if (result != null)
					{
						result.ResultOrigin = BEngine.ResultOriginEnum.UnknownPrimary;
					}
	
					baseDegreeOfMatch -= 0.001f;
				}
			}
		}
	}
}
