using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Briteza.DataStructures
{
    /// <summary>
    /// A keyed collection whose key is read from each item by the given function, so no subclass
    /// is needed. Order is kept as inserted; the indexer by key throws for a missing key.
    /// </summary>
    public class ConcreteKeyedCollection<TKey, TItem> : KeyedCollection<TKey, TItem>
    {
        private readonly Func<TItem, TKey> _keySelector;

        public ConcreteKeyedCollection(Func<TItem, TKey> keySelector)
        {
            _keySelector = keySelector ?? throw new ArgumentNullException(nameof(keySelector));
        }

        public ConcreteKeyedCollection(IEqualityComparer<TKey> comparer, Func<TItem, TKey> keySelector)
            : base(comparer)
        {
            _keySelector = keySelector ?? throw new ArgumentNullException(nameof(keySelector));
        }

        protected override TKey GetKeyForItem(TItem item)
        {
            return _keySelector(item);
        }
    }
}
