namespace Briteza.LanguageModel.Portuguese
{
    using Core;
    using Core.EntityModel;
    using Core.Impl;
    using SQLite.Net.Interop;

    /// <summary>
    /// Создание языковой модели для бразильского варианта португальского языка.
    /// </summary>
    public class BrazilianPortugueseLanguageModel : LiteLanguageModel
    {
        /// <summary>
        /// Инициализация нового экземпляр класса.
        /// </summary>
        /// <param name="rootPath">Путь к корню модели.</param>
        /// <param name="wordPredictor">Делегат предсказателя слов для текущей языковой модели.</param>
        /// <param name="sqlitePlatform">Платформа для работы с SQLite базой данных.</param>
        /// <param name="sqliteUnicode">Реализация обработки строк в Unicode для SQLite.</param>
        /// <param name="deepInflectionPredictorModelFactory">Фабрика для создания моделей сетей глубокого обучения, в которой нуждается предсказатель форм слов.</param>
        /// <param name="name">Имя языковой модели.</param>
        public BrazilianPortugueseLanguageModel(
            string rootPath,
            IWordPredictor wordPredictor,
            ISQLitePlatform sqlitePlatform,
            ISqliteUnicode sqliteUnicode,
            DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory,
            string name)
                : base(rootPath, wordPredictor, sqlitePlatform, sqliteUnicode, name, "pt_BR", deepInflectionPredictorModelFactory)
        {
        }

        /// <summary>
        /// Имя манифеста, по которому он находится в хранилище ресурсов сборки.
        /// </summary>
        protected override string LanguageTagName => "Portuguese";
    }
}
