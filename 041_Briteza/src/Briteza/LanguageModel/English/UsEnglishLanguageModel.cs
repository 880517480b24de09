/*
 * Sets up the US English model by calling the inherited Init with "en_US" for every resource:
 * inflector strings, lexicon, part-of-speech tagger and inflection predictor. It differs from the
 * UK model only in the inflector strings locale and the default name.
 */
using SQLite.Net.Interop;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;

namespace Briteza.LanguageModel.English
{
    /*
    * Language model for U.S. English.
    */
    public class UsEnglishLanguageModel : EnglishLanguageModel
    {
        public UsEnglishLanguageModel(string rootPath, IWordPredictor wordPredictor,
            ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode,
            DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name = "en_US")
        {
            // This is the only locale value that differs from the UK constructor, which uses en_GB
            // here.
            string modelCoreLocale = "en_US";

            // Reference locales for morphology and inflection.
            string referenceMorphLocale = "en_US";
            string referenceInflectLocale = "en_US";
            string referenceDeepInflectLocale = "en_US";

            // Init takes its arguments by name, so their order here need not match its parameter
            // list.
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
