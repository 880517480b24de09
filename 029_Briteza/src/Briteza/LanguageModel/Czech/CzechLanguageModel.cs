/*
 * Sets up the shared lite language model for Czech. It passes the caller's dependencies on to the
 * base class together with the fixed code "cs", a new CzechTokenizer and a false flag.
 */
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Impl;
using SQLite.Net.Interop;

namespace Briteza.LanguageModel.Czech
{
    public class CzechLanguageModel : LiteLanguageModel
    {
        public CzechLanguageModel(string rootPath,
            IWordPredictor wordPredictor,
            ISQLitePlatform sqlitePlatform,
            ISqliteUnicode sqliteUnicode,
            DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory,
            string name)
            : base(
                  rootPath,
                  wordPredictor,
                  sqlitePlatform,
                  sqliteUnicode,
                  name,
                  "cs",
                  deepInflectionPredictorModelFactory,
                  new CzechTokenizer(),
                  false
            )
        {
        }

        /// <summary>
        /// Supplies "Czech" to the base class through this override.
        /// </summary>
        protected override string LanguageTagName => "Czech";
    }
}
