using System.Collections.Generic;

namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// A cache of at most capacity entries. Reading or adding an entry makes it the most recently
    /// used; adding past the capacity drops the least recently used one.
    /// </summary>
    public class LruCache<TKey, TValue>
    {
        private readonly int _capacity;
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _entries = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
        private readonly LinkedList<KeyValuePair<TKey, TValue>> _usage = new LinkedList<KeyValuePair<TKey, TValue>>();

        public LruCache(int capacity)
        {
            _capacity = capacity;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            if (!_entries.TryGetValue(key, out var node))
            {
                value = default(TValue);
                return false;
            }

            _usage.Remove(node);
            _usage.AddFirst(node);
            value = node.Value.Value;
            return true;
        }

        /// <summary>
        /// A key already in the cache gets the new value.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            if (_entries.TryGetValue(key, out var node))
            {
                _usage.Remove(node);
                _entries.Remove(key);
            }

            _entries[key] = _usage.AddFirst(new KeyValuePair<TKey, TValue>(key, value));

            while (_entries.Count > _capacity)
            {
                _entries.Remove(_usage.Last.Value.Key);
                _usage.RemoveLast();
            }
        }
    }
}
