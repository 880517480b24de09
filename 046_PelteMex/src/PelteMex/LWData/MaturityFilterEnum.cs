namespace PelteMex.LWData
{
  /// <summary>
  /// Which symbols and words the symbol search hides: HideExplicit hides symbols tagged
  /// "Warning:Explicit"; HideWords hides those and senses tagged "Warning:Mature" as well.
  /// HideAll (the name the settings pages save) and Child (the default the settings tracker
  /// starts from) are other names for HideWords, the default LanguageBoss reads.
  /// </summary>
  public enum MaturityFilterEnum
  {
    AllowAll,
    HideExplicit,
    HideWords,
    HideAll = HideWords,
    Child = HideWords
  }
}
