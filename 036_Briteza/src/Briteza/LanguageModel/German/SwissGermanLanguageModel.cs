/*
 * German language model for Switzerland. Its constructor only chooses the culture settings passed
 * to the base Init.
 */
namespace Briteza.LanguageModel.German {
    using Briteza.LanguageModel.Core;
    using Briteza.LanguageModel.Core.EntityModel;
    using SQLite.Net.Interop;

    public class SwissGermanLanguageModel : GermanLanguageModel {
        public SwissGermanLanguageModel(string rootPath, IWordPredictor wordPredictor, ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode, DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name = "de_CH") {
            var root = "de_CH";
            var mainCultureInfoName = "de_CH";
            var variant = "de";
            var fallbackCultureInfoName = "de";
            // The root and the main culture are always "de_CH", and the variant and the fallback
            // are always "de". Only name comes from the caller.
            Init(rootPath, name, root, variant, mainCultureInfoName, fallbackCultureInfoName, wordPredictor, sqlitePlatform, sqliteUnicode, deepInflectionPredictorModelFactory);
        }
    }
}
