/*
 * Defines the Hungarian language model by passing fixed settings to LiteLanguageModel; apart from
 * a display name, it adds no behaviour of its own.
 */
namespace Briteza.LanguageModel.Hungarian
{
    using Core;
    using Core.Impl;
    using Core.EntityModel;

    using SQLite.Net.Interop;

    public class HungarianLanguageModel : LiteLanguageModel
    {
        /// <summary>
        /// Forwards its arguments to the base constructor, adding the language tag "hu", a null
        /// tokenizer and false as the final flag.
        /// </summary>
        public HungarianLanguageModel(
            string rootPath,
            IWordPredictor wordPredictor,
            ISQLitePlatform sqlitePlatform,
            ISqliteUnicode sqliteUnicode,
            DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory,
            string name
        ) : base(
            rootPath,
            wordPredictor,
            sqlitePlatform,
            sqliteUnicode,
            name, // name
            "hu", // languageTag
            deepInflectionPredictorModelFactory,
            (ITokenizer)null,
            false)
        {
        }
        
        /// <summary>
        /// Display name for the "hu" tag.
        /// </summary>
        protected override string LanguageTagName
        {
            get
            {
                return "Hungarian";
            }
        }
    }
}
