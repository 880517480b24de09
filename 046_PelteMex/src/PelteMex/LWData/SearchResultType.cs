namespace PelteMex.LWData
{
  /// <summary>
  /// What a search result stands for.
  /// </summary>
  public enum SearchResultType
  {
    Symbol,
    Tag,
    Vocabulary,
    Project,
    Folder
  }
}
