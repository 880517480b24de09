// Replacement of MvvmCross written for this build from the program's calls.
using System;
using System.ComponentModel;

namespace MvvmCross.WeakSubscription
{
    /// <summary>
    /// Weak subscription to PropertyChanged for one property. A null or empty property name (all
    /// properties changed) is passed on too.
    /// </summary>
    /// <typeparam name="T">The type of the property.</typeparam>
    public class MvxNamedNotifyPropertyChangedEventSubscription<T> : MvxNotifyPropertyChangedEventSubscription
    {
        private readonly string _propertyName;

        public MvxNamedNotifyPropertyChangedEventSubscription(INotifyPropertyChanged source, string propertyName, EventHandler<PropertyChangedEventArgs> targetEventHandler)
            : base(source, targetEventHandler)
        {
            _propertyName = propertyName;
        }

        protected override Delegate CreateEventHandler()
        {
            return new PropertyChangedEventHandler((sender, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _propertyName)
                {
                    OnSourceEvent(sender, e);
                }
            });
        }
    }
}
