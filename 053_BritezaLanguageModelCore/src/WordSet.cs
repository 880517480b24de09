/*
 * Wraps a string HashSet as a word set: words are added one at a time or in bulk, tested for
 * membership, and enumerated in no guaranteed order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Briteza.LanguageModel.Core
{
    /// <summary>
    /// An unordered collection of unique words. Backed by a HashSet.
    /// </summary>
    public class WordSet : IWordSet, IEnumerable<string>
    {
        private readonly HashSet<string> _words = new HashSet<string>();

        public WordSet()
        {
        }

        public WordSet(IEnumerable<string> words)
        {
            // Duplicates in the input collapse into one entry, and comparison uses default
            // case-sensitive string equality.
            _words.UnionWith(words);
        }

        public bool Contains(string word)
        {
            return _words.Contains(word);
        }

        public IEnumerator<string> GetEnumerator()
        {
            return _words.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(string word)
        {
            // Adding a word that is already present changes nothing.
            _words.Add(word);
        }
    }
}
