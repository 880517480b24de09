// Stand-in for the heritage dictionary's reader (Definitions.Data, Recordings.Data; their layout is not in the first commit): the dictionary cannot be opened.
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
