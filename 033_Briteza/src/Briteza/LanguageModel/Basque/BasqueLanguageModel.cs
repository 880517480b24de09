/*
 * Defines a Basque language model by passing its dependencies to the LiteLanguageModel base
 * constructor with "eu", the ISO 639-1 code for Basque, and by overriding LanguageTagName to
 * return "Basque".
 */
using SQLite.Net.Interop;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.Basque
{
    public class BasqueLanguageModel : LiteLanguageModel
    {
        /// <summary>
        /// Arguments are reordered for the base: name comes before the "eu" code, and the
        /// inflection factory comes after it.
        /// </summary>
        public BasqueLanguageModel(
            string rootPath,
            IWordPredictor wordPredictor,
            ISQLitePlatform sqlitePlatform,
            ISqliteUnicode sqliteUnicode,
            DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory,
            string name)
            : base(
                rootPath,
                wordPredictor,
                sqlitePlatform,
                sqliteUnicode,
                name,
                "eu",
                deepInflectionPredictorModelFactory,
                null,
                false)
        { }

        protected override string LanguageTagName => "Basque";
    }
}
