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
