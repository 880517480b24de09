/*
 * Australian English reuses the UK English setup unchanged, so it gets the UK inflector strings
 * and the US lexicon, tagger and inflection predictor; only its default name differs.
 */
using SQLite.Net.Interop;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;

namespace Briteza.LanguageModel.English
{
    /*
    * Language model for Australian English.
    */
    public class AustralianEnglishLanguageModel : UkEnglishLanguageModel
    {
        /// <summary>
        /// Forwards every argument to the UK constructor, where the Init call does all the setup.
        /// </summary>
        public AustralianEnglishLanguageModel(string rootPath, IWordPredictor wordPredictor,
            ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode,
            DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory,
            string name = "en_AU") : base(rootPath, wordPredictor, sqlitePlatform, sqliteUnicode,
            deepInflectionPredictorModelFactory, name)
        {
        }
    }
}
