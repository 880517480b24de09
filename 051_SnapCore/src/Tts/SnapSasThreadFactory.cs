/*
 * Supplies SAS with worker threads backed by SingleThreadedTaskQueue. Each ISasThread forwards its
 * idle timeout, disposal and Run/RunNow calls unchanged to its own queue.
 */
using System;
using System.Threading.Tasks;
using Snap.Core.Utilities;
using Briteza.Sas;

namespace Snap.Core.Tts
{
    public class SnapSasThreadFactory : ISasThreadFactory
    {
        /// <summary>
        /// Optional callbacks default to null and the idle timeout to -1. All of them are passed to
        /// the queue without changes.
        /// </summary>
        public ISasThread FactoryThread(string name, Action threadStart = null, Action threadEnd = null, Action threadIdle = null, int millisecondsIdleTimeout = -1)
        {
            // Each call builds a new queue with the given name, so threads made by one factory
            // share nothing.
            return new SnapSasThread(name, threadStart, threadEnd, threadIdle, millisecondsIdleTimeout);
        }

        private class SnapSasThread : ISasThread
        {
            private readonly SingleThreadedTaskQueue _impl;

            public SnapSasThread(string name, Action threadStart, Action threadEnd, Action threadIdle, int millisecondsIdleTimeout)
            {
                _impl = new SingleThreadedTaskQueue(name, threadStart, threadEnd, threadIdle, millisecondsIdleTimeout);
            }

            /// <inheritdoc />
            public int IdleTimeout
            {
                get => _impl.IdleTimeout;
                set => _impl.IdleTimeout = value;
            }

            /// <inheritdoc />
            public void Dispose()
            {
                _impl.Dispose();
            }

            /// <summary>
            /// Run returns the queue's task for the action, while both RunNow overloads call the
            /// queue's RunNow directly and return its result where there is one.
            /// </summary>
            public Task Run(Action action)
            {
                return _impl.Run(action);
            }

            public void RunNow(Action action)
            {
                _impl.RunNow(action);
            }

            /// <inheritdoc />
            public TResult RunNow<TResult>(Func<TResult> function)
            {
                return _impl.RunNow(function);
            }
        }
    }
}
