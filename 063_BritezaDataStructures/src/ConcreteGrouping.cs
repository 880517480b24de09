using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Briteza.DataStructures
{
    /// <summary>
    /// A group that starts with one element and takes further elements only while their key
    /// equals the group's key under the given comparer. The key is read from the first element.
    /// </summary>
    public class ConcreteGrouping<TKey, TElement> : IGrouping<TKey, TElement>
    {
        private readonly List<TElement> _elements = new List<TElement>();
        private readonly Func<TElement, TKey> _keySelector;
        private readonly IEqualityComparer<TKey> _keyComparer;

        public ConcreteGrouping(TElement element, Func<TElement, TKey> keySelector, IEqualityComparer<TKey> keyComparer = null)
        {
            _keySelector = keySelector ?? throw new ArgumentNullException(nameof(keySelector));
            _keyComparer = keyComparer ?? EqualityComparer<TKey>.Default;
            Key = keySelector(element);
            _elements.Add(element);
        }

        public TKey Key { get; }

        /// <summary>
        /// Adds the element and returns true when its key matches; otherwise leaves the group
        /// unchanged and returns false.
        /// </summary>
        public bool TryAdd(TElement element)
        {
            if (!_keyComparer.Equals(Key, _keySelector(element)))
                return false;

            _elements.Add(element);
            return true;
        }

        public IEnumerator<TElement> GetEnumerator()
        {
            return _elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
