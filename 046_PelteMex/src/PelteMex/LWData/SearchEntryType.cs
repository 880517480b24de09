namespace PelteMex.LWData
{
  /// <summary>
  /// What a search entry asks for: the default results (the entries at the root of each source),
  /// matches of a text, or what lies under a tag.
  /// </summary>
  public enum SearchEntryType
  {
    Default,
    Text,
    Tag
  }
}
