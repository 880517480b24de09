/*
 * Keeps an ordered list of destination objects in step with an observable source list. It builds
 * one destination per source item through a factory and hands discarded ones to an optional
 * destroy callback. SetSource copies the current source, announces the swap, then follows the
 * source's CollectionChanged events. Each change is applied at the indexes the source reports and
 * re-raised with the destination objects. Discarded items are always destroyed after the matching
 * event is raised, so handlers can still read them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Briteza.DataStructures
{
    public class ObservableSynchronizedCollection<TDestination, TSource> : IReadOnlyCollection<TDestination>, INotifyCollectionChanged
        where TDestination : class
        where TSource : class
    {
        private readonly Func<TSource, TDestination> _factoryItem;
        private readonly Action<TDestination> _destroyItem;
        private INotifyCollectionChanged _source;
        /// <summary>
        /// Protected so derived classes can read the mirrored items; position i matches source
        /// position i as long as every change came through the handlers below.
        /// </summary>
        protected readonly List<TDestination> _items = new List<TDestination>();

        public ObservableSynchronizedCollection(Func<TSource, TDestination> factoryItem, Action<TDestination> destroyItem = null)
        {
            _factoryItem = factoryItem;
            _destroyItem = destroyItem;
        }

        /// <summary>
        /// Returns null when no factory was given, so the list can then hold null entries.
        /// </summary>
        protected virtual TDestination FactoryItem(TSource model)
        {
            var item = (TDestination)null;

            if (_factoryItem != null)
            {
                item = _factoryItem(model);
            }

            return item;
        }

        /// <summary>
        /// Null items are skipped, so a null from FactoryItem never reaches the destroy callback.
        /// </summary>
        protected virtual void DestroyItem(TDestination item)
        {
            if (_destroyItem != null && item != null)
            {
                _destroyItem(item);
            }
        }

        /// <summary>
        /// The generic constraint makes sure the source is both enumerable and observable. The old
        /// source is unhooked first, and the new one is hooked only after the rebuild, so the
        /// handler is not subscribed while the list is rebuilt. Passing the same source again
        /// rebuilds all items and destroys the old ones.
        /// </summary>
        public void SetSource<T>(T source)
            where T : IEnumerable<TSource>, INotifyCollectionChanged
        {
            if (_source != null)
            {
                _source.CollectionChanged -= OnSourceCollectionChanged;
            }

            _source = source;

            if (_source != null)
            {
                // Snapshot of the old destinations, needed for the event's old items and for
                // destroying them afterwards.
                var priorItems = _items.ToList();

                _items.Clear();

                foreach (var model in source)
                {
                    _items.Add(FactoryItem(model));
                }

                var oldCount = priorItems.Count;
                var newCount = Count;

                // Chooses the event by the two counts. Old 3 and new 2 gives Replace, old 3 and
                // new 0 gives Remove, old 0 and new 2 gives Add, and 0 with 0 raises nothing. The
                // Replace and Add events pass the live item list itself.
                if (oldCount > 0 && newCount > 0)
                {
                    var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, _items, priorItems, 0);
                    OnCollectionChanged(eventArgs);

                    foreach (var item in priorItems)
                    {
                        DestroyItem(item);
                    }
                }
                else if (oldCount > 0 && newCount == 0)
                {
                    var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, priorItems, 0);
                    OnCollectionChanged(eventArgs);

                    foreach (var item in priorItems)
                    {
                        DestroyItem(item);
                    }
                }
                else if (oldCount == 0 && newCount > 0)
                {
                    var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, _items, 0);
                    OnCollectionChanged(eventArgs);
                }
            }
            else
            {
                // A null source with items left clears the mirror with a Reset, then destroys the
                // removed items. With nothing left, no event is raised.
                if (Count != 0)
                {
                    var removedItems = _items.ToList();

                    _items.Clear();

                    var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);

                    OnCollectionChanged(eventArgs);

                    foreach (var item in removedItems)
                    {
                        DestroyItem(item);
                    }
                }
            }

            if (_source != null)
            {
                _source.CollectionChanged += OnSourceCollectionChanged;
            }
        }

        /// <summary>
        /// Applies one source change to the mirror and re-raises it with destination objects; Add,
        /// Remove, Replace and Move rely on the source's starting indexes.
        /// </summary>
        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var removedItems = new List<TDestination>();
            var addedItems = new List<TDestination>();
            System.Collections.Specialized.NotifyCollectionChangedEventArgs eventArgs = null;

            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    // Inserts each new item at its own offset from the start index: two items
                    // reported at index 3 land at 3 and 4.
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        var newItem = (TSource)e.NewItems[i];
                        var destinationItem = FactoryItem(newItem);
                        _items.Insert(e.NewStartingIndex + i, destinationItem);
                        addedItems.Add(destinationItem);
                    }

                    eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, addedItems, e.NewStartingIndex);
                    OnCollectionChanged(eventArgs);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    // Removing at the same index each time works because every removal shifts the
                    // next old item into that slot. For example, two items at index 1 take the
                    // original positions 1 and 2.
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        removedItems.Add(_items[e.OldStartingIndex]);
                        _items.RemoveAt(e.OldStartingIndex);
                    }
                    eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems, e.OldStartingIndex);
                    OnCollectionChanged(eventArgs);

                    foreach (var removedItem in removedItems)
                    {
                        DestroyItem(removedItem);
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    {
                        // Old items are removed as in the Remove case before new ones are built
                        // and inserted, so the event reports both sets at the old start index.
                        for (int i = 0; i < e.OldItems.Count; i++)
                        {
                            removedItems.Add(_items[e.OldStartingIndex]);
                            _items.RemoveAt(e.OldStartingIndex);
                        }

                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            var newItem = (TSource)e.NewItems[i];
                            var destinationItem = FactoryItem(newItem);
                            _items.Insert(e.NewStartingIndex + i, destinationItem);
                            addedItems.Add(destinationItem);
                        }

                        eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, addedItems, removedItems, e.OldStartingIndex);
                        OnCollectionChanged(eventArgs);

                        foreach (var removedItem in removedItems)
                        {
                            DestroyItem(removedItem);
                        }
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    // Existing destination objects are lifted out and reinserted at the new index
                    // without calling the factory or the destroy callback, so a move keeps object
                    // identity.
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        removedItems.Add(_items[e.OldStartingIndex]);
                        _items.RemoveAt(e.OldStartingIndex);
                    }

                    for (int i = 0; i < removedItems.Count; i++)
                    {
                        _items.Insert(e.NewStartingIndex + i, removedItems[i]);
                    }

                    eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, removedItems, e.NewStartingIndex, e.OldStartingIndex);
                    OnCollectionChanged(eventArgs);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    // Reset empties the mirror and destroys every old item after the event; source
                    // items are not re-read here.
                    removedItems = _items.ToList();
                    _items.Clear();

                    eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                    OnCollectionChanged(eventArgs);

                    foreach (var removedItem in removedItems)
                    {
                        DestroyItem(removedItem);
                    }
                    break;
            }
        }

        public IEnumerator<TDestination> GetEnumerator()
        {
            return _items.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count { get { return _items.Count; } }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var collectionChanged = CollectionChanged;

            if (collectionChanged != null)
            {
                collectionChanged(this, e);
            }
        }
    }
}
