using System;
using System.Collections.Generic;
using PelteMex.Interfaces;
using ProjectSys;

namespace PelteMex.LWData
{
  /// <summary>
  /// Keeps the searchable sources, one per search type: registering a type again replaces the
  /// earlier provider. An instance searches the source of its search type; SearchType.Text
  /// searches every registered source once, in the order of their types (no source registers
  /// under Text, so that reading is the plainest form).
  /// </summary>
  public class SearchHelper
  {
    private static readonly Dictionary<SearchType, SearchProvider> _availableSearchProviders = new Dictionary<SearchType, SearchProvider>();

    private readonly SearchType _searchType;

    public SearchHelper(SearchType searchType)
    {
      _searchType = searchType;
    }

    /// <summary>
    /// The results of each source in turn, in the order the source gives them: a Default entry
    /// lists each source's root, a Tag entry what lies under its tag, a Text entry the matches
    /// of its term.
    /// </summary>
    public List<SearchResult> DoSearch(SearchEntry searchEntry, IsSearchMatchDelegate IsSearchMatch, ScoreTextDelegate ScoreText, Comparison<SearchResult> CompareResults)
    {
      List<SearchResult> resultList = new List<SearchResult>();
      List<ISearchable> searchables = new List<ISearchable>();
      List<SearchType> types = new List<SearchType>(_availableSearchProviders.Keys);
      types.Sort();

      foreach (SearchType type in types)
      {
        ISearchable searchable = _availableSearchProviders[type].Searchable;
        if ((_searchType == SearchType.Text || type == _searchType) && !searchables.Contains(searchable))
          searchables.Add(searchable);
      }

      foreach (ISearchable searchable in searchables)
      {
        switch (searchEntry.EntryType)
        {
          case SearchEntryType.Default:
            searchable.GetDirectories(resultList, searchable.GetRootDirectory(), false, false, CompareResults);
            break;
          case SearchEntryType.Tag:
            searchable.GetDirectories(resultList, searchEntry.TagCore, searchEntry.GetReferences, searchEntry.RecurseReferences, CompareResults);
            break;
          default:
            searchable.GetMatches(resultList, searchEntry, IsSearchMatch, ScoreText, CompareResults);
            break;
        }
      }

      return resultList;
    }

    /// <summary>
    /// Whether the lowercased name matches the entry's term by the entry's search type (Beginning
    /// when none is set): LabelExact the whole name, WordExact a whole word of it, LabelAnywhere
    /// any part, the others the start of the name.
    /// </summary>
    public static bool CheckMatch(string name, SearchEntry searchEntry)
    {
      string term = searchEntry.SearchTerm;
      if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(term))
        return false;

      switch (searchEntry.SearchTypeOverride ?? Charity.SearchTypeEnum.Beginning)
      {
        case Charity.SearchTypeEnum.LabelExact:
          return name == term;
        case Charity.SearchTypeEnum.WordExact:
          return Array.IndexOf(name.Split(' '), term) >= 0;
        case Charity.SearchTypeEnum.LabelAnywhere:
          return name.Contains(term);
        default:
          return name.StartsWith(term, StringComparison.Ordinal);
      }
    }

    /// <summary>
    /// 3 when the name is the term as typed, 2 when it is the term ignoring case, 1 when it begins
    /// with the term, else 0.
    /// </summary>
    public static int ScoreText(string lowerName, string name, string searchTerm, string literalSearchTerm)
    {
      if (name != null && name == literalSearchTerm)
        return 3;
      if (lowerName == null || string.IsNullOrEmpty(searchTerm))
        return 0;
      if (lowerName == searchTerm)
        return 2;
      return lowerName.StartsWith(searchTerm, StringComparison.Ordinal) ? 1 : 0;
    }

    /// <summary>
    /// Higher scores first; results of equal score keep the order they came in.
    /// </summary>
    public static int CompareResults(SearchResult a, SearchResult b)
    {
      return b.MatchScore.CompareTo(a.MatchScore);
    }

    public static void RegisterAvailableSearchProvider(SearchProvider provider)
    {
      _availableSearchProviders[provider.SearchType] = provider;
    }

    public static void UnRegisterAvailableSearchProvider(SearchType searchType)
    {
      _availableSearchProviders.Remove(searchType);
    }

    /// <summary>
    /// Adds the result, after any equal ones where a comparison keeps the list in order, else at
    /// the end. With checkDups a result whose object is already listed is not added again.
    /// </summary>
    public static void AddResult(List<SearchResult> resultList, SearchResult result, bool checkDups, Comparison<SearchResult> CompareResults)
    {
      if (checkDups && resultList.Exists(r => r.ResultObject == result.ResultObject))
        return;

      if (CompareResults == null)
      {
        resultList.Add(result);
        return;
      }

      int index = resultList.Count;
      while (index > 0 && CompareResults(resultList[index - 1], result) > 0)
        index--;
      resultList.Insert(index, result);
    }

    /// <summary>
    /// A project matches by its lowercased name or by the lowercased value of any of its
    /// properties.
    /// </summary>
    public static bool IsFolderRecordMatch(string name, ContentPropertyList propList, SearchEntry searchEntry, IsSearchMatchDelegate IsSearchMatch)
    {
      if (IsSearchMatch(name, searchEntry))
        return true;

      if (propList == null)
        return false;

      foreach (ContentPropertyList.Type type in Enum.GetValues(typeof(ContentPropertyList.Type)))
      {
        string value = propList[type];
        if (value.Length > 0 && IsSearchMatch(value.ToLower(), searchEntry))
          return true;
      }

      return false;
    }
  }
}
