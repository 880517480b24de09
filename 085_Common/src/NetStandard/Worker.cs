using System;
using System.Threading;

namespace Common.NetStandard
{
    /// <summary>
    /// Runs DoWork once on a background thread of the priority given, then reports that it
    /// finished. .NET cannot stop a thread from outside: Abort lets the work run to its end, but
    /// the worker then no longer reports finishing.
    /// </summary>
    public class Worker
    {
        private readonly ThreadPriority _priority;
        private Thread _thread;
        private volatile bool _finished;
        private volatile bool _aborted;

        public Worker(ThreadPriority priority)
        {
            _priority = priority;
        }

        /// <summary>
        /// Raised on the worker's thread when DoWork has returned, unless the worker was aborted.
        /// </summary>
        public event Action WorkFinished;

        /// <summary>
        /// Set once DoWork has returned.
        /// </summary>
        public bool Finished => _finished;

        public void Start()
        {
            _thread = new Thread(Run)
            {
                IsBackground = true,
                Priority = _priority
            };
            _thread.Start();
        }

        public void Abort()
        {
            _aborted = true;
        }

        /// <summary>
        /// The work; the base has none.
        /// </summary>
        protected virtual void DoWork()
        {
        }

        private void Run()
        {
            DoWork();
            _finished = true;
            if (!_aborted)
                WorkFinished?.Invoke();
        }
    }
}
