namespace PelteMex.LWData
{
  /// <summary>
  /// Why a search result is in the result list.
  /// </summary>
  public enum ResultOriginEnum
  {
    UnknownPrimary,
    ContentMatch,
    NameMatch,
    CurrentTagMatch
  }
}
