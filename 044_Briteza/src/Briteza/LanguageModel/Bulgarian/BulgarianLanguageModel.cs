/*
 * Specializes LiteLanguageModel for Bulgarian: the constructor forwards its dependencies with the
 * fixed language code "bg", and the tag name reports "Bulgarian".
 */
using SQLite.Net.Interop;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.Bulgarian
{ 
    public class BulgarianLanguageModel : LiteLanguageModel
    {
        /// <summary>
        /// The base call moves name before the factory and fixes its last two arguments to null and
        /// false.
        /// </summary>
        public BulgarianLanguageModel(string rootPath, IWordPredictor wordPredictor, ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode,
            DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name) : base(rootPath, wordPredictor, sqlitePlatform, sqliteUnicode,
            name, "bg", deepInflectionPredictorModelFactory, null, false)
        {
        }

        protected override string LanguageTagName => "Bulgarian";
    }
}
