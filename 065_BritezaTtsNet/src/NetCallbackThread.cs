/*
 * Delivers speech events to one prepared callback at a time, on a dedicated background thread, in
 * the order they are posted. Prepare installs a callback and an unfinished completion source,
 * which makes the object busy. SpeechBegan, WillSpeakWord and SpeechEnded queue operations, and
 * the thread turns each one into a ReadTextEvent. Processing End clears the callback and completes
 * the source, so IsIdle and IdleTask report idle again. _lock guards the callback, the completion
 * source and the content offset, which these calls share across threads.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Briteza.Tts.Net
{
    internal class NetCallbackThread : IDisposable
    {
        public enum Op
        {
            Start,
            Word,
            End
        }

        public NetCallbackThread()
        {
            _lock = new object();
            _ops = new BlockingCollection<Tuple<Op, object>>();
            _finishedTcs = new TaskCompletionSource<bool>();
            // The source starts out completed, so a fresh instance is idle and the first Prepare
            // succeeds.
            _finishedTcs.SetResult(true);
            var thread = new Thread(ThreadProc);
            thread.IsBackground = true;
            _threadCts = new CancellationTokenSource();
            // The token lets Dispose stop the thread even while it is blocked waiting for an
            // operation.
            thread.Start(_threadCts.Token);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public bool IsIdle
        {
            get
            {
                lock (_lock)
                {
                    return _finishedTcs.Task.IsCompleted;
                }
            }
        }

        public Task IdleTask
        {
            get
            {
                lock (_lock)
                {
                    return _finishedTcs.Task;
                }
            }
        }

        /// <summary>
        /// Prepare is only legal while idle, so a second Prepare before End has been processed
        /// throws. contentOffset is subtracted from every later word offset until the next Prepare.
        /// </summary>
        public void Prepare(ISpeakable speakable, int contentOffset, SpeechDelegate ddelegate, object tag)
        {
            lock (_lock)
            {
                if (!_finishedTcs.Task.IsCompleted)
                {
                    throw new InvalidOperationException("NetCallbackThread must be idle to prepare");
                }
                _callback = new SpeechCallback(speakable, ddelegate, tag);
                _finishedTcs = new TaskCompletionSource<bool>();
                _contentOffset = contentOffset;
            }
        }

        public void SpeechBegan()
        {
            TryOp(Op.Start, null);
        }

        public void SpeechEnded()
        {
            TryOp(Op.End, null);
        }

        public void WillSpeakWord(int offset, int length)
        {
            TryOp(Op.Word, new Tuple<int, int>(offset, length));
        }

        private readonly BlockingCollection<Tuple<Op, object>> _ops;
        private readonly object _lock;
        private CancellationTokenSource _threadCts;
        private SpeechCallback _callback;
        private TaskCompletionSource<bool> _finishedTcs;
        private int _contentOffset;

        /// <summary>
        /// Gives a running utterance up to one second to reach End, then stops the thread. After
        /// this _threadCts is null, so TryOp drops any later posts.
        /// </summary>
        private void Dispose(bool disposing)
        {
            IdleTask.Wait(1000);
            if (_threadCts != null)
            {
                _threadCts.Cancel();
                _threadCts.Dispose();
                _threadCts = null;
            }
        }

        /// <summary>
        /// Operations posted after Dispose are discarded without error.
        /// </summary>
        private void TryOp(Op op, object param)
        {
            if (_threadCts == null || _threadCts.IsCancellationRequested)
            {
                return;
            }

            _ops.Add(new Tuple<Op, object>(op, param));
        }

        private void PerformOp(Op op, object param)
        {
            ReadTextEvent readTextEvent = null;
            switch (op)
            {
                case Op.Start:
                    readTextEvent = ReadTextEvent.Start;
                    break;

                case Op.End:
                    readTextEvent = ReadTextEvent.End;
                    break;

                case Op.Word:
                    var offsetAndLength = (Tuple<int, int>)param;
                    // Shifts the engine's offset back into the caller's text: with a content
                    // offset of 24, a word at 30 is reported at 6.
                    readTextEvent = ReadTextEvent.WordEvent(offsetAndLength.Item1 - _contentOffset, offsetAndLength.Item2);
                    break;
            }
            SpeechCallback callback = null;
            lock (_lock)
            {
                callback = _callback;
                // End clears the callback and completes the idle task before the callback runs.
                // The End handler therefore already sees IsIdle true and may call Prepare again.
                if (op == Op.End)
                {
                    _callback = null;
                    _finishedTcs.TrySetResult(true);
                }
            }

            // The callback is invoked outside _lock, so other threads can read IsIdle or call
            // Prepare while user code runs.
            callback?.Invoke(readTextEvent);
        }

        private void ThreadProc(object tag)
        {
            var cancellationToken = (CancellationToken)tag;
            try
            {
                while (true)
                {
                    // Blocks until an operation arrives or the token is cancelled. Cancellation
                    // throws OperationCanceledException, which ends the thread.
                    if (_ops.TryTake(out Tuple<Op, object> opAndParam, Timeout.Infinite, cancellationToken))
                    {
                        var op = opAndParam.Item1;
                        var param = opAndParam.Item2;

                        PerformOp(op, param);

                        // Checks the token again after each operation, so cancellation stops the
                        // thread before it takes the next one.
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
