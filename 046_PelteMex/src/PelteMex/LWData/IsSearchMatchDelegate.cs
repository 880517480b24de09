namespace PelteMex.LWData
{
  /// <summary>
  /// Tells whether a (lowercased) name matches the search entry.
  /// </summary>
  public delegate bool IsSearchMatchDelegate(string name, SearchEntry searchEntry);
}
