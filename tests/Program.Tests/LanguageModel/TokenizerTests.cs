/*
 * Tests the English tokenizer for en-US in three ways: splitting text into sentences of word
 * tokens, joining tokens back into text with the spacing each token calls for, and reporting word
 * and whitespace spans as (start, length) pairs.
 */
using System.Globalization;
using System.Linq;
using Briteza.LanguageModel.English;
using Xunit;

namespace Program.Tests.LanguageModel
{
    /// <summary>
    /// The English tokenizer: sentence and word splitting, and joining tokens back with the
    /// separators its bindings call for.
    /// </summary>
    public class TokenizerTests
    {
        private static readonly EnglishTokenizer Tokenizer = new EnglishTokenizer(new CultureInfo("en-US"));

        [Fact]
        public void SplitsSentencesAndKeepsAbbreviationsAndContractionsWhole()
        {
            // The missing space after "Morris." still ends the sentence. "Dr." and "can't" each
            // stay a single token, and "..." stays one token.
            var sentences = Tokenizer.SentenceTokenize("I called Dr. Morris.He can't come, sadly...").Select(s => string.Join("|", s)).ToList();

            Assert.Equal(new[] { "I|called|Dr.|Morris|.", "He|can't|come|,|sadly|..." }, sentences);
        }

        [Theory]
        [InlineData(new[] { "Hi", ",", "you", "!" }, "Hi, you!")]
        [InlineData(new[] { "say", "(", "hi", ")", "." }, "say (hi).")]
        [InlineData(new[] { "wait", "...", "now" }, "wait... now")]
        public void JoinsTokensWithTheSeparatorsTheirBindingsGive(string[] tokens, string expected)
        {
            Assert.Equal(expected, Tokenizer.Join(tokens));
        }

        [Fact]
        public void WordParseGivesWordAndWhitespaceRegions()
        {
            var (words, whitespace) = Tokenizer.WordParse("go  home");

            // For "go  home", "go" starts at 0 with length 2, and "home" starts at 4 with length
            // 4.
            Assert.Equal(new[] { (0, 2), (4, 4) }, words.ToArray());
            // The two spaces form a single region that starts at 2 with length 2.
            Assert.Equal(new[] { (2, 2) }, whitespace.ToArray());
        }
    }
}
