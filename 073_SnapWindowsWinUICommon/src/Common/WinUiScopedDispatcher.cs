/*
 * Schedules actions on a WinUI DispatcherQueue, running them inline when already on its thread and
 * coalescing repeated requests by swapping the worker of a still-pending action. While a scoped
 * batch is open, Dispatch puts actions into per-priority queues instead. Commit arms a
 * one-millisecond timer whose tick drains those queues highest priority first, eight actions per
 * pass. The _sync lock guards the batch lookup, the executing-action markers and the queue access,
 * while the actions themselves run outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Graphics;
using Microsoft.UI.Xaml;
using System.Runtime.InteropServices;
using Microsoft.UI.Input;
using Microsoft.UI.Dispatching;

namespace Snap.Windows.WinUI.Common.Common
{
    public class WinUiScopedDispatcher : IScopedDispatcher
    {
        private readonly DispatcherQueue _queue;
        /// <summary>
        /// The open batch; while it is non-null, every Dispatch is redirected into it, and
        /// BatchComplete clears it once its queues drain.
        /// </summary>
        private WinUiScopedDispatcherBatch _batch;
        /// <summary>
        /// The action currently being run by Execute, so a caller passing it as previous gets a new
        /// dispatch instead of rewriting a worker that is about to be nulled.
        /// </summary>
        private WinUiDispatchAction _executor;
        private readonly object _sync = new object();

        public WinUiScopedDispatcher(DispatcherQueue queue)
        {
            _queue = queue;
        }

        public IDispatchAction Dispatch(Action action) =>
            Dispatch(null, ScopedDispatcherPriority.Normal, action);
        public IDispatchAction Dispatch(IDispatchAction previous, Action action) =>
            Dispatch(previous, ScopedDispatcherPriority.Normal, action);
        public IDispatchAction Dispatch(ScopedDispatcherPriority priority, Action action) =>
            Dispatch(null, priority, action);
        public IDispatchAction Dispatch(IDispatchAction previous, ScopedDispatcherPriority priority, Action action)
        {
            lock (_sync)
            {
                if (_batch is not null)
                {
                    return _batch.Queue(previous, priority, action);
                }
            }
            // On the dispatcher thread, anything but Low runs immediately; a still-pending
            // previous action is cancelled so its stale worker never runs, and the returned action
            // has no worker and so already reports Complete.
            if (_queue.HasThreadAccess && priority != ScopedDispatcherPriority.Low)
            {
                if(previous != _executor &&
                    previous is WinUiDispatchAction pwa &&
                    !pwa.Complete)
                {
                    pwa.Cancel();
                }
                action?.Invoke();
                return new WinUiDispatchAction(null);
            }
            WinUiDispatchAction? instance;
            lock (_sync)
            {
                // Off-thread or Low: a pending previous action is reused by replacing its worker,
                // so repeated calls before it runs collapse into one run of the latest action,
                // keeping its original priority and queue slot.
                if (previous != _executor)
                {
                    instance = previous as WinUiDispatchAction;
                    if (instance is not null &&
                        !instance.Complete)
                    {
                        instance.Worker = action;
                        return instance;
                    }
                }
            }
            instance = new WinUiDispatchAction(action);
            // Low and High map directly; Normal and any other value map to Normal.
            _queue.TryEnqueue(
                priority switch
                {
                    ScopedDispatcherPriority.Low => DispatcherQueuePriority.Low,
                    ScopedDispatcherPriority.High=> DispatcherQueuePriority.High,
                    _=> DispatcherQueuePriority.Normal,
                },
                ()=>Execute(instance));
            return instance;
        }

        public IScopedDispatcherBatch CreateScopedBatch()
        {
            // A batch opened inside another returns a no-op batch; its Commit does nothing, and
            // its dispatches land in the outer batch because _batch is still set.
            if(_batch is not null)
            {
                return new WinUIRecursiveScopedDispatcherBatch();
            }
            _batch = new WinUiScopedDispatcherBatch(this);
            return _batch;
        }

        private void BatchComplete()
        {
            _batch = null;
        }

        /// <summary>
        /// Records the running action for the coalescing check in Dispatch and clears it
        /// afterwards.
        /// </summary>
        private void Execute(WinUiDispatchAction action)
        {
            lock (_sync)
            {
                _executor =action;
            }
            action.Execute();
            lock (_sync)
            {
                _executor =null;
            }
        }

        private class WinUiScopedDispatcherBatch : IScopedDispatcherBatch
        {
            /// <summary>
            /// Sorted enum values, computed once and shared by all batches.
            /// </summary>
            private static IReadOnlyList<int> _orderedPriorities;

            /// <summary>
            /// One FIFO per priority in ascending order, indexed by (int)priority, which lines up
            /// only when the enum values run from 0 through count-1.
            /// </summary>
            private readonly List<Queue<WinUiDispatchAction>> _actions;
            private readonly WinUiScopedDispatcher _owner;
            private WinUiDispatchAction _executor;
            private DispatcherQueueTimer _invoker;

            public WinUiScopedDispatcherBatch(WinUiScopedDispatcher owner)
            {
                _owner = owner;
                _actions = new List<Queue<WinUiDispatchAction>>();
                foreach (var value in OrderedPriorities)
                {
                    _actions.Add(new Queue<WinUiDispatchAction>());
                }
            }

            private static IReadOnlyList<int> OrderedPriorities =>
                _orderedPriorities ??= Enum.GetValues(typeof(ScopedDispatcherPriority)).Cast<int>().OrderBy(value => value).ToList();

            /// <summary>
            /// Only one timer is armed at a time, so Commit calls made before it ticks are ignored;
            /// draining happens on a later dispatcher tick.
            /// </summary>
            public void Commit()
            {
                if (_invoker != null)
                {
                    return;
                }

                _invoker = _owner._queue.CreateTimer();
                _invoker.Interval = TimeSpan.FromMilliseconds(1);
                _invoker.Tick += Execute;
                _invoker.Start();
            }

            /// <summary>
            /// Called under the owner's lock. A pending previous of the same priority is coalesced
            /// by swapping its worker; one of another priority is cancelled, stays queued as a
            /// no-op, and a fresh action goes to the new priority's queue.
            /// </summary>
            public IDispatchAction Queue(IDispatchAction previous, ScopedDispatcherPriority priority, Action action)
            {
                if (previous != _executor &&
                    previous is WinUiDispatchAction pwa &&
                    !pwa.Complete)
                {
                    if (pwa.Priority == priority)
                    {
                        pwa.Worker = action;
                        pwa.Priority = priority;
                        return pwa;
                    }
                    else
                    {
                        pwa.Cancel();
                    }
                }
                pwa = new WinUiDispatchAction(action, priority);
                _actions[(int)priority].Enqueue(pwa);
                return pwa;
            }

            /// <summary>
            /// Detaches and stops the timer first, so it fires once and a later Commit can arm a
            /// new one.
            /// </summary>
            private void Execute(DispatcherQueueTimer instance, object args)
            {
                _invoker.Tick -= Execute;
                _invoker.Stop();
                _invoker = null;
                ExecuteOne();
            }

            private void ExecuteOne()
            {
                // Scans from the last, highest-priority queue down to the first non-empty one;
                // only that queue is served this pass.
                var actionsQueue = _actions[^1];
                for (var i = _actions.Count - 2; actionsQueue.Count == 0 && i >= 0; i--)
                {
                    actionsQueue = _actions[i];
                }
                // Runs at most eight actions per pass; for example, ten High actions run as eight,
                // then two on the next pass, before any Normal one.
                for (var i = 0; i < 8; i++)
                {
                    WinUiDispatchAction? action;
                    lock (_owner._sync)
                    {
                        if (!actionsQueue.TryDequeue(out action))
                        {
                            break;
                        }
                        _executor = action;
                    }
                    // Runs outside the lock so other threads can keep queueing meanwhile.
                    _executor?.Execute();
                    lock (_owner._sync)
                    {
                        _executor = null;
                    }
                }
                lock (_owner._sync)
                {
                    // Leftovers schedule another pass at Low priority, so other dispatcher work
                    // can interleave; when every queue is empty the batch closes and Dispatch
                    // returns to its direct path.
                    if (_actions.Any(q => q.Count > 0))
                    {
                        _owner._queue.TryEnqueue(DispatcherQueuePriority.Low, ExecuteOne);

                    }
                    else
                    {
                        _owner.BatchComplete();
                    }
                }
            }
        }

        private class WinUIRecursiveScopedDispatcherBatch : IScopedDispatcherBatch
        {
            public void Commit()
            { }
        }

        private class WinUiDispatchAction : IDispatchAction
        {
            public WinUiDispatchAction(Action? worker) :
                this(worker, ScopedDispatcherPriority.Normal)
            { }

            public WinUiDispatchAction(Action? worker, ScopedDispatcherPriority priority)
            {
                Worker = worker;
                Priority = priority;
            }

            public ScopedDispatcherPriority Priority { get; set; }

            public Action? Worker { get; set; }

            /// <summary>
            /// True once no worker is left: already executed, cancelled, or created with null.
            /// </summary>
            public bool Complete => Worker == null;

            public void Cancel()
            {
                Worker = null;
            }

            public void Execute()
            {
                Worker?.Invoke();
                Worker = null;
            }
        }
    }
}
