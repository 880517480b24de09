/*
 * Extension methods that wrap a property-changed source and handler in subscription objects. The
 * Safe variants accept any object, return null when it does not implement INotifyPropertyChanged,
 * and otherwise delegate to the matching WeakSubscribe overload.
 */
using System;
using System.ComponentModel;

namespace Snap.Core.WeakSubscription
{
    internal static class WeakSubscriptionExtensionMethods
    {
        public static NotifyPropertyChangedEventSubscription WeakSubscribe(this INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> eventHandler)
        {
            return new NotifyPropertyChangedEventSubscription(source, eventHandler);
        }

        /// <summary>
        /// T is only passed through to the subscription type.
        /// </summary>
        public static NamedNotifyPropertyChangedEventSubscription<T> WeakSubscribe<T>(this INotifyPropertyChanged source, string property, EventHandler<PropertyChangedEventArgs> eventHandler)
        {
            return new NamedNotifyPropertyChangedEventSubscription<T>(source, property, eventHandler);
        }

        public static NotifyPropertyChangedEventSubscription SafeWeakSubscribe(this object source,
            EventHandler<PropertyChangedEventArgs> eventHandler)
        {
            if (!(source is INotifyPropertyChanged inpc)) return null;

            return inpc.WeakSubscribe(eventHandler);
        }

        /// <summary>
        /// Callers get only IDisposable back and must handle null when the source has no change
        /// notification.
        /// </summary>
        public static System.IDisposable SafeWeakSubscribe<T>(this object source, string property, EventHandler<PropertyChangedEventArgs> eventHandler)
        {
            if (!(source is INotifyPropertyChanged inpc)) return null;

            return inpc.WeakSubscribe<T>(property, eventHandler);
        }
    }
}
