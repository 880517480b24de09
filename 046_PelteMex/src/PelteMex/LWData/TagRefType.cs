namespace PelteMex.LWData
{
  /// <summary>
  /// What the tags of a searchable source refer to.
  /// </summary>
  public enum TagRefType
  {
    SymbolTag,
    ProjectTag
  }
}
