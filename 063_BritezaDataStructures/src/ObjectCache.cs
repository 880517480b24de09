/*
 * Thread-safe keyed cache that holds strong references to its values, so an entry stays until
 * Clear. Every member locks the inner dictionary. Get creates a missing value through the caller's
 * factory inside that lock. Enumeration, Keys and Values return copies taken under the lock, so
 * callers can iterate while others change the cache.
 */
using System;
using System.Collections.Generic;

namespace Briteza.DataStructures
{
    public class ObjectCache<TKey, TValue> : IObjectCache<TKey, TValue>, IEnumerable<KeyValuePair<TKey, TValue>>
        where TValue : class
    {
        private readonly Dictionary<TKey, TValue> _cache;

        public ObjectCache()
        {
            _cache = new Dictionary<TKey, TValue>();
        }

        public ObjectCache(IEqualityComparer<TKey> equalityComparer)
        {
            _cache = new Dictionary<TKey, TValue>(equalityComparer);
        }

        /// <summary>
        /// Returns null for a missing key instead of throwing, because TryGetValue leaves the out
        /// value at its default.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                lock (_cache)
                {
                    var value = (TValue)null;
                    _cache.TryGetValue(key, out value);
                    return value;
                }
            }
        }

        /// <summary>
        /// The factory runs while the lock is held, so concurrent callers for any key wait, and a
        /// key's factory runs at most once until Clear. A null result is stored and returned as is.
        /// A factory exception leaves the key absent.
        /// </summary>
        public TValue Get(TKey key, Func<TValue> createObjectExpression)
        {
            lock (_cache)
            {
                var value = (TValue)null;

                if (!_cache.TryGetValue(key, out value))
                {
                    value = createObjectExpression();
                    _cache[key] = value;
                }

                return value;
            }
        }

        public void Clear()
        {
            lock (_cache)
            {
                _cache.Clear();
            }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            lock (_cache)
            {
                return new List<KeyValuePair<TKey, TValue>>(_cache).GetEnumerator();
            }
        }

        public IEnumerable<TKey> Keys()
        {
            lock (_cache)
            {
                return new List<TKey>(_cache.Keys);
            }
        }

        public IEnumerable<TValue> Values()
        {
            lock (_cache)
            {
                return new List<TValue>(_cache.Values);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            lock (_cache)
            {
                return new List<KeyValuePair<TKey, TValue>>(_cache).GetEnumerator();
            }
        }
    }
}
