// Replacement of MvvmCross written for this build from the program's calls.
using System;
using System.Collections.Specialized;
using System.Reflection;

namespace MvvmCross.WeakSubscription
{
    /// <summary>
    /// Weak subscription to CollectionChanged.
    /// </summary>
    public class MvxNotifyCollectionChangedEventSubscription : MvxWeakEventSubscription<INotifyCollectionChanged, NotifyCollectionChangedEventArgs>
    {
        private static readonly EventInfo CollectionChangedEventInfo =
            typeof(INotifyCollectionChanged).GetEvent(nameof(INotifyCollectionChanged.CollectionChanged));

        public MvxNotifyCollectionChangedEventSubscription(INotifyCollectionChanged source, EventHandler<NotifyCollectionChangedEventArgs> targetEventHandler)
            : base(source, CollectionChangedEventInfo, targetEventHandler)
        {
        }

        protected override Delegate CreateEventHandler()
        {
            return new NotifyCollectionChangedEventHandler(OnSourceEvent);
        }
    }
}
