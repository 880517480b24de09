/*
 * Serializes application activate/deactivate notifications and forwards each processed state to
 * registered handlers, as OnAppDidBecomeActive or OnAppWillResignActive. Subclasses report raw
 * changes through HandleActivatedStateChanged; _eventList acts as a tiny queue whose first entry
 * is the state being handled and which holds at most one pending state behind it. A new
 * notification that matches the state being handled cancels the pending one, and further
 * notifications are dropped while one is already pending. Nothing is dispatched once
 * ApplicationClosed is true.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Ioc;

namespace Snap.Core.Services.Impl
{
    public abstract class ApplicationEventServiceBase : IApplicationEventService, IDisposable
    {
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<ApplicationEventServiceBase>>();
        /// <summary>
        /// A set, so registering the same handler twice has no effect.
        /// </summary>
        private readonly HashSet<IApplicationEventHandler> _applicationEventHandlers;
        /// <summary>
        /// Index 0 is the state currently being dispatched; index 1, if present, is the single
        /// pending state.
        /// </summary>
        private readonly List<bool> _eventList;

        /// <summary>
        /// Null until the first event is processed; afterwards it holds the last state taken from
        /// the queue.
        /// </summary>
        private bool? _internalActiveState;

        protected ApplicationEventServiceBase()
        {
            _applicationEventHandlers = new HashSet<IApplicationEventHandler>();
            _eventList = new List<bool>();
        }

        /// <summary>
        /// Before any event has been processed this falls back to the subclass's ApplicationActive.
        /// </summary>
        public bool Active => _internalActiveState ?? ApplicationActive;
        protected abstract bool ApplicationActive { get; }
        protected abstract bool ApplicationClosed { get; }

        public void RegisterApplicationEventHandler(IApplicationEventHandler applicationEventHandler)
        {
            _applicationEventHandlers.Add(applicationEventHandler);
        }

        public void UnRegisterApplicationEventHandler(IApplicationEventHandler applicationEventHandler)
        {
            _applicationEventHandlers.Remove(applicationEventHandler);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty hook for subclasses; the base class holds nothing to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Calls that arrive while an earlier call is awaiting handlers only adjust the queue and
        /// return; the first call's loop drains it.
        /// </summary>
        protected async Task HandleActivatedStateChanged(bool active)
        {
            if (ApplicationClosed)
            {
                return;
            }

            try
            {
                // If we get the same value as we're headed towards already, it means the latest is the same one we're in, so reset it.
                if (active == _internalActiveState)
                {
                    _logger.LogTrace($"HandleActivatedStateChanged - Got active for same state we're headed to (active = {active}). Clearing all but the active = {_internalActiveState} and returning.");
                    if (_eventList.Count > 1)
                    {
                        _eventList.RemoveRange(1, _eventList.Count - 1);
                    }
                    return;
                }
                // Suppress more than one false or true event.
                if (_eventList.Count > 1)
                {
                    _logger.LogTrace($"HandleActivatedStateChanged - Got active = {active}, but already have one in the list. Returning.");
                    return;
                }

                _eventList.Add(active);

                // Another call's loop is already running and will pick this entry up after its
                // current dispatch.
                if (_eventList.Count > 1)
                {
                    _logger.LogTrace($"HandleActivatedStateChanged - _eventList already had something. Active = {active} was added to the list. Returning.");
                    return;
                }

                while (_eventList.Count > 0)
                {
                    // The state is recorded before dispatch so that a re-entrant call during the
                    // await compares against it.
                    _internalActiveState = _eventList[0];
                    _logger.LogTrace($"HandleActivatedStateChanged - About to process active = {_internalActiveState}");
                    try
                    {
                        // Handler exceptions are logged per event so that the loop continues with
                        // the pending state.
                        await HandleActivatedEvent(_internalActiveState.Value);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error processing HandleActivatedStateChanged");
                    }
                    _logger.LogTrace($"HandleActivatedStateChanged - Done processing active = {_internalActiveState}");
                    // The guard is needed because nothing else removes index 0; the re-entrant
                    // reset keeps it in place.
                    if (_eventList.Count > 0)
                    {
                        _eventList.RemoveAt(0);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error processing HandleActivatedStateChanged");
            }
        }

        /// <summary>
        /// Calls resign handlers directly, bypassing the queue and without changing
        /// _internalActiveState or Active.
        /// </summary>
        protected Task ForceAppWillResignActive()
        {
            return HandleAppWillResignActive();
        }

        private Task HandleActivatedEvent(bool active)
        {
            if (!active)
            {
                return HandleAppWillResignActive();
            }
            else
            {
                return HandleAppDidBecomeActive();
            }
        }

        private async Task HandleAppDidBecomeActive()
        {
            if (ApplicationClosed)
            {
                return;
            }

            // Handlers are copied first so that registering or unregistering during an await does
            // not break the enumeration; handlers run one after another, each awaited.
            var handlersCopy = _applicationEventHandlers.ToArray();
            foreach (var handler in handlersCopy)
            {
                await handler.OnAppDidBecomeActive();
            }
        }

        private async Task HandleAppWillResignActive()
        {
            if (ApplicationClosed)
            {
                return;
            }

            var handlersCopy = _applicationEventHandlers.ToArray();
            foreach (var handler in handlersCopy)
            {
                await handler.OnAppWillResignActive();
            }
        }
    }
}
