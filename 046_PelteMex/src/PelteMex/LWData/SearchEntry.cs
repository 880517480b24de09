namespace PelteMex.LWData
{
  /// <summary>
  /// What the user searches for: the term as typed and as matched, and how to match it.
  /// </summary>
  public class SearchEntry
  {
    public string SearchTerm { get; set; }
    public string LiteralSearchTerm { get; set; }
    public Charity.SearchTypeEnum? SearchTypeOverride { get; set; }
    public bool UseLowercaseSearch { get; set; }
  }
}
