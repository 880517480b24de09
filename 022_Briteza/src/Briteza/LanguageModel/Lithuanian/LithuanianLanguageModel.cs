/*
 * Supplies a Lithuanian model on top of LiteLanguageModel; it only forwards its dependencies to
 * the base constructor with fixed settings and overrides the tag name.
 */
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Impl;
using SQLite.Net.Interop;

namespace Briteza.LanguageModel.Lithuanian
{
    public class LithuanianLanguageModel : LiteLanguageModel
    {
        /// <summary>
        /// Caller arguments pass through unchanged, and "lt" plus the trailing null and false are
        /// fixed for every instance.
        /// </summary>
        public LithuanianLanguageModel(string rootPath, IWordPredictor wordPredictor, 
                                     ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode, 
                                     DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name)
            : base(rootPath, wordPredictor, sqlitePlatform, sqliteUnicode, name, "lt", deepInflectionPredictorModelFactory, null, false)
        {
        }

		protected override string LanguageTagName => $"Lithuanian";
	}
}
