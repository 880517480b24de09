namespace PelteMex.LWData
{
  /// <summary>
  /// Parts of speech of the heritage dictionary; HeritageParser turns the names into readable text.
  /// </summary>
  public enum HeritagePOSEnum
  {
    Noun,
    PluralNoun,
    ProperNoun,
    TransitiveVerb,
    IntransitiveVerb
  }
}
