using System;
using System.Collections.Generic;

namespace PelteMex.LWData
{
  /// <summary>
  /// A source the search helper can search (symbols, vocabulary, projects) and browse.
  /// </summary>
  public interface ISearchable
  {
    void GetMatches(List<SearchResult> resultList, SearchEntry searchEntry, IsSearchMatchDelegate IsSearchMatch, ScoreTextDelegate ScoreText, Comparison<SearchResult> CompareResults);
    void GetDirectories(List<SearchResult> resultList, object startDir, bool getReferences, bool recurseReferences, Comparison<SearchResult> CompareResults);
    TagRefType GetTagRefType();
    object GetRootDirectory();
  }
}
