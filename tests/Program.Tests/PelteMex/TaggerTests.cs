using PelteMex.Prediction;
using Xunit;

namespace Program.Tests.PelteMex
{
    /// <summary>
    /// The part-of-speech tagger on a small lexicon built through the program's own Lexicon and
    /// ListPile classes: word counts under each tag, and tag pair and triple counts.
    /// </summary>
    public class TaggerTests
    {
        [Fact]
        public void AssignTags_TagsAWordByTheWordsBeforeIt()
        {
            var classes = new Lexicon();
            LexItem det = classes.AddItem("DET", 10);
            LexItem noun = classes.AddItem("NOUN", 13);
            LexItem verb = classes.AddItem("VERB", 7);
            classes.AddSequence(new[] { det, noun }, 9);
            classes.AddSequence(new[] { det, verb }, 1);
            classes.AddSequence(new[] { noun, verb }, 8);
            classes.AddSequence(new[] { noun, noun }, 2);
            classes.AddSequence(new[] { det, noun, verb }, 7);
            classes.AddSequence(new[] { det, noun, noun }, 1);

            // Words in ordinal order; "runs" is as often a noun as a verb.
            var words = new Lexicon();
            LexItem dog = words.AddItem("dog", 10);
            LexItem runs = words.AddItem("runs", 10);
            LexItem the = words.AddItem("the", 10);
            dog.ConditionalPile = new ListPile();
            dog.ConditionalPile.InsertNode(noun, 8);
            dog.ConditionalPile.InsertNode(verb, 2);
            runs.ConditionalPile = new ListPile();
            runs.ConditionalPile.InsertNode(noun, 5);
            runs.ConditionalPile.InsertNode(verb, 5);
            the.ConditionalPile = new ListPile();
            the.ConditionalPile.InsertNode(det, 10);

            var tagger = new Tagger { ClassLexicon = classes, WordLexicon = words };

            // The newest word comes first.
            tagger.AssignTags(new[] { runs, dog, the });
            Assert.Equal("VERB", tagger.GetMostLikelyTag(0).Text);
            Assert.Equal("DET", tagger.GetMostLikelyTag(2).Text);

            tagger.AssignTags(new[] { runs, the });
            Assert.Equal("NOUN", tagger.GetMostLikelyTag(0).Text);
        }
    }
}
