/*
 * Specializes the lite language model for Korean by forwarding its dependencies to the base class
 * with the "ko" language code and fixed trailing arguments, and by reporting "Korean" as its tag
 * name.
 */
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Impl;
using SQLite.Net.Interop;

namespace Briteza.LanguageModel.Korean
{
  public class KoreanLanguageModel : LiteLanguageModel
  {
    /// <summary>
    /// The base call places name before "ko", which differs from this constructor's own parameter
    /// order.
    /// </summary>
    public KoreanLanguageModel(string rootPath, IWordPredictor wordPredictor, ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode, DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name) : base(rootPath, wordPredictor, sqlitePlatform, sqliteUnicode, name, "ko", deepInflectionPredictorModelFactory, null, false)
    {
    }

    protected override string LanguageTagName
    {
      get
      {
        return "Korean";
      }
    }
  }
}
