/*
 * Cache whose values are held weakly, combined with a bounded list of strong references to the
 * values most recently fetched through Get. Those values stay alive while older ones may be
 * collected. The weak cache has its own lock, and the referencer is locked separately around each
 * use.
 */
using System;
using System.Collections.Generic;

namespace Briteza.DataStructures
{
    public class RecentObjectCache<TKey, TValue> : IObjectCache<TKey, TValue>, IEnumerable<KeyValuePair<TKey, TValue>>
		where TValue : class
	{
		private readonly WeakObjectCache<TKey, TValue> _weakObjectCache;
		private readonly RecentObjectReferencer<TValue> _recentObjectReferencer;

		public RecentObjectCache(uint size)
		{
            _weakObjectCache = new WeakObjectCache<TKey, TValue>();
			_recentObjectReferencer = new RecentObjectReferencer<TValue>(size);
		}

        public RecentObjectCache(uint size, IEqualityComparer<TKey> equalityComparer)
		{
            _weakObjectCache = new WeakObjectCache<TKey, TValue>(equalityComparer);
			_recentObjectReferencer = new RecentObjectReferencer<TValue>(size);
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return _weakObjectCache.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}


		public TValue this[TKey key] 
		{
			get
			{
				return _weakObjectCache[key];
			}
		}        


		public IEnumerable<TKey> Keys()
		{
			return _weakObjectCache.Keys();
		}

		public IEnumerable<TValue> Values()
		{
			return _weakObjectCache.Values();
		}

		/// <summary>
		/// Only Get refreshes recency; the indexer, Keys and Values read the weak cache without
		/// touching the referencer. A null value is not recorded.
		/// </summary>
		public TValue Get(TKey key, Func<TValue> createObjectExpression)
		{
			var value = _weakObjectCache.Get(key, createObjectExpression);

			lock (_recentObjectReferencer)
			{
				_recentObjectReferencer.Add(value);
			}

			return value;
		}

		public void Clear()
		{
			lock (_recentObjectReferencer)
			{
				_recentObjectReferencer.Clear();
			}
			_weakObjectCache.Clear();
		}

		/// <summary>
		/// Returns false when the key is missing or its value was already collected. Otherwise the
		/// result reports whether the value was still among the recent ones.
		/// </summary>
		public bool Remove(TKey key)
		{
			var value = _weakObjectCache[key];

			if (value == null)
			{
				return false;
			}

			_weakObjectCache.Remove(key);

			lock (_recentObjectReferencer)
			{
				return _recentObjectReferencer.Remove(value);
			}
		}
	}
}
