/*
 * Binds the generic weak event subscription to INotifyPropertyChanged.PropertyChanged. The event's
 * reflection metadata is looked up once and handed to the base class, and CreateEventHandler
 * supplies a handler that forwards every raised event, unfiltered, to OnSourceEvent.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Snap.Core.WeakSubscription
{
    /// <summary>
    /// Weakly subscribes to a <see cref="INotifyPropertyChanged.PropertyChanged" /> event.
    ///
    /// Aligned with the INotifyPropertyChanged interface
    /// </summary>
    internal class NotifyPropertyChangedEventSubscription :
        WeakEventSubscription<INotifyPropertyChanged, PropertyChangedEventArgs>
    {
        /// <summary>
        /// Static on a non-generic class, so it is resolved once and shared by every instance,
        /// including the named subclass.
        /// </summary>
        private static readonly EventInfo PropertyChangedEventInfo =
            typeof(INotifyPropertyChanged).GetEvent(nameof(INotifyPropertyChanged.PropertyChanged));

        public NotifyPropertyChangedEventSubscription(INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> targetEventHandler) : base(source,
            PropertyChangedEventInfo, targetEventHandler)
        {
        }

        public static void LinkerPleaseInclude(INotifyPropertyChanged iNotifyPropertyChanged)
        {
            iNotifyPropertyChanged.PropertyChanged += (sender, e) => { };
        }

        protected override Delegate CreateEventHandler()
        {
            return new PropertyChangedEventHandler(OnSourceEvent);
        }
    }
}
