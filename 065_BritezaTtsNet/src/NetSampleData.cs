/*
 * Buffers the byte chunks SAPI writes until the audio streamer takes them, and counts the samples
 * added so word timings can be computed. Clear starts a fresh utterance. Finish(true) closes the
 * buffer so the reader drains what is left, while Finish(false) makes the reader see Interrupted
 * at once. Every member except Dispose works under _lock. After Dispose the buffer reads as
 * complete and adds are ignored.
 */
using System;
using System.Collections.Concurrent;

namespace Briteza.Tts.Net
{
    internal class NetSampleData : IDisposable
    {
        public NetSampleData(Interop.SpeechLib.WAVEFORMATEX encodingProperties)
        {
            _lock = new object();
            // Bytes per sample frame, e.g. 16 / 8 × 1 channel = 2.
            _bytesPerSample = ((encodingProperties.wBitsPerSample / 8) * encodingProperties.nChannels);
            Clear();
        }

        public void Clear()
        {
            lock (_lock)
            {
                _samples = new BlockingCollection<Byte[]>();
                _forceComplete = false;
                _totalSamples = 0;
            }
        }

        public void Dispose()
        {
            _samples?.Dispose();
            _samples = null;
        }

        public int TotalSamples 
        { 
            get
            {
                lock (_lock)
                {
                    return _totalSamples;
                }
            }
        }

        public bool IsAddingComplete
        {
            get
            {
                lock (_lock)
                {
                    if (_samples == null)
                    {
                        return true;
                    }
                    return _samples.IsAddingCompleted;
                }
            }
        }

        public void TryAdd(byte[] data)
        {
            lock (_lock)
            {
                if (_samples == null) return;
                if (_samples.IsAddingCompleted) return;
                try
                {
                    _samples.Add(data);
                    // Counts whole frames, so a 4410-byte chunk at 2 bytes per frame adds 2205.
                    _totalSamples += data.Length / _bytesPerSample;
                }
                catch (InvalidOperationException)
                {
                    // _sample was no longer valid...
                    return;
                }
            }
        }

        /// <summary>
        /// Does not block: when nothing is queued yet it returns Success with null data. lastFrame
        /// is true when this take emptied a buffer that was already finished.
        /// </summary>
        public TtsAudioStreamStatus TryTake(out byte[] data, out bool lastFrame)
        {
            lock (_lock)
            {
                data = null;
                lastFrame = false;

                if (_samples == null) return TtsAudioStreamStatus.Completed;
                if (_forceComplete) return TtsAudioStreamStatus.Interrupted;
                if (_samples.IsCompleted) 
                {
                    return TtsAudioStreamStatus.Completed;
                }

                _samples.TryTake(out data);
                if (_samples.IsCompleted)
                {
                    lastFrame = true;
                }

                return TtsAudioStreamStatus.Success;
            }
        }

        public void Finish(bool processAllSamples)
        {
            lock (_lock)
            {
                if (_samples == null) return;
                // With false, the remaining chunks are abandoned, because TryTake checks
                // _forceComplete before taking anything.
                if (!processAllSamples) _forceComplete = true;
                _samples.CompleteAdding();
            }
        }

        private readonly object _lock;
        private BlockingCollection<Byte[]> _samples;
        private int _bytesPerSample;
        private volatile bool _forceComplete;
        private volatile int _totalSamples;
    }
}
