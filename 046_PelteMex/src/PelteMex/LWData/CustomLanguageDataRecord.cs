// Stand-in for a user symbol library's language records (their layout is not in the first commit): they cannot be read.
using System;

namespace PelteMex.LWData
{
  /// <summary>
  /// A user library's language data. The record layout is unknown here.
  /// </summary>
  public class CustomLanguageDataRecord : DataManager.DataRecord
  {
    public void LoadData()
    {
      throw new NotSupportedException("Custom language records of the symbol libraries cannot be read: their layout is unknown.");
    }
  }
}
