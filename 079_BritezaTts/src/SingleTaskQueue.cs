using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Briteza.Tts
{
    /// <summary>
    /// Runs queued work one item at a time, in the order it was queued, on the thread pool. A failure
    /// is logged and the next item still runs. Work queued after Dispose is dropped, and work still
    /// waiting at Dispose is skipped.
    /// </summary>
    public sealed class SingleTaskQueue : IDisposable
    {
        private readonly ILogger _logger;
        private readonly object _owner;
        private readonly object _lock = new object();
        private readonly CancellationTokenSource _disposed = new CancellationTokenSource();
        private Task _tail = Task.CompletedTask;

        public SingleTaskQueue(ILogger logger, object owner)
        {
            _logger = logger;
            _owner = owner;
        }

        public void Enqueue(Func<Task> work)
        {
            lock (_lock)
            {
                if (_disposed.IsCancellationRequested)
                {
                    return;
                }
                var token = _disposed.Token;
                _tail = _tail.ContinueWith(async _ =>
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    try
                    {
                        await work().ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        _logger?.LogError(e, "Queued work of {Owner} failed.", _owner);
                    }
                }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default).Unwrap();
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _disposed.Cancel();
            }
        }
    }
}
