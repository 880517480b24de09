using System;
using System.Collections.Generic;
using PelteMex.Interfaces;
using ProjectSys;

namespace PelteMex.LWData
{
  /// <summary>
  /// Keeps the searchable sources, one per search type: registering a type again replaces the
  /// earlier provider.
  /// </summary>
  public class SearchHelper
  {
    private static readonly Dictionary<SearchType, SearchProvider> _availableSearchProviders = new Dictionary<SearchType, SearchProvider>();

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
