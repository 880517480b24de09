/*
 * Gives null-tolerant helpers for weak event subscriptions through MvvmCross, and adds a weak
 * subscription type for the MappedCollectionChanged event. Both SafeWeakSubscribe overloads accept
 * any object and return null instead of throwing when it does not implement
 * INotifyPropertyChanged. The subscription class reflects the event once per closed generic type.
 * It hands the event and the target handler to MvvmCross's weak subscription base, which attaches
 * a handler of the event's own delegate type.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using MvvmCross;
using MvvmCross.WeakSubscription;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Utilities
{
    public static class WeakSubscriptionExtensions
    {
        public static MvxNotifyPropertyChangedEventSubscription SafeWeakSubscribe(this object                                 source,
                                                                                  EventHandler<PropertyChangedEventArgs> eventHandler)
        {
            // Callers must expect a null subscription for sources without change notification,
            // e.g. a plain string yields null and no handler is attached.
            if (!(source is INotifyPropertyChanged npc))
            {
                return null;
            }

            return npc.WeakSubscribe(eventHandler);
        }

        /// <summary>
        /// The same null rule applies to this overload, which passes the property name and T
        /// through to MvvmCross's WeakSubscribe&lt;T&gt;.
        /// </summary>
        public static IDisposable SafeWeakSubscribe<T>(this object                                 source,
                                                       string                                    property,
                                                       EventHandler<PropertyChangedEventArgs> eventHandler)
        {
            if (!(source is INotifyPropertyChanged npc))
            {
                return null;
            }

            return npc.WeakSubscribe<T>(property,
                                        eventHandler);
        }

        /// <summary>
        /// Applies only to sources implementing INotifyMappedCollectionChanged, which get a
        /// NotifyMappedCollectionChangedEventSubscription.
        /// </summary>
        public static NotifyMappedCollectionChangedEventSubscription<TItem, TPosition> WeakSubscribe<TItem, TPosition>(
            this                                                                                                       INotifyMappedCollectionChanged<TItem, TPosition> source,
            EventHandler<NotifyMappedCollectionChangedEventArgs<TItem, TPosition>>      eventHandler)
        {
            return
                new NotifyMappedCollectionChangedEventSubscription<TItem, TPosition>(source,
                                                                                     eventHandler);
        }
    }

    public class NotifyMappedCollectionChangedEventSubscription<TItem, TPosition>
        : MvxWeakEventSubscription<INotifyMappedCollectionChanged<TItem, TPosition>, NotifyMappedCollectionChangedEventArgs<TItem, TPosition>>
    {
        /// <summary>
        /// Looked up by reflection once for each TItem/TPosition pair and shared by every
        /// subscription of that pair, since the base needs the EventInfo to add and remove its
        /// handler.
        /// </summary>
        private static readonly EventInfo EventInfo =
            typeof(INotifyMappedCollectionChanged<TItem, TPosition>).GetEvent(nameof(INotifyMappedCollectionChanged<TItem, TPosition>
                                                                                    .MappedCollectionChanged));

        public NotifyMappedCollectionChangedEventSubscription(INotifyMappedCollectionChanged<TItem, TPosition>                source,
                                                              EventHandler<NotifyMappedCollectionChangedEventArgs<TItem, TPosition>> targetEventHandler)
            : base(source,
                   EventInfo,
                   targetEventHandler)
        {
        }

        /// <summary>
        /// The event is declared with its own delegate type rather than EventHandler&lt;T&gt;, so
        /// the base's OnSourceEvent has to be wrapped in that delegate type to be attachable.
        /// </summary>
        protected override Delegate CreateEventHandler()
        {
            return new NotifyMappedCollectionChangedEventHandler<TItem, TPosition>(OnSourceEvent);
        }
    }
}
