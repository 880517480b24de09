namespace PelteMex.LWData
{
  /// <summary>
  /// The dictionary used when there is no definitions file: it holds nothing.
  /// </summary>
  public class DummyDictionary : IDictionaryBoss
  {
    public void Initialize(string definitionsPath, string recordingsPath)
    {
    }

    public void Close()
    {
    }
  }
}
