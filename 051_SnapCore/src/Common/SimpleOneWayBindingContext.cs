using System;
using System.ComponentModel;
using Snap.Core.WeakSubscription;

namespace Snap.Core.Common
{
    /// <summary>
    /// Stores the context for a simple one-way binding.  
    /// </summary>
    /// <typeparam name="TTarget">The target type for the binding</typeparam>
    /// <typeparam name="TSource">The source type for the binding</typeparam>
    public class SimpleOneWayBindingContext<TTarget, TSource> : IDisposable
    {
        /// <summary>
        /// Released in Dispose. From then on, source changes no longer reach the target.
        /// </summary>
        private WeakSubscription.NotifyPropertyChangedEventSubscription _sourcePropertyChangedEventSubscription;

        /// <summary>
        /// Constructor that creates the binding context and, optionally, pushes data to the target from the source
        /// </summary>
        /// <param name="target">The binding target</param>
        /// <param name="source">The binding source</param>
        /// <param name="bindingDescription">The one-way binding description, which dictates how Source properties modify the Target properties</param>
        /// <param name="updateImmediately">If true, the binding data is immediately pushed to the target.  If false, some data might be stale until a source
        /// property change triggers a push of fresh data.</param>
        public SimpleOneWayBindingContext(TTarget target, TSource source, SimpleOneWayBindingDescription<TTarget, TSource> bindingDescription, bool updateImmediately = true)
        {
            Target = target;
            Source = source;
            BindingDescription = bindingDescription;

            // Target, Source and BindingDescription are assigned first because the handler reads
            // them as soon as the subscription exists.
            _sourcePropertyChangedEventSubscription = WeakSubscriptionExtensionMethods.SafeWeakSubscribe(source, OnSourcePropertyChanged);

            if (updateImmediately)
            {
                UpdateAll();
            }
        }

        /// <summary>
        /// Original Target
        /// </summary>
        public TTarget Target { get; private set; }

        /// <summary>
        /// Original Source
        /// </summary>
        public TSource Source { get; private set; }

        /// <summary>
        /// Original Binding Description
        /// </summary>
        public SimpleOneWayBindingDescription<TTarget, TSource> BindingDescription { get; private set; }

        /// <summary>
        /// If true, properties are currently being updated from the Source
        /// </summary>
        public bool UpdatingFromSource { get; private set; }

        /// <summary>
        /// Public Dispose Method.  Called by calling code.  It should implement DisposePattern.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Call this method to push all properties contained in the binding description from the Source to the Target
        /// </summary>
        public void UpdateAll()
        {
            // Lets target-side code tell pushes from the source apart from other changes. The flag
            // is true only for the duration of the push.
            UpdatingFromSource = true;
            BindingDescription.UpdateAll(Target, Source);
            UpdatingFromSource = false;
        }

        /// <summary>
        /// Implements dispose pattern.
        /// </summary>
        /// <param name="disposing"></param>
        protected void Dispose(bool disposing)
        {
            // Nulling the subscription makes repeated Dispose calls do nothing. The disposing ==
            // false path does nothing at all.
            if (disposing)
            {
                if (_sourcePropertyChangedEventSubscription != null)
                {
                    _sourcePropertyChangedEventSubscription.Dispose();
                    _sourcePropertyChangedEventSubscription = null;
                }
            }
        }

        /// <summary>
        /// Only the named property is pushed, or all of them for a null name. Names with no binding
        /// are ignored by the description.
        /// </summary>
        private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            UpdatingFromSource = true;
            BindingDescription.UpdateProperty(Target, Source, propertyChangedEventArgs.PropertyName);
            UpdatingFromSource = false;
        }
    }
}
