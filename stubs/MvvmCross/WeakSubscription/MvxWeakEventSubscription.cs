// Replacement of MvvmCross written for this build from the program's calls.
using System;
using System.Reflection;

namespace MvvmCross.WeakSubscription
{
    /// <summary>
    /// Subscribes to an event of the source while holding the source and the handler's target only
    /// weakly, so neither is kept alive by the subscription. The first event after the target has
    /// been collected ends the subscription. Dispose unsubscribes.
    /// </summary>
    public abstract class MvxWeakEventSubscription<TSource, TEventArgs> : IDisposable
        where TSource : class
    {
        private readonly WeakReference<TSource> _sourceReference;
        private readonly EventInfo _sourceEventInfo;
        private readonly WeakReference _targetReference;
        private readonly MethodInfo _eventHandlerMethodInfo;
        private readonly Delegate _ourEventHandler;
        private readonly object _lock = new object();
        private bool _subscribed;

        protected MvxWeakEventSubscription(TSource source, EventInfo sourceEventInfo, EventHandler<TEventArgs> targetEventHandler)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (sourceEventInfo == null)
            {
                throw new ArgumentNullException(nameof(sourceEventInfo));
            }

            if (targetEventHandler == null)
            {
                throw new ArgumentNullException(nameof(targetEventHandler));
            }

            _sourceReference = new WeakReference<TSource>(source);
            _sourceEventInfo = sourceEventInfo;
            _eventHandlerMethodInfo = targetEventHandler.GetMethodInfo();
            _targetReference = new WeakReference(targetEventHandler.Target);
            _ourEventHandler = CreateEventHandler();
            AddEventHandler();
        }

        /// <summary>
        /// The handler attached to the source event; it must be of the event's handler type and
        /// pass the event on to OnSourceEvent.
        /// </summary>
        protected abstract Delegate CreateEventHandler();

        protected void OnSourceEvent(object sender, TEventArgs e)
        {
            object target = _targetReference.Target;
            if (target == null && !_eventHandlerMethodInfo.IsStatic)
            {
                RemoveEventHandler();
                return;
            }

            var handler = (EventHandler<TEventArgs>)_eventHandlerMethodInfo.CreateDelegate(typeof(EventHandler<TEventArgs>), target);
            handler(sender, e);
        }

        public void Dispose()
        {
            RemoveEventHandler();
        }

        private void AddEventHandler()
        {
            lock (_lock)
            {
                if (_subscribed || !_sourceReference.TryGetTarget(out TSource source))
                {
                    return;
                }

                _sourceEventInfo.AddEventHandler(source, _ourEventHandler);
                _subscribed = true;
            }
        }

        private void RemoveEventHandler()
        {
            lock (_lock)
            {
                if (!_subscribed)
                {
                    return;
                }

                if (_sourceReference.TryGetTarget(out TSource source))
                {
                    _sourceEventInfo.RemoveEventHandler(source, _ourEventHandler);
                }

                _subscribed = false;
            }
        }
    }
}
