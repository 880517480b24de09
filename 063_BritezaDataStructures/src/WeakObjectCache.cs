/*
 * Keyed cache holding values through weak references, so the garbage collector can reclaim a value
 * no caller still holds; a lookup then returns null. Dictionary access happens under a lock on the
 * dictionary. Get combines a locked read and a locked write, with the factory call between them.
 * Keys, Values and enumeration report only entries whose target is still alive.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briteza.DataStructures
{
    public class WeakObjectCache<TKey, TValue> : IObjectCache<TKey, TValue>, IEnumerable<KeyValuePair<TKey, TValue>>
        where TValue : class
    {
        private readonly Dictionary<TKey, WeakReference<TValue>> _cache;

        public WeakObjectCache()
        {
            _cache = new Dictionary<TKey, WeakReference<TValue>>();
        }

        public WeakObjectCache(IEqualityComparer<TKey> equalityComparer)
        {
            _cache = new Dictionary<TKey, WeakReference<TValue>>(equalityComparer);
        }

        /// <summary>
        /// Returns null both for a missing key and for one whose value was collected. A collected
        /// entry's key stays in the dictionary until Remove or Clear.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                lock (_cache)
                {
                    var weakReference = (WeakReference<TValue>)null;

                    if (_cache.TryGetValue(key, out weakReference))
                    {
                        var value = (TValue)null;

                        weakReference.TryGetTarget(out value);

                        return value;
                    }
                }

                return null;
            }
            // An existing key has its weak reference retargeted instead of replaced.
            set
            {
                lock (_cache)
                {
                    var weakReference = (WeakReference<TValue>)null;

                    if (_cache.TryGetValue(key, out weakReference))
                    {
                        weakReference.SetTarget(value);
                    }
                    else
                    {
                        // Maintain weak reference so it's only rooted as long as it takes to fetch the object
                        _cache.Add(key, new WeakReference<TValue>(value));
                    }
                }
            }
        }

        /// <summary>
        /// A null read, from a missing key or a collected value, triggers the factory. The lock is
        /// not held while the factory runs. With a null factory the null is returned as is. The
        /// caller's returned reference is what keeps a new value alive.
        /// </summary>
        public TValue Get(TKey key, Func<TValue> createExpression)
        {
            var value = this[key];

            if (value == null && createExpression != null)
            {
                value = createExpression();
                this[key] = value;
            }

            return value;
        }

        public void Clear()
        {
            lock (_cache)
            {
                _cache.Clear();
            }
        }

        public bool Remove(TKey key)
        {
            lock (_cache)
            {
                return _cache.Remove(key);
            }
        }

        /// <summary>
        /// The lock stays held from the first MoveNext until the enumeration finishes or is
        /// disposed. Each live target is returned through a strong reference.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            lock (_cache)
            {
                foreach (var pair in _cache)
                {
                    var value = (TValue)null;

                    // If weak reference still rooted, then we should capture in a strong reference
                    if (pair.Value.TryGetTarget(out value))
                    {
                        yield return new KeyValuePair<TKey, TValue>(pair.Key, value);
                    }
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerable<TKey> Keys()
        {
            return this.Select(kvp => kvp.Key);
        }

        public IEnumerable<TValue> Values()
        {
            return this.Select(kvp => kvp.Value);
        }
    }
}
