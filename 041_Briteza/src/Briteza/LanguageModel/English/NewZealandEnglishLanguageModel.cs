/*
 * New Zealand English reuses the UK English setup unchanged, so it gets the UK inflector strings
 * and the US lexicon, tagger and inflection predictor; only its default name differs.
 */
using SQLite.Net.Interop;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;

namespace Briteza.LanguageModel.English
{
    /*
    * Language model for New Zealand English.
    */
    public class NewZealandEnglishLanguageModel : UkEnglishLanguageModel
    {        
        /// <summary>
        /// Forwards every argument to the UK constructor, which picks all locales itself through
        /// Init.
        /// </summary>
        public NewZealandEnglishLanguageModel(string rootPath, IWordPredictor wordPredictor,
            ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode, 
            DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, 
            string name = "en_NZ"): base(rootPath, wordPredictor, sqlitePlatform, sqliteUnicode,
            deepInflectionPredictorModelFactory, name)
        {
        }
    }
}
