namespace PelteMex.LWData
{
  /// <summary>
  /// The languages CultureBoss registers, in the order it registers them. CultureBoss indexes a
  /// 45-slot table by (int)LanguageID, so the values run from 0 to 44; BadLanguage is the last.
  /// </summary>
  public enum LanguageID
  {
    English,
    Spanish,
    German,
    French,
    Norwegian,
    Dutch,
    Polish,
    Portuguese,
    Swedish,
    Italian,
    Danish,
    Catalan,
    English_UK,
    Finnish,
    Hmong,
    English_AU,
    Hungarian,
    Russian,
    Turkish,
    Czech,
    Korean,
    Hebrew,
    Arabic,
    Japanese,
    Chinese_Simplified,
    Vietnamese,
    Chinese_Cantonese,
    Swahili,
    Portuguese_Brazil,
    Tagalog,
    Farsi,
    Greek,
    Ukrainian,
    Slovak,
    Croatian,
    Serbian,
    Afrikaans,
    Zulu,
    Spanish_Castilian,
    English_NZ,
    Hindi,
    Bengali,
    Punjabi,
    Urdu,
    BadLanguage
  }
}
