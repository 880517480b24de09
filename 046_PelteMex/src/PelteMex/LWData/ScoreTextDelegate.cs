namespace PelteMex.LWData
{
  /// <summary>
  /// Scores how well a name (lowercased and as written) matches the search term.
  /// </summary>
  public delegate int ScoreTextDelegate(string lowerName, string name, string searchTerm, string literalSearchTerm);
}
