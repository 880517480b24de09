using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;
using SQLite.Net.Interop;

namespace Briteza.LanguageModel.Japanese
{
    public class JapaneseLanguageModel : LiteLanguageModel
    {
        /// <summary>
        /// Resources come from the "ja" folder whatever name is passed; the name chooses the
        /// culture and the key of the inflector strings.
        /// </summary>
        public JapaneseLanguageModel(string rootPath, IWordPredictor wordPredictor, ISQLitePlatform sqlitePlatform, Core.EntityModel.ISqliteUnicode sqliteUnicode, DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name)
            : base(rootPath, wordPredictor, sqlitePlatform, sqliteUnicode, name, "ja", deepInflectionPredictorModelFactory, new JapaneseTokenizer())
        {
        }

        protected override string LanguageTagName => "Japanese";

        /// <summary>
        /// Japanese has no letter case, so the first word of a sentence stays as it is.
        /// </summary>
        public override void InflectWordTokenForStartOfSentence(IWordToken startWordToken) { }
    }
}
