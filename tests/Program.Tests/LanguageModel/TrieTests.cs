/*
 * Checks the generic Trie, where FindAll looks for stored sequences starting at each position of
 * the input, and the PredicateTrie, where Match tests one predicate per leading element and
 * collects the values of every stored run that matches.
 */
using System;
using System.Linq;
using Briteza.LanguageModel.Core.Impl;
using Xunit;

namespace Program.Tests.LanguageModel
{
    /// <summary>
    /// The path tries the tokenizer's affixes and the grammar rules are looked up in.
    /// </summary>
    public class TrieTests
    {
        [Fact]
        public void FindAllGivesEveryStoredPrefixAtEachPosition()
        {
            var trie = new Trie<char> { "a", "ab", "b" };

            // Each result is a pair of start index and matched elements. With longestFirst, "ab"
            // comes before "a" at position 0, and "b" is found at both 1 and 2.
            var found = trie.FindAll("abb".ToList(), longestFirst: true).Select(t => t.Item1 + ":" + string.Concat(t.Item2));

            Assert.Equal(new[] { "0:ab", "0:a", "1:b", "2:b" }, found);
            Assert.True(trie.Contains("ab"));
            // Contains needs a whole stored sequence, and "abb" was never added.
            Assert.False(trie.Contains("abb"));
        }

        [Fact]
        public void PredicateTrieMatchesLeadingRunsShortestFirst()
        {
            Predicate<string> isThe = s => s == "the";
            Predicate<string> isWord = s => s.All(char.IsLetter);
            var trie = new PredicateTrie<string, string>();
            trie.Add(new[] { isThe }, "article");
            trie.Add(new[] { isThe, isWord }, "noun phrase");
            trie.Add(new[] { isWord, isWord, isWord }, "three words");

            // Values come back shortest run first. "." fails isWord, so the three-word entry is
            // not matched.
            Assert.Equal(new[] { "article", "noun phrase" }, trie.Match(new[] { "the", "dog", "." }));
            Assert.Equal(new[] { "article", "noun phrase", "three words" }, trie.Match(new[] { "the", "dog", "ran" }));
            // "a" fails isThe, and the three-word entry needs three elements, so nothing matches.
            Assert.Empty(trie.Match(new[] { "a", "dog" }));
            // Adding a second value for a predicate sequence already stored (the same delegate
            // instance) throws.
            Assert.Throws<ArgumentException>(() => trie.Add(new[] { isThe }, "again"));
        }
    }
}
