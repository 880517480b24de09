/*
 * Maps words to words through a dictionary. IEnumerable together with Add permits
 * collection-initializer syntax.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Briteza.LanguageModel.Core
{
    public class WordMap : IWordMap, IEnumerable
    {
        private readonly Dictionary<string, string> _map = new Dictionary<string, string>();

        public WordMap()
        {
        }

        public WordMap(IEnumerable<KeyValuePair<string, string>> items)
        {
            foreach (var item in items)
            {
                // Dictionary.Add throws on a duplicate or null key, here and in Add alike.
                _map.Add(item.Key, item.Value);
            }
        }

        public WordMap(IEnumerable<Tuple<string, string>> items)
        {
            foreach (var item in items)
            {
                _map.Add(item.Item1, item.Item2);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Enumeration yields KeyValuePair<string, string> entries.
            return _map.GetEnumerator();
        }

        /// <summary>
        /// A missing key yields null instead of throwing.
        /// </summary>
        public string this[string key] => _map.TryGetValue(key, out var result) ? result : null;

        public void Add(string k, string v)
        {
            _map.Add(k, v);
        }
    }
}
