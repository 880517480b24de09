using SQLite.Net.Interop;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.Russian
{
    /// <summary>
    /// Russian Language Model.
    /// </summary>
    public class RussianLanguageModel : LiteLanguageModel
    {
        /// <summary>
        /// Russian language model constructor.
        /// </summary>
        /// <param name="rootPath">Language model root path, where language model files are.</param>
        /// <param name="wordPredictor">Word predictor, to be used.</param>
        /// <param name="sqlitePlatform">SQLite platform (operating system specific), to be used.</param>
        /// <param name="sqliteUnicode">SQLite unicode-anability, to be used.</param>
        /// <param name="deepInflectionPredictorModelFactory">Factory for providing a <see cref="DeepInflectionPredictorModel"/>, to be used.</param>
        /// <param name="name">Text value with a name, that can be used to identify this language model.</param>
        public RussianLanguageModel(
            string rootPath, 
            IWordPredictor wordPredictor,
            ISQLitePlatform sqlitePlatform,
            ISqliteUnicode sqliteUnicode,
            DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory,
            string name
        )
            : base(
                  rootPath,
                  wordPredictor,
                  sqlitePlatform,
                  sqliteUnicode,
                  name,
                  "ru",
                  deepInflectionPredictorModelFactory,
                  null,
                  false
              )
        {
        }

        /// <summary>
        /// Language tag name, to be used.
        /// </summary>
        protected override string LanguageTagName => "Russian";
    }
}
