// Replacement of MvvmCross written for this build from the program's calls.
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Logging;

namespace MvvmCross.Commands
{
    /// <summary>
    /// Shared run tracking of the async commands. Unless concurrent runs are allowed, a command
    /// cannot execute again until its running task has finished.
    /// </summary>
    public abstract class MvxAsyncCommandBase : MvxCommandBase
    {
        private readonly bool _allowConcurrentExecutions;
        private int _runningCount;

        protected MvxAsyncCommandBase(bool allowConcurrentExecutions)
        {
            _allowConcurrentExecutions = allowConcurrentExecutions;
        }

        /// <summary>
        /// False while a run is in progress and concurrent runs are not allowed.
        /// </summary>
        protected bool CanStartRun => _allowConcurrentExecutions || Volatile.Read(ref _runningCount) == 0;

        /// <summary>
        /// Starts the work without waiting for it. A fault of the work is logged, not thrown.
        /// </summary>
        protected void StartRun(Func<Task> work)
        {
            RunAsync(work).ContinueWith(t => MvxLogHost.LogError(t.Exception, "Error executing async command"),
                                        CancellationToken.None,
                                        TaskContinuationOptions.OnlyOnFaulted,
                                        TaskScheduler.Default);
        }

        private async Task RunAsync(Func<Task> work)
        {
            Interlocked.Increment(ref _runningCount);
            RaiseCanExecuteChanged();
            try
            {
                await work();
            }
            finally
            {
                Interlocked.Decrement(ref _runningCount);
                RaiseCanExecuteChanged();
            }
        }
    }
}
