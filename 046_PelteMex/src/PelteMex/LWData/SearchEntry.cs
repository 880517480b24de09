namespace PelteMex.LWData
{
  /// <summary>
  /// What the user searches for: the term as typed and as matched, and how to match it; or the
  /// tag whose contents are listed. SearchTerm is the term lowercased, LiteralSearchTerm the term
  /// as typed.
  /// </summary>
  public class SearchEntry
  {
    public SearchEntryType EntryType { get; set; } = SearchEntryType.Text;
    public string SearchTerm { get; set; }
    public string LiteralSearchTerm { get; set; }
    public Charity.SearchTypeEnum? SearchTypeOverride { get; set; }
    public bool UseLowercaseSearch { get; set; }

    /// <summary>
    /// The tag listed by a Tag entry; null lists each source's root.
    /// </summary>
    public Charity.TagCore TagCore { get; set; }

    /// <summary>
    /// Whether a Tag entry lists the items under the tag too, and those under its subtags
    /// (the two flags of the term constructor are read the same way; a term search does not
    /// use them: what they mean there is shown nowhere).
    /// </summary>
    public bool GetReferences { get; set; }
    public bool RecurseReferences { get; set; }

    public SearchEntry()
    {
    }

    public SearchEntry(SearchEntryType entryType)
    {
      EntryType = entryType;
    }

    /// <summary>
    /// A text entry, matched ignoring case.
    /// </summary>
    public SearchEntry(string searchTerm, Charity.SearchTypeEnum searchType)
      : this(searchTerm, false, false, searchType)
    {
    }

    public SearchEntry(string searchTerm, bool getReferences, bool recurseReferences, Charity.SearchTypeEnum searchType)
    {
      EntryType = SearchEntryType.Text;
      SearchTerm = searchTerm?.ToLower();
      LiteralSearchTerm = searchTerm;
      SearchTypeOverride = searchType;
      UseLowercaseSearch = true;
      GetReferences = getReferences;
      RecurseReferences = recurseReferences;
    }

    public SearchEntry(Charity.TagCore tagCore, bool getReferences, bool recurseReferences)
    {
      EntryType = SearchEntryType.Tag;
      TagCore = tagCore;
      GetReferences = getReferences;
      RecurseReferences = recurseReferences;
    }
  }
}
