/*
 * Specializes LiteLanguageModel for Irish by forwarding every constructor dependency to the base
 * along with the fixed language code "ga".
 */
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;
using SQLite.Net.Interop;
using Briteza.LanguageModel.Core.EntityModel;

namespace Briteza.LanguageModel.Irish
{
    public class IrishLanguageModel : LiteLanguageModel
    {
        /// <summary>
        /// Name is reordered: it comes last here but precedes "ga" in the base call.
        /// </summary>
        public IrishLanguageModel(string rootPath, IWordPredictor wordPredictor, ISQLitePlatform sqlitePlatform,
            ISqliteUnicode sqliteUnicode, DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name) : base(rootPath, wordPredictor, sqlitePlatform, sqliteUnicode, name, "ga",
            deepInflectionPredictorModelFactory, null, false)
        {
        }

        protected override string LanguageTagName => "Irish";
    }
}
