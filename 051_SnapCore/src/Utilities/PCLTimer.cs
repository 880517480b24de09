/*
 * One-shot timer built on Task.Delay: Start begins a countdown of the given timeout and, unless it
 * is cancelled first, invokes the callback once on a background task. Stop cancels the pending
 * delay and clears the running flag, and Restart runs Stop then Start to begin a fresh countdown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Snap.Core.Utilities
{
    public class PCLTimer : IDisposable
    {
        readonly object _isRunningSyncRoot = new object();

        private readonly Action _onTimerElapsed;
        private readonly TimeSpan _timeout;

        private CancellationTokenSource _cancellationTokenSource;
        private bool _isRunning;
        private Task _timerTask;

        public PCLTimer(TimeSpan timeout, Action onTimerElapsed)
        {
            _timeout = timeout;
            _onTimerElapsed = onTimerElapsed;
        }

        public void Dispose()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
            _timerTask = null;
        }

        public void Start()
        {
            lock (_isRunningSyncRoot)
            {
                // A second Start is ignored while the flag is set, including after the callback
                // has fired, until Stop or Restart clears it.
                if (_isRunning) return;

                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;

                _timerTask = new Task(async () =>
                {
                    if (_cancellationTokenSource == null) return;
                    await Task.Delay(_timeout, token).ContinueWith(task =>
                    {
                        // A cancelled delay ends as Canceled, so calling Stop or Dispose before
                        // the timeout suppresses the callback.
                        if (task.Status == TaskStatus.RanToCompletion)
                        {
                            _onTimerElapsed?.Invoke();
                        }
                    });
                });

                _timerTask.Start();
                _isRunning = true;
            }
        }

        public void Stop()
        {
            lock (_isRunningSyncRoot)
            {
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
                _timerTask = null;
                _isRunning = false;
            }
        }

        public void Restart()
        {
            this.Stop();
            this.Start();
        }
    }
}
