/*
 * Sets up the UK English model by calling the inherited Init with a mix of locales: UK strings for
 * the inflector, but US resources for the lexicon, part-of-speech tagger and inflection predictor.
 * The Australian and New Zealand models inherit this constructor unchanged.
 */
using SQLite.Net.Interop;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;

namespace Briteza.LanguageModel.English
{
    /*
    * Language model for U.K. English.
    */
    public class UkEnglishLanguageModel : EnglishLanguageModel
    {
        /// <summary>
        /// The name goes to Init separately from the locales, which are fixed here, so a subclass
        /// passing "en_AU" still gets these same locale resources.
        /// </summary>
        public UkEnglishLanguageModel(string rootPath, IWordPredictor wordPredictor,
            ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode,
            DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name = "en_GB")
        {
            string modelCoreLocale = "en_GB";

            // Override mapping from core locale to our lemma locale.
            string referenceMorphLocale = "en_US";            
            string referenceInflectLocale = "en_US";
            string referenceDeepInflectLocale = "en_US";

            Init(
                    rootPath,
                    name: name,
                    inflectorStringsLanguage: modelCoreLocale,
                    lexiconLanguage: referenceMorphLocale,
                    posTaggerLanguage: referenceInflectLocale,
                    inflectionPredictorLanguage: referenceDeepInflectLocale,
                    wordPredictor: wordPredictor,
                    sqlitePlatform: sqlitePlatform,
                    sqliteUnicode: sqliteUnicode,
                    deepInflectionPredictorModelFactory: deepInflectionPredictorModelFactory
                );
        }
    }
}
