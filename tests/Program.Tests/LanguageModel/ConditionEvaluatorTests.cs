/*
 * Runs ConditionEvaluator over the fixed sentence "The dogs ran", with "dogs" at relative index 0.
 * Each test checks both the parse flag that Evaluate returns and the boolean it yields through its
 * out parameter.
 */
using System.Collections.Generic;
using System.Globalization;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;
using Xunit;

namespace Program.Tests.LanguageModel
{
    /// <summary>
    /// The rule expressions the message window evaluates against the words around the caret.
    /// </summary>
    public class ConditionEvaluatorTests
    {
        private sealed class Sentence : ConditionEvaluator.IEvaluationContext
        {
            private readonly string[] _words = { "The", "dogs", "ran" };

            public CultureInfo CultureInfo { get; } = new CultureInfo("en-US");
            /// <summary>
            /// Index -1 reads "The", 0 reads "dogs" and 1 reads "ran"; any other index falls
            /// outside the array.
            /// </summary>
            public string GetWordAtIndex(int relativeIndex) => _words[relativeIndex + 1];
            public string GetPredictedPosAtIndex(int relativeIndex) => relativeIndex == 0 ? "NOUN" : "OTHER";
            public IEnumerable<string> GetLemmasAtIndex(int relativeIndex) => new[] { relativeIndex == 0 ? "dog" : _words[relativeIndex + 1].ToLower() };
            public IEnumerable<string> GetPartsOfSpeechAtIndex(int relativeIndex) => relativeIndex == 1 ? new[] { "VERB", "NOUN" } : new[] { "OTHER" };
            /// <summary>
            /// Only the name Motion yields words; any other name gets an empty set.
            /// </summary>
            public IWordSet GetNamedWordSet(string name) => name == "Motion" ? new WordSet(new[] { "ran", "walked" }) : new WordSet();
        }

        [Theory]
        [InlineData("word[-1] is \"the\"", true)]
        [InlineData("word[-1] is not the", false)]
        [InlineData("lemma[0] in {cat, dog}", true)]
        [InlineData("word[1] in wset[Motion] and ppos[0] is NOUN", true)]
        [InlineData("pos[1] in {ADJ, NOUN} or word[0] is cats", true)]
        [InlineData("not (word[0] is dogs)", false)]
        public void EvaluatesRulesAgainstTheSentence(string expression, bool expected)
        {
            // The first case is true against "The", so word comparison ignores case. pos[1] holds
            // VERB and NOUN, so "in {ADJ, NOUN}" matches.
            Assert.True(new ConditionEvaluator().Evaluate(expression, new Sentence(), out var result));
            Assert.Equal(expected, result);
        }

        [Theory]
        [InlineData("word[x] is a")]
        [InlineData("word[0] is dogs cats")]
        [InlineData("")]
        public void RejectsExpressionsThatDoNotParse(string expression)
        {
            // An expression that fails to parse reports false and leaves the result false.
            Assert.False(new ConditionEvaluator().Evaluate(expression, new Sentence(), out var result));
            Assert.False(result);
        }
    }
}
