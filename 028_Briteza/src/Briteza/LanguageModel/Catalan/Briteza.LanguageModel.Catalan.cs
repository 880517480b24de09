/*
 * Sets up a Catalan language model on top of LiteLanguageModel: caller arguments go to the base
 * constructor along with fixed values, and the display name is overridden.
 */
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;

using SQLite.Net.Interop;

namespace Briteza.LanguageModel.Catalan
{
    public class CatalanLanguageModel : Briteza.LanguageModel.Core.Impl.LiteLanguageModel
    {
        /// <summary>
        /// Arguments are forwarded unchanged, but name moves ahead of the fixed "ca" code, so the
        /// base parameter order differs from this one.
        /// </summary>
        public CatalanLanguageModel(
            string rootPath,
            Briteza.LanguageModel.Core.IWordPredictor wordPredictor,
            ISQLitePlatform sqlitePlatform,
            Briteza.LanguageModel.Core.EntityModel.ISqliteUnicode sqliteUnicode,
            Briteza.LanguageModel.Core.DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory,
            string name
        )
            : base(rootPath, wordPredictor, sqlitePlatform, sqliteUnicode, name, "ca", deepInflectionPredictorModelFactory, null, false)
        {

        }

        protected override string LanguageTagName
        {
            get
            {
                // Always the same constant.
                return "Catalan";
            }
        }
    }
}
