using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Briteza.DataStructures
{
    /// <summary>
    /// An observable collection that also adds or removes a whole batch with one CollectionChanged
    /// event carrying every item of the batch. The batch is read once before the collection
    /// changes, so it may be a lazy query over this collection.
    /// </summary>
    public class BatchObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Appends the items in order and raises one Add event. An empty batch raises nothing.
        /// </summary>
        public void Add(IEnumerable<T> items)
        {
            CheckReentrancy();

            var itemsToAdd = items.ToList();
            if (itemsToAdd.Count == 0)
                return;

            var startingIndex = Count;
            foreach (var item in itemsToAdd)
            {
                Items.Add(item);
            }

            OnBatchChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, itemsToAdd, startingIndex));
        }

        /// <summary>
        /// Removes the items that are present and raises one Remove event with those items. Items
        /// that are not present are skipped, and when none is present nothing is raised.
        /// </summary>
        public void Remove(IEnumerable<T> items)
        {
            CheckReentrancy();

            var removedItems = new List<T>();
            foreach (var item in items.ToList())
            {
                if (Items.Remove(item))
                {
                    removedItems.Add(item);
                }
            }

            if (removedItems.Count == 0)
                return;

            OnBatchChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems));
        }

        private void OnBatchChanged(NotifyCollectionChangedEventArgs eventArgs)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(eventArgs);
        }
    }
}
