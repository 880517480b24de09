/*
 * Runs actions and task-returning delegates on the thread whose SynchronizationContext was current
 * when the dispatcher was built, and reports whether the caller is already on that thread. If the
 * caller is on that thread, the work runs inline. Otherwise it is queued through a TaskFactory
 * bound to the captured context. All paths funnel into the two private Execute overloads. They
 * skip a null action, log any exception and swallow it unless maskExceptions is false. The
 * navigation members decline every request by returning false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Snap.Core;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Utilities;

namespace Snap.Core.ViewModels.Utilities
{
    public sealed class MainThreadDispatcher : MvxMainThreadDispatcher,
                                               IMvxViewDispatcher,
                                               IMainThreadDispatcher,
                                               IMainThreadAsyncDispatcher
    {
        /// <summary>
        /// Resolved on first use rather than in the constructor, so the container only has to
        /// provide the logger by the time something is logged.
        /// </summary>
        private ILogger _logger;
        private readonly TaskFactory            _dispatcher;
        private readonly SynchronizationContext _mainContext;

        public MainThreadDispatcher()
        {
            // Must be constructed on the main thread: the captured context defines what
            // IsOnMainThread means, and TaskScheduler.FromCurrentSynchronizationContext throws if
            // no context is current.
            _mainContext = SynchronizationContext.Current;
            _dispatcher = new TaskFactory(TaskScheduler.FromCurrentSynchronizationContext());
        }

        private ILogger Logger => _logger ?? (_logger = CoreIoc.Provider.Resolve<ILogger<MainThreadDispatcher>>());

        public Task RequestMainThreadActionAsync(Action action)
        {
            return ExecuteOnMainThreadAsync(action);
        }

        /// <summary>
        /// Nothing waits for the queued work; the task is handed to FireAndForget together with the
        /// logger.
        /// </summary>
        public void RequestMainThreadAction(Action action)
        {
            RequestMainThreadActionAsync(action).FireAndForget(Logger);
        }

        public Task ExecuteOnMainThreadAsync(Action action,
                                             bool maskExceptions = true)
        {
            // Adapts a plain action to the Func<Task> overload so both share one dispatch path;
            // the wrapper reports completion as soon as the action returns.
            return ExecuteOnMainThreadAsync(() =>
            {
                action();
                return Task.CompletedTask;
            },
                                            maskExceptions);
        }

        public Task ExecuteOnMainThreadAsync(Func<Task> action,
                                             bool maskExceptions = true)
        {
            // On the main thread the delegate runs inline, so with maskExceptions false a
            // synchronous exception is thrown straight to the caller instead of faulting a task.
            if (IsOnMainThread)
            {
                return Execute(action,
                               maskExceptions);
            }

            // Off the main thread, the returned task finishes when the action's task completes.
            // With maskExceptions false, an exception faults the returned task instead of
            // reaching the caller.
            return _dispatcher.StartNew(() => Execute(action,
                                                      maskExceptions)).Unwrap();
        }

        /// <summary>
        /// Declines every view-model request with a completed false result and never shows
        /// anything.
        /// </summary>
        public Task<bool> ShowViewModel(MvxViewModelRequest request)
        {
            return Task.FromResult(false);
        }

        public Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Compares the current context by reference against the one captured at construction, so a
        /// thread with no context or a different one counts as off the main thread.
        /// </summary>
        public override bool IsOnMainThread => SynchronizationContext.Current == _mainContext;

        /// <summary>
        /// Returns true in every case, including when the work was only queued and has not run yet.
        /// </summary>
        public override bool RequestMainThreadAction(Action action,
                                                     bool  maskExceptions = true)
        {
            if (IsOnMainThread)
            {
                Execute(action,
                        maskExceptions);
            }
            else
            {
                // The task from StartNew is not kept or awaited, so the caller continues before
                // the action runs.
                _dispatcher.StartNew(() => Execute(action,
                                                   maskExceptions));
            }

            return true;
        }

        private void Execute(Action action,
                             bool   maskExceptions)
        {
            // A null action is ignored rather than treated as an error.
            if (action == null)
            {
                return;
            }

            try
            {
                action();
            }
            catch (Exception e)
            {
                Logger.LogError(e,
                                "Error executing MainThread action");
                // When masking is off, the exception is logged first and then rethrown with its
                // original stack.
                if (!maskExceptions)
                {
                    throw;
                }
            }
        }

        private Task Execute(Func<Task> action,
                             bool       maskExceptions)
        {
            var methodResult = Task.CompletedTask;

            if (action == null)
            {
                return methodResult;
            }

            try
            {
                // Only exceptions thrown while the delegate is being called are caught here; if it
                // returns a task that faults later, that task is passed back unchanged.
                methodResult = action();
            }
            catch (Exception e)
            {
                // After a masked failure the caller gets an already completed task, so awaiting it
                // never throws.
                methodResult = Task.CompletedTask;
                Logger.LogError(e,
                                "Error executing MainThread func");
                if (!maskExceptions)
                {
                    throw;
                }
            }

            return methodResult;
        }
    }
}
