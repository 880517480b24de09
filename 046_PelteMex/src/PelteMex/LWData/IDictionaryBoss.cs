namespace PelteMex.LWData
{
  /// <summary>
  /// The dictionary of word definitions and their recordings.
  /// </summary>
  public interface IDictionaryBoss
  {
    void Initialize(string definitionsPath, string recordingsPath);
    void Close();
  }
}
