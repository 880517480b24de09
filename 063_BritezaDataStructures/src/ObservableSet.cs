/*
 * Hash-based set that raises collection-changed events for its changes, so a view can follow it.
 * Add and Remove of one item raise an event only when the set actually changed. The bulk methods
 * raise one event per call, and Clear raises Reset. SetModified raises Move without touching the
 * contents, to flag items whose state changed. Element equality comes from the HashSet default
 * comparer.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Briteza.DataStructures
{
    public class ObservableSet<T> : IReadOnlyObservableSet<T>, ICollection<T>
    {
        private readonly HashSet<T> _items = new HashSet<T>();

        public ObservableSet()
        {

        }

        public ObservableSet(IEnumerable<T> items)
        {
            AddRange(items);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Copies the delegate first so a handler unsubscribing on another thread cannot null
            // it between the check and the call.
            var collectionChanged = CollectionChanged;

            if (collectionChanged != null)
            {
                collectionChanged(this, e);
            }
        }
        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        public void Add(T item)
        {
            if (!_items.Add(item))
            {
                return;
            }

            var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item);

            OnCollectionChanged(eventArgs);
        }
        public void AddRange(IEnumerable<T> items)
        {
            // Materialized once so the input is enumerated a single time and the event reports
            // only the items that were not in the set yet. An empty input still raises an Add
            // event with an empty list.
            var itemsAsList = items.ToList();

            itemsAsList.RemoveAll(item => !_items.Add(item));

            var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, itemsAsList);

            OnCollectionChanged(eventArgs);
        }
        public void Clear()
        {
            _items.Clear();

            var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);

            OnCollectionChanged(eventArgs);
        }

        public bool Remove(T item)
        {
            if (_items.Remove(item))
            {
                var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item);

                OnCollectionChanged(eventArgs);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Every requested item appears in the Remove event, whether or not it was in the set, and
        /// an event is raised even when nothing was removed.
        /// </summary>
        public void Remove(IEnumerable<T> items)
        {
            var itemsToRemove = items.ToList();

            foreach (var item in itemsToRemove)
            {
                _items.Remove(item);
            }

            var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, itemsToRemove);

            OnCollectionChanged(eventArgs);
        }

        /// <summary>
        /// Matches are copied to a list before removal because a HashSet cannot be changed while
        /// Where is still enumerating it. The event is raised even with zero matches. The return
        /// value is the match count, e.g. 2 when two items satisfied the condition.
        /// </summary>
        public int RemoveAll(System.Func<T, bool> condition)
        {
            var itemsToRemove = _items.Where(condition).ToList();

            foreach (var item in itemsToRemove)
            {
                _items.Remove(item);
            }

            var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, itemsToRemove);

            OnCollectionChanged(eventArgs);

            return itemsToRemove.Count;
        }

        /// <summary>
        /// Signals that the listed items changed in place. A Move event with both indexes 0 lets
        /// subscribers refresh those items while the set itself stays unchanged.
        /// </summary>
        public void SetModified(System.Collections.IList modifiedItems)
        {
            var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, modifiedItems, 0, 0);

            OnCollectionChanged(eventArgs);
        }

        public bool Contains(T item)
        {
            return _items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        public int Count { get { return _items.Count; } }

        public bool IsReadOnly { get { return false; } }
    }
}
