namespace PelteMex.LWData
{
  /// <summary>
  /// Names a symbol by its identifier (for example "SYM:" followed by the symbol ID).
  /// </summary>
  public class SymbolReference
  {
    public SymbolReference()
    {
    }

    public SymbolReference(string identifier)
    {
      Identifier = identifier;
    }

    public string Identifier { get; set; }
  }
}
