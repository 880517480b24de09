using System;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Nito.AsyncEx.Synchronous;

namespace Snap.Core.Utilities;

/// <summary>
///     A queue that allows to run tasks in a single thread sequentially and optionally invoke an operation when the queue
///     is idle.
/// </summary>
public sealed class SingleThreadedTaskQueue : IDisposable
{
    private readonly Action? _endAction;

    private readonly Action? _idleAction;

    private readonly Action? _startAction;

    private readonly AsyncContextThread _thread;

    private TimeSpan _idleTimeout;

    private CancellationTokenSource? _timerCts;

    /// <summary>
    ///     Initializes a new instance of the <see cref="SingleThreadedTaskQueue" /> class.
    /// </summary>
    public SingleThreadedTaskQueue(string name, Action? threadStart = null, Action? threadEnd = null,
        Action? threadIdle = null, int millisecondsIdleTimeout = -1)
    {
        Name = name;
        _startAction = threadStart;
        _endAction = threadEnd;
        _idleAction = threadIdle;
        _thread = new AsyncContextThread();

        if (_startAction != null)
        {
            // Queued before IdleTimeout is set, so the start action runs ahead of the first idle
            // timer.
            Run(_startAction);
        }

        IdleTimeout = millisecondsIdleTimeout;
    }

    /// <summary>
    ///     Gets or sets the idle timeout in milliseconds.
    /// </summary>
    public int IdleTimeout
    {
        get => _idleTimeout == TimeSpan.Zero ? -1 : (int)_idleTimeout.TotalMilliseconds;
        set
        {
            // Cancelling the old source ends the timer chain bound to it. Each assignment starts a
            // fresh source, so at most one live chain remains.
            _timerCts?.Cancel();

            _timerCts = new CancellationTokenSource();
            // Both -1 and 0 become TimeSpan.Zero, meaning no timer, and the getter reports either
            // as -1. For example, 500 becomes a 500 ms timer, while 0 reads back as -1.
            _idleTimeout = value == -1 ? TimeSpan.Zero : TimeSpan.FromMilliseconds(value);
            if (_idleTimeout != TimeSpan.Zero && _idleAction != null)
            {
                QueueTimer(_timerCts.Token);
            }
        }
    }

    /// <summary>
    ///     Gets the name of this queue.
    /// </summary>
    public string Name { get; }

    /// <summary>
    ///     Releases all resource used by this <see cref="SingleThreadedTaskQueue" /> object.
    /// </summary>
    /// <remarks>Call <see cref="Dispose()" /> when you are finished using the <see cref="SingleThreadedTaskQueue" />. </remarks>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    ///     Finalizes this <see cref="SingleThreadedTaskQueue" /> before the garbage collector reclaims it.
    /// </summary>
    ~SingleThreadedTaskQueue()
    {
        Dispose(false);
    }

    /// <summary>
    ///     Queues the specified action to run on the queue.
    /// </summary>
    public Task Run(Action action)
    {
        return Run(action, CancellationToken.None);
    }

    /// <summary>
    ///     Queues the specified action to run on the queue.
    /// </summary>
    public Task Run(Action action, CancellationToken token)
    {
        return _thread.Factory.StartNew(action, token);
    }

    /// <summary>
    ///     Queues the specified function to run on the queue, and returns a proxy for its future result.
    /// </summary>
    public Task<TResult> Run<TResult>(Func<TResult> function)
    {
        return Run(function, CancellationToken.None);
    }

    /// <summary>
    ///     Queues the specified function to run on the queue, and returns a proxy for its future result.
    /// </summary>
    public Task<TResult> Run<TResult>(Func<TResult> function, CancellationToken token)
    {
        return _thread.Factory.StartNew(function, token);
    }

    /// <summary>
    ///     Runs the action on the queue and wait synchronously for its completion.
    /// </summary>
    public void RunNow(Action action)
    {
        Run(action).WaitAndUnwrapException();
    }

    /// <summary>
    ///     Runs the function on the queue and wait synchronously for the result.
    /// </summary>
    public TResult RunNow<TResult>(Func<TResult> function)
    {
        return Run(function).WaitAndUnwrapException();
    }

    private void Dispose(bool disposing)
    {
        // A repeated Dispose returns here once the thread is already disposing.
        if (_thread.IsDisposing)
        {
            return;
        }

        // Stops the idle timer chain before shutdown, so a pending delay ends with a cancellation.
        _timerCts?.Cancel();

        if (_endAction != null)
        {
            // Queued before Join, so the end action runs on the queue thread before that thread
            // finishes.
            Run(_endAction);
        }

        _thread.Join();

        _thread.Dispose();
    }

    /// <summary>
    ///     Queues a timer action on the queue.
    /// </summary>
    private void QueueTimer(CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        // The timer runs on the queue itself, so the idle action executes on the queue thread.
        Run(() => RunTimer(cancellationToken));
    }

    private async Task RunTimer(CancellationToken cancellationToken)
    {
        try
        {
            // Task.Delay takes IdleTimeout in milliseconds, re-read on every round. While the
            // await is pending, the queue thread is free to run other queued work; the idle action
            // runs once the delay has elapsed.
            await Task.Delay(IdleTimeout, cancellationToken);
            _idleAction?.Invoke();
            // Re-queues with the same token, so the idle action repeats every timeout until a new
            // IdleTimeout value or Dispose cancels that token.
            QueueTimer(cancellationToken);
        }
        catch (TaskCanceledException)
        {
            // Timer got canceled. This happens if IdleTimeout is changed or the queue is disposed. No problem.
        }
    }
}
