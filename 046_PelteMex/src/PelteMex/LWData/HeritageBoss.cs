using System;

namespace PelteMex.LWData
{
  /// <summary>
  /// The heritage dictionary read from Definitions.Data and Recordings.Data, whose layout is
  /// unknown here, so it cannot be opened.
  /// </summary>
  public class HeritageBoss : IDictionaryBoss
  {
    public void Initialize(string definitionsPath, string recordingsPath)
    {
      throw new NotSupportedException("The heritage definitions file " + definitionsPath + " cannot be read: its layout is unknown.");
    }

    public void Close()
    {
    }
  }
}
