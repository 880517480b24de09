/*
 * Runs lemma, word-form, contraction and morpheme lookups against the English model that
 * EnglishLanguageModelTests already holds. Each row gives an input and its expected result.
 * Contractions are built from two word tokens made by the model's own factory and are split back
 * into pieces by GetMorphemes.
 */
using System.Linq;
using Briteza.LanguageModel.Core;
using Xunit;

namespace Program.Tests.LanguageModel
{
    /// <summary>
    /// The lexicon lookups and contraction rules the English model rests on, read from the shipped
    /// data.
    /// </summary>
    public class LexiconAndContractionTests
    {
        /// <summary>
        /// Reuses the shared model instead of building a new one for each test.
        /// </summary>
        private static ILanguageModel Model => EnglishLanguageModelTests.Model;

        [Theory]
        [InlineData("went", "go")]
        [InlineData("Children", "child")]
        public void LemmatizesInflectedFormsWhateverTheirCase(string word, string lemma)
        {
            // Only the first lemma is checked, and the capitalized "Children" must still give
            // "child".
            Assert.Equal(lemma, Model.GetLemmas(word).First());
        }

        [Fact]
        public void AllFormsOfAWordComeFromItsLemma()
        {
            // Sorting removes any dependence on the order GetAllForms returns.
            Assert.Equal(new[] { "ran", "run", "running", "runs" }, Model.GetAllForms("running").OrderBy(f => f).ToArray());
        }

        [Theory]
        [InlineData("do", "not", "don't")]
        [InlineData("re-", "do", "redo")]
        [InlineData("Bill", "'s", "Bill's")]
        [InlineData("dogs", "'s", "dogs'")]
        [InlineData("walk", "fast", null)]
        public void JoinsWordPairsIntoContractions(string first, string second, string? expected)
        {
            // The out values are discarded. A null result means the pair does not contract, as
            // with "walk" and "fast". Note that "dogs" with "'s" gives "dogs'".
            var contraction = Model.TryGetContraction(Model.FactoryWordToken(first), Model.FactoryWordToken(second), out _, out _);

            Assert.Equal(expected, contraction?.Text);
        }

        [Theory]
        [InlineData("doesn't", "does|n't")]
        [InlineData("Bill's", "Bill|'s")]
        [InlineData("walk", "walk")]
        public void SplitsContractionsIntoMorphemes(string word, string morphemes)
        {
            // A word with no contraction comes back as its only morpheme.
            Assert.Equal(morphemes, string.Join("|", Model.GetMorphemes(new[] { Model.FactoryWordToken(word) })));
        }
    }
}
