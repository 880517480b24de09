/*
 * Runs symbol and tag searches and turns each hit into a SymbolSearchResult. Text, default,
 * pattern and result-based searches go through the private Search, which uses the shared
 * SearchHelper. Rhyme and sounds-like searches await the injected Brevity service and then pass
 * through ProcessBrevitySearchSearchResults. Both paths set the language manager's shared
 * UseMonoFlag from the color scheme, and Search also switches the global search language. Each
 * saves the earlier values first and restores them in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Brevity;
using BrevitySearch;
using Charity;
using PelteMex.LWData;
using SearchResult = Brevity.SearchResult;

namespace PelteMex.Rubicon.Symbols
{
	public class SymbolSearchService
	{
		private readonly SearchHelper _searchHelper;
		private readonly IBrevityService _brevityService;

		public SymbolSearchService(IBrevityService brevityService)
		{
			_searchHelper = new SearchHelper(PelteMex.Interfaces.SearchType.Text);
			_brevityService = brevityService;
		}

		/// <summary>
		/// With no filter, the mono flag is set to false and the search language stays as it is.
		/// </summary>
		public List<SymbolSearchResult> GetDefaultResults()
		{
			var entry = new SearchEntry(SearchEntryType.Default);
			return Search(entry, null, SearchHelper.CheckMatch, SearchHelper.ScoreText);
		}

		/// <summary>
		/// A null, empty or whitespace-only term returns an empty list without searching. A missing
		/// filter falls back to Beginning matching.
		/// </summary>
		public List<SymbolSearchResult> Search(string searchTerm, SymbolSearchFilterOptions filterOptions)
		{
			if (string.IsNullOrWhiteSpace(searchTerm))
			{
				return new List<SymbolSearchResult>();
			}
			var entry = new SearchEntry(searchTerm, false, false, filterOptions?.SearchType ?? SearchTypeEnum.Beginning);
			return Search(entry, filterOptions, SearchHelper.CheckMatch, SearchHelper.ScoreText);
		}

		/// <summary>
		/// Only null or empty terms are rejected, so a whitespace-only term still reaches the
		/// service. The filter's SearchType is ignored: rhymes always use GlobalHomonym together
		/// with the filter's Language.
		/// </summary>
		public async Task<List<SymbolSearchResult>> SearchForRhymes(string searchTerm, SymbolSearchFilterOptions filterOptions)
		{
			if (string.IsNullOrEmpty(searchTerm))
			{
				return new List<SymbolSearchResult>();
			}

			if (filterOptions == null)
			{
				filterOptions = new SymbolSearchFilterOptions();
			}

			var searchResults = await _brevityService.SearchRhymesWith(
				searchTerm,
				new BrevitySearchOptions(filterOptions?.Language, SearchTypeEnum.GlobalHomonym));

			// When there are no hits, post-processing is skipped and a new empty list is returned.
			return !searchResults.Any() ? new List<SymbolSearchResult>() : ProcessBrevitySearchSearchResults(searchResults, filterOptions);
		}

		/// <summary>
		/// Unlike the rhyme search, this passes the filter's own SearchType. A missing filter
		/// becomes default options with no language.
		/// </summary>
		public async Task<List<SymbolSearchResult>> SearchForSoundsLike(string parteme, SymbolSearchFilterOptions filterOptions)
		{
			if (string.IsNullOrEmpty(parteme))
			{
				return new List<SymbolSearchResult>();
			}

			if (filterOptions == null)
			{
				filterOptions = new SymbolSearchFilterOptions();
			}

			var searchResults = await _brevityService.SearchSoundsLike(
				parteme,
				new BrevitySearchOptions(filterOptions.Language, filterOptions.SearchType));

			return !searchResults.Any() ? new List<SymbolSearchResult>() : ProcessBrevitySearchSearchResults(searchResults, filterOptions);
		}

		/// <summary>
		/// A pattern search uses PartemeMatch with UseLowercaseSearch turned off. The filter still
		/// sets the color scheme and the language.
		/// </summary>
		public List<SymbolSearchResult> SearchForConsonantVowelPatterns(string pattern, SymbolSearchFilterOptions filterOptions)
		{
			if (string.IsNullOrEmpty(pattern))
			{
				return new List<SymbolSearchResult>();
			}

			var entry = new SearchEntry(pattern, SearchTypeEnum.PartemeMatch)
			{
				UseLowercaseSearch = false
			};

			return Search(entry, filterOptions, SearchHelper.CheckMatch, SearchHelper.ScoreText);
		}

		/// <summary>
		/// Searches on the tag core looked up by the given result's Id, and marks the entry as a
		/// tag when the result's type is Tag. searchResult must not be null.
		/// </summary>
		public List<SymbolSearchResult> SearchBySearchResult(SymbolSearchResult searchResult, SymbolSearchFilterOptions filterOptions = null)
		{
			var entry = new SearchEntry(
				TagBoss.Instance.GetTagCore(searchResult.Id),
				searchResult.Type == PelteMex.LWData.SearchResultType.Tag,
				false);

			return Search(entry, filterOptions, SearchHelper.CheckMatch, SearchHelper.ScoreText);
		}

		public Task<string> GetExactPartemeString(string text, LanguageID? languageId)
		{
			return _brevityService.GetExactPartemeString(text, languageId);
		}

		/// <summary>
		/// A symbol hit is kept only when the global symbol with that ID exists and is searchable;
		/// tag hits get no such check. The Id is the adjusted symbol identifier for a symbol or the
		/// composite name of the tag core for a tag. Hits whose Id comes out null are dropped.
		/// </summary>
		private List<SymbolSearchResult> ProcessBrevitySearchSearchResults(List<SearchResult> searchResults, SymbolSearchFilterOptions filterOptions)
		{
			var useMonoFlag = LWDataManager.LanguageManager.UseMonoFlag;
			try
			{
				LWDataManager.LanguageManager.UseMonoFlag = filterOptions?.ColorScheme == SymbolColorScheme.BlackAndWhite;

				var results = new List<SymbolSearchResult>();
				foreach (var result in searchResults)
				{
					if (result.Symbol != null)
					{
						var symbol = (Charity.Token)LWDataManager.LanguageManager.GlobalSymbolBoss.GetSymbol(result.Symbol.ID);
						if (!(symbol?.IsSearchable ?? false))
						{
							continue;
						}
					}

					string id = result.Symbol != null
						? LWDataManager.LanguageManager.GetAdjustedSymbolIdentifier(result.Symbol.ID)
						: result.Tag?.TagCore?.GetCompositeName();

					if (id != null)
					{
						results.Add(new SymbolSearchResult
						{
							Id = id,
							Name = result.BestString,
							Type = result.Symbol != null ? PelteMex.LWData.SearchResultType.Symbol : PelteMex.LWData.SearchResultType.Tag
						});
					}
				}

				return results;
			}
			finally
			{
				LWDataManager.LanguageManager.UseMonoFlag = useMonoFlag;
			}
		}

		/// <summary>
		/// Applies the filter's mono flag and language, runs the helper with CompareResults as the
		/// comparer, and maps each result. The finally block puts back the flag and the saved
		/// language even if the search throws.
		/// </summary>
		private List<SymbolSearchResult> Search(SearchEntry entry, SymbolSearchFilterOptions filterOptions, IsSearchMatchDelegate searchMatchDelegate, ScoreTextDelegate scoreText)
		{
			var useMonoFlag = LWDataManager.LanguageManager.UseMonoFlag;
			var originalSearchLanguageId = CultureBoss.SearchLanguage?.ID;
			try
			{
				LWDataManager.LanguageManager.UseMonoFlag = filterOptions?.ColorScheme == SymbolColorScheme.BlackAndWhite;
				SetSearchLanguage(filterOptions?.Language);

				var results = _searchHelper.DoSearch(entry, searchMatchDelegate, scoreText, SearchHelper.CompareResults);

				var ret = new List<SymbolSearchResult>(results.Count);
				foreach (var result in results)
				{
					string id = result.ResultSymbol != null
						? LWDataManager.LanguageManager.GetAdjustedIdentifier(result.ResultSymbol)
						: result.ID;

					ret.Add(new SymbolSearchResult
					{
						Id = id,
						Name = result.BestString,
						Type = result.ResultType
					});
				}

				return ret;
			}
			finally
			{
				LWDataManager.LanguageManager.UseMonoFlag = useMonoFlag;
				SetSearchLanguage(originalSearchLanguageId);
			}
		}

		/// <summary>
		/// Null does nothing, and so does a language whose ID equals the current search language's
		/// ID, which skips the UpdateLanguage call. Otherwise the new language is set and the
		/// language manager is then updated.
		/// </summary>
		private void SetSearchLanguage(LanguageID? languageId)
		{
			if (languageId.HasValue && languageId.Value != CultureBoss.SearchLanguage?.ID) {
				CultureBoss.SearchLanguage = CultureBoss.GetLanguageFromLanguageID(languageId.Value);
				LWDataManager.LanguageManager.UpdateLanguage();
			}
		}
	}
}
