using Briteza.LanguageModel.Core;

namespace Briteza.LanguageModel.Spanish
{
  /// <summary>
  /// Converts raw text to its symbolized equivalent for <c>es-US</c> language. That is US Spanish.
  /// </summary>
  public class UsSpanishLanguageModel : SpanishLanguageModel
  {
    public UsSpanishLanguageModel(
        string rootPath,
        IWordPredictor wordPredictor,
        SQLite.Net.Interop.ISQLitePlatform sqlitePlatform,
        Briteza.LanguageModel.Core.EntityModel.ISqliteUnicode sqliteUnicode,
        Briteza.LanguageModel.Core.DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory,
        string name = "es_US")
        : base(rootPath, wordPredictor, sqlitePlatform, sqliteUnicode, deepInflectionPredictorModelFactory, name)
    {
      // This runs after the base constructor, so these designators replace whatever the base set
      // on CultureInfo.
      CultureInfo.DateTimeFormat.AMDesignator = "AM";
      CultureInfo.DateTimeFormat.PMDesignator = "PM";
    }
  }
}
