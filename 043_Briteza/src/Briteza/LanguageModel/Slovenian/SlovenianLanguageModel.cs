/*
 * Builds a Slovenian language model entirely through the LiteLanguageModel base class and adds no
 * logic of its own beyond a fixed language code and tag name.
 */
namespace Briteza.LanguageModel.Slovenian
{
    using Core;
    using Core.EntityModel;

    public class SlovenianLanguageModel : Briteza.LanguageModel.Core.Impl.LiteLanguageModel
    {
        /// <summary>
        /// Passes every caller argument through unchanged, moves name ahead of the fixed "sl" code,
        /// and ends with null and false.
        /// </summary>
        public SlovenianLanguageModel(string rootPath, IWordPredictor wordPredictor, SQLite.Net.Interop.ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode, DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name)
            : base(rootPath, wordPredictor, sqlitePlatform, sqliteUnicode, name, "sl", deepInflectionPredictorModelFactory, null, false)
        {
        }
        protected override string LanguageTagName { get { return "Slovenian"; } }
    }
}
