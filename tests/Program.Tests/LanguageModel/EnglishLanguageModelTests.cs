using System.Linq;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.English;
using Briteza.LanguageModel.TFInflectionPredictor;
using SQLite.Net.Platform.Win32;
using Xunit;

namespace Program.Tests.LanguageModel
{
    /// <summary>
    /// The message window's job: the English model, opened on the shipped data the way 051's
    /// LanguageModelResourceMap opens it, predicts the inflection of the typed word from the word
    /// before it.
    /// </summary>
    public class EnglishLanguageModelTests
    {
        internal static readonly ILanguageModel Model = new UsEnglishLanguageModel(EnglishModelData.RootPath,
            new StubWordPredictor(), new SQLitePlatformWin32(), new StubSqliteUnicode(),
            DeepInflectionPredictorFactory.FactoryDeepInflectionPredictorModel, "en_US");

        /// <summary>
        /// Model key 1 is the one 051 asks English for (the deep model); with no deep model data
        /// it falls back to the inflection predictor database like key 0.
        /// </summary>
        [Theory]
        [InlineData("she", "walk", "walks", 0)]
        [InlineData("I", "walk", "walk", 0)]
        [InlineData("she", "go", "goes", 1)]
        public void PredictsInflectionOfTypedWordFromPrecedingWord(string preceding, string typed, string expected, int modelKey)
        {
            var inflector = Model.GetPredictiveInflector(Model.WordTokenize(preceding).ToList(), modelKey);

            var inflected = inflector.TryInflect(Model.FactoryWordToken(typed), noInPlace: true);

            Assert.Equal(expected, inflected?.Text);
        }

        [Fact]
        public void ArticleBeforeACapitalisedVowelWordBecomesAn()
        {
            var sentence = Model.WordTokenize("I want a Apple").ToList();

            Assert.Equal("an", Model.GetGrammarUpdater(sentence)?.Invoke(sentence[2])?.Single().Text);
        }
    }
}
