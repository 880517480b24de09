using System.Collections.Generic;
using PelteMex.Interfaces;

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
  }
}
