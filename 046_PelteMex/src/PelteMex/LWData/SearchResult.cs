namespace PelteMex.LWData
{
  /// <summary>
  /// One hit of a search or browse: the object found (symbol, lexeme, tag core, record), what it
  /// is, and the text and score it was found by.
  /// </summary>
  public class SearchResult
  {
    public object ResultObject { get; }
    public SearchResultType ResultType { get; }
    public ResultOriginEnum ResultOrigin { get; set; }
    public string BestString { get; set; }
    public string ID { get; set; }
    public int MatchScore { get; set; }
    public Charity.Sense ResultSense { get; set; }
    public Charity.Lexeme ResultLexeme { get; set; }

    /// <summary>
    /// The symbol shown for a vocabulary result.
    /// </summary>
    public Charity.Symbol ForceSymbol { get; set; }

    public Charity.Symbol ResultSymbol => ResultObject as Charity.Symbol;

    public Charity.Parteme ResultParteme => ResultLexeme as Charity.Parteme ?? ResultLexeme?.ParentParteme;

    public SearchResult(object resultObject, SearchResultType resultType)
    {
      ResultObject = resultObject;
      ResultType = resultType;
    }
  }
}
