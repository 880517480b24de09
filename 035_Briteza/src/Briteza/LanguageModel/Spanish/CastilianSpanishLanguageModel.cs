/*
 * Configures a Castilian Spanish model by passing fixed locale names and its injected dependencies
 * to Init. A caller may override the full name, but the short name is always es_ES.
 */
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using SQLite.Net.Interop;
using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.Spanish
{
    /// <summary>
    /// Converts raw text to its symbolized equivalent for <c>es-ES</c> language. That is, Castilian Spanish.
    /// </summary>
    public class CastilianSpanishLanguageModel : SpanishLanguageModel
    {
        public CastilianSpanishLanguageModel(
            string rootPath,
            IWordPredictor wordPredictor,
            ISQLitePlatform sqlitePlatform,
            ISqliteUnicode sqliteUnicode,
            DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory,
            string name = "es_ES")
        {
            var shortName = "es_ES";
            var defaultName = "es_US";
            var defaultShortName = "es_US";
            // The default name, default short name and canonical redirect name all point to es_US
            // rather than to this locale.
            var canonicalRedirectName = "es_US";
            // Init receives the caller's name, which defaults to es_ES, together with the fixed
            // names above.
            Init(rootPath, name, shortName,
                 defaultName, defaultShortName,
                 canonicalRedirectName,
                 wordPredictor,
                 sqlitePlatform,
                 sqliteUnicode,
                 deepInflectionPredictorModelFactory);
        }
    }
}
