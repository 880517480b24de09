/*
 * Narrows the weak PropertyChanged subscription to a single property. The handler it builds
 * forwards an event only when the event names that property or names none.
 */
using System;
using System.ComponentModel;

namespace Snap.Core.WeakSubscription
{
    /// <summary>
    /// <see cref="NotifyPropertyChangedEventSubscription" /> that is listening for a specific property.
    /// </summary>
    /// <typeparam name="T">The expected type of the property.</typeparam>
    internal class
        NamedNotifyPropertyChangedEventSubscription<T> : NotifyPropertyChangedEventSubscription
    {
        private readonly string _propertyName;

        public NamedNotifyPropertyChangedEventSubscription(INotifyPropertyChanged source, string propertyName, EventHandler<PropertyChangedEventArgs> targetEventHandler) : base(source,
            targetEventHandler)
        {
            _propertyName = propertyName;
        }

        protected override Delegate CreateEventHandler()
        {
            return new PropertyChangedEventHandler((sender, e) =>
            {
                // A null or empty PropertyName passes the filter because it signals that any
                // property may have changed. With _propertyName "Count", events for "Count", ""
                // and null are forwarded and "Name" is dropped.
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _propertyName)
                {
                    OnSourceEvent(sender, e);
                }
            });
        }
    }
}
