// Stand-in for the user's usage counts file (its layout is not in the first commit): counts start empty and are not written.
using System;
using System.IO;

namespace PelteMex.LWData
{
  /// <summary>
  /// The user's usage counts file. Its layout is unknown: a missing file opens empty, an
  /// existing one cannot be read, and nothing is written back.
  /// </summary>
  public class UsageCounts
  {
    public void Open(string path)
    {
      if (File.Exists(path))
        throw new NotSupportedException("The usage counts file " + path + " cannot be read: its layout is unknown.");
    }

    public void Flush()
    {
    }

    public void Close()
    {
    }
  }
}
