/*
 * Defines the Turkish language model by passing its dependencies to LiteLanguageModel with the
 * language code "tr", and turns on inflection support.
 */
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.Turkish
{
    public partial class TurkishLanguageModel : LiteLanguageModel 
    {
        /// <summary>
        /// The name argument moves ahead of "tr" and the factory when passed to the base
        /// constructor.
        /// </summary>
        public TurkishLanguageModel(string rootPath, IWordPredictor wordPredictor, SQLite.Net.Interop.ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode, DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name) :
            base(rootPath, wordPredictor, sqlitePlatform, sqliteUnicode, name, "tr", deepInflectionPredictorModelFactory)
        {
        }
        public override bool SupportsInflection => true;
        protected override string LanguageTagName => "Turkish";
    }
}
