/*
 * Gives the speech audio service a real worker thread for each requested ISasThread, so tests run
 * with true concurrency. Each thread drains a blocking queue, polling every 10 ms, and runs the
 * idle action once the queue has been empty for IdleTimeout milliseconds. Run returns a task that
 * completes after the queued action; RunNow waits for that task, or runs inline when already on
 * that thread.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Sas;

namespace Program.Tests.Tts
{
    /// <summary>
    /// One background thread per ISasThread: queued actions run in order, and while the queue stays
    /// empty for IdleTimeout milliseconds the idle action runs (never with -1).
    /// </summary>
    internal sealed class TestSasThreadFactory : ISasThreadFactory
    {
        /// <summary>
        /// Only the idle action and timeout are used; the name and the start and end actions are
        /// ignored.
        /// </summary>
        public ISasThread FactoryThread(string name, Action threadStart = null, Action threadEnd = null, Action threadIdle = null, int millisecondsIdleTimeout = -1)
        {
            return new TestSasThread(threadIdle, millisecondsIdleTimeout);
        }

        private sealed class TestSasThread : ISasThread
        {
            private readonly BlockingCollection<Action> _actions = new BlockingCollection<Action>();
            private readonly Action _idle;
            private readonly Thread _thread;
            private volatile bool _disposed;

            public TestSasThread(Action idle, int idleTimeout)
            {
                _idle = idle;
                IdleTimeout = idleTimeout;
                // Background, so a thread still running when the test process ends does not keep
                // it alive.
                _thread = new Thread(Loop) { IsBackground = true };
                _thread.Start();
            }

            public int IdleTimeout { get; set; }

            public Task Run(Action action)
            {
                // Completed on the worker after the action returns, so callers awaiting Run see
                // the action's effects.
                var done = new TaskCompletionSource<bool>();
                _actions.Add(() =>
                {
                    action();
                    done.TrySetResult(true);
                });
                return done.Task;
            }

            public void RunNow(Action action)
            {
                RunNow(() =>
                {
                    action();
                    return 0;
                });
            }

            public TResult RunNow<TResult>(Func<TResult> function)
            {
                // Queuing and waiting from the worker itself would block forever, since the worker
                // is the one that would run the queued item.
                if (Thread.CurrentThread == _thread)
                {
                    return function();
                }
                var result = default(TResult);
                // result is written on the worker and read only after Wait returns.
                Run(() => result = function()).Wait();
                return result;
            }

            public void Dispose()
            {
                // The loop sees the flag within one 10 ms poll and exits; actions still queued are
                // not run.
                _disposed = true;
            }

            private void Loop()
            {
                // Tick count in milliseconds, reset after every action and every idle call.
                var idleSince = Environment.TickCount64;
                while (!_disposed)
                {
                    // The 10 ms timeout is the loop's tick: it bounds how late Dispose and the
                    // idle check are noticed.
                    if (_actions.TryTake(out var action, 10))
                    {
                        action();
                        idleSince = Environment.TickCount64;
                    }
                    else if (IdleTimeout >= 0 && Environment.TickCount64 - idleSince >= IdleTimeout)
                    {
                        // With IdleTimeout 100 and an empty queue, idle runs about every 100 ms,
                        // to within the 10 ms tick; any negative value such as -1 turns it off,
                        // and 0 runs it on every empty poll.
                        _idle?.Invoke();
                        idleSince = Environment.TickCount64;
                    }
                }
            }
        }
    }
}
