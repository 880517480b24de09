// Stand-in for a stock symbol library's language records (their layout is not in the first commit): they cannot be read.
using System;

namespace PelteMex.LWData
{
  /// <summary>
  /// A stock library's language data (its senses, symbols and words), loaded into the local
  /// bosses LanguageBoss sets before LoadData. The record layout is unknown here.
  /// </summary>
  public class LanguageDataRecord : DataManager.DataRecord
  {
    public static Charity.SymbolBoss LocalSymbolBoss { get; set; }
    public static Charity.SenseBoss LocalSenseBoss { get; set; }
    public static Charity.LemmaBoss LocalLemmaBoss { get; set; }

    public SymbolDataFolder SymbolFolder { get; set; }

    public virtual void LoadData()
    {
      throw new NotSupportedException("Language records of the symbol libraries cannot be read: their layout is unknown.");
    }
  }
}
