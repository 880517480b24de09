/*
 * Specializes the shared LiteLanguageModel base for Ukrainian: the constructor forwards every
 * dependency unchanged, adding the fixed language code "uk", and LanguageTagName reports
 * "Ukrainian".
 */
using SQLite.Net.Interop;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.Ukrainian
{
    public class UkrainianLanguageModel : LiteLanguageModel
    {

        public UkrainianLanguageModel(string rootPath, IWordPredictor wordPredictor, ISQLitePlatform sqlitePlatform,
            ISqliteUnicode sqliteUnicode, DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name)
            : base(rootPath, wordPredictor, sqlitePlatform, sqliteUnicode, name, "uk", deepInflectionPredictorModelFactory, null, false)
        { }

        protected override string LanguageTagName
        {
            get { return "Ukrainian"; }
        }

    }
}
