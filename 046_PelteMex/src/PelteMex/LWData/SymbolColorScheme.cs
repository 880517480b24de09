namespace PelteMex.LWData
{
  /// <summary>
  /// How symbols are drawn. Only BlackAndWhite switches the language manager to mono symbols, so
  /// the default is the colour scheme.
  /// </summary>
  public enum SymbolColorScheme
  {
    Color,
    BlackAndWhite
  }
}
