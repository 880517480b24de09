using System;
using System.Reflection;

namespace Snap.Core.WeakSubscription
{
    /// <summary>
    /// Subscribes a handler to an event without the event source keeping the handler's target
    /// alive: the target is held weakly, and once it has been collected the next event removes the
    /// subscription. Disposing removes it at once.
    /// </summary>
    /// <typeparam name="TSource">The type raising the event.</typeparam>
    /// <typeparam name="TEventArgs">The event's argument type.</typeparam>
    public class WeakEventSubscription<TSource, TEventArgs> : IDisposable where TSource : class
    {
        private readonly WeakReference<TSource> _sourceReference;
        private readonly EventInfo _sourceEventInfo;
        private readonly WeakReference _targetReference;
        private readonly MethodInfo _eventHandlerMethodInfo;
        private Delegate _ourEventHandler;

        public WeakEventSubscription(TSource source, string sourceEventName, EventHandler<TEventArgs> targetEventHandler)
            : this(source, GetEventInfo(sourceEventName), targetEventHandler)
        {
        }

        protected WeakEventSubscription(TSource source, EventInfo sourceEventInfo, EventHandler<TEventArgs> targetEventHandler)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (sourceEventInfo == null) throw new ArgumentNullException(nameof(sourceEventInfo));
            if (targetEventHandler == null) throw new ArgumentNullException(nameof(targetEventHandler));

            _sourceReference = new WeakReference<TSource>(source);
            _sourceEventInfo = sourceEventInfo;
            // A static handler has no target; it is always called.
            _targetReference = targetEventHandler.Target == null ? null : new WeakReference(targetEventHandler.Target);
            _eventHandlerMethodInfo = targetEventHandler.GetMethodInfo();

            _ourEventHandler = CreateEventHandler();
            _sourceEventInfo.AddEventHandler(source, _ourEventHandler);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                RemoveEventHandler();
            }
        }

        /// <summary>
        /// The handler added to the source event; it must end in <see cref="OnSourceEvent"/>.
        /// </summary>
        protected virtual Delegate CreateEventHandler()
        {
            return new EventHandler<TEventArgs>(OnSourceEvent);
        }

        /// <summary>
        /// Passes the event on to the target, or ends the subscription when the target is gone.
        /// </summary>
        protected void OnSourceEvent(object sender, TEventArgs e)
        {
            object target = null;
            if (_targetReference != null)
            {
                target = _targetReference.Target;
                if (target == null)
                {
                    RemoveEventHandler();
                    return;
                }
            }

            _eventHandlerMethodInfo.Invoke(target, new[] { sender, (object)e });
        }

        private void RemoveEventHandler()
        {
            var ourEventHandler = _ourEventHandler;
            _ourEventHandler = null;
            if (ourEventHandler != null && _sourceReference.TryGetTarget(out var source))
            {
                _sourceEventInfo.RemoveEventHandler(source, ourEventHandler);
            }
        }

        private static EventInfo GetEventInfo(string sourceEventName)
        {
            return typeof(TSource).GetEvent(sourceEventName)
                   ?? throw new ArgumentException($"{typeof(TSource).Name} has no event {sourceEventName}", nameof(sourceEventName));
        }
    }
}
