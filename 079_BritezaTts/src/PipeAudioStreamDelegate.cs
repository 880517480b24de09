using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Briteza.Tts
{
    /// <summary>
    /// Passes audio written by a synthesizer to the streamer that pulls it. TryGetData gives Ok
    /// (with null data while nothing is waiting), Ended once CompleteWriting was called and all
    /// chunks were taken, and Stopped once the token is cancelled. WaitForStreamComplete blocks
    /// until the streamer has called StreamComplete; it returns at once when nothing was ever
    /// written, completed or pulled, and after a cancellation when the streamer never started
    /// pulling.
    /// </summary>
    public sealed class PipeAudioStreamDelegate : ITtsAudioStreamDelegate, IDisposable
    {
        private readonly ILogger _logger;
        private readonly CancellationToken _cancellationToken;
        private readonly ConcurrentQueue<byte[]> _chunks = new ConcurrentQueue<byte[]>();
        private readonly TaskCompletionSource<bool> _streamComplete = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private volatile bool _writingComplete;
        private volatile bool _streamingStarted;
        private volatile bool _anyWritten;

        public PipeAudioStreamDelegate(ILogger logger, CancellationToken cancellationToken)
        {
            _logger = logger;
            _cancellationToken = cancellationToken;
        }

        public float? Volume => null;

        public void WriteAudioData(byte[] data)
        {
            if (data is { Length: > 0 } && !_writingComplete)
            {
                _anyWritten = true;
                _chunks.Enqueue(data);
            }
        }

        public void CompleteWriting()
        {
            _writingComplete = true;
        }

        public TtsAudioStreamStatus TryGetData(out byte[] data)
        {
            _streamingStarted = true;
            data = null;
            if (_cancellationToken.IsCancellationRequested)
            {
                return TtsAudioStreamStatus.Stopped;
            }
            if (_chunks.TryDequeue(out data))
            {
                return TtsAudioStreamStatus.Ok;
            }
            // Writing may complete between the dequeue above and this check, so look once more.
            if (_writingComplete)
            {
                return _chunks.TryDequeue(out data) ? TtsAudioStreamStatus.Ok : TtsAudioStreamStatus.Ended;
            }
            return TtsAudioStreamStatus.Ok;
        }

        public void StreamComplete()
        {
            _logger?.LogTrace("Audio stream complete.");
            _streamComplete.TrySetResult(true);
        }

        public void WaitForStreamComplete()
        {
            if (!_writingComplete && !_anyWritten && !_streamingStarted)
            {
                return;
            }
            while (!_streamComplete.Task.Wait(50))
            {
                if (_cancellationToken.IsCancellationRequested && !_streamingStarted)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Drops audio not yet taken; a streamer still pulling then gets Ended (Stopped once cancelled).
        /// </summary>
        public void Dispose()
        {
            _writingComplete = true;
            _chunks.Clear();
        }
    }
}
