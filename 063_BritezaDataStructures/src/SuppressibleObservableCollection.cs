/*
 * ObservableCollection whose CollectionChanged notifications are dropped while
 * SuppressNotification is true. The base class's PropertyChanged notifications still fire, and
 * suppressed changes are not reported later.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Briteza.DataStructures
{
    public class SuppressibleObservableCollection<T> : ObservableCollection<T>
    {
        public SuppressibleObservableCollection() : base()
        { }

        public SuppressibleObservableCollection(IEnumerable<T> collection) : base(collection)
        { }

        public bool SuppressNotification { get; set; }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!SuppressNotification)
            {
                base.OnCollectionChanged(e);
            }
        }
    }
}
