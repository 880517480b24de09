using PelteMex.Interfaces;

namespace PelteMex.LWData
{
  /// <summary>
  /// A searchable source registered under a search type and a display name.
  /// </summary>
  public class SearchProvider
  {
    public ISearchable Searchable { get; }
    public SearchType SearchType { get; }
    public string Name { get; }

    public SearchProvider(ISearchable searchable, SearchType searchType, string name)
    {
      Searchable = searchable;
      SearchType = searchType;
      Name = name;
    }
  }
}
