/*
 * Plays the part of an audio device for tests. A worker task drains the delegate, and Finished and
 * Audio let a test wait for the final status and read what was played.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Tts;

namespace Program.Tests.Tts
{
    /// <summary>
    /// Stands for the audio device: pulls the delegate on a background thread until it is not Ok,
    /// keeps the bytes, then calls StreamComplete. Timeline markers fire at once.
    /// </summary>
    internal sealed class FakeTtsAudioStreamer : ITtsAudioStreamer
    {
        private readonly List<byte> _audio = new List<byte>();

        public TaskCompletionSource<TtsAudioStreamStatus> Finished { get; } = new TaskCompletionSource<TtsAudioStreamStatus>();

        public byte[] Audio
        {
            get
            {
                // The worker appends under the same lock, so the copy returned here is a
                // consistent snapshot.
                lock (_audio)
                {
                    return _audio.ToArray();
                }
            }
        }

        public void Stream(ITtsAudioStreamDelegate dataProvider)
        {
            Task.Run(() =>
            {
                TtsAudioStreamStatus status;
                while ((status = dataProvider.TryGetData(out var data)) == TtsAudioStreamStatus.Ok)
                {
                    // An Ok status with no data means nothing is ready yet, so the loop polls
                    // again after 1 ms instead of ending.
                    if (data == null)
                    {
                        Thread.Sleep(1);
                        continue;
                    }
                    lock (_audio)
                    {
                        _audio.AddRange(data);
                    }
                }
                dataProvider.StreamComplete();
                // TrySetResult is used so that a second Stream on the same instance does not
                // throw.
                Finished.TrySetResult(status);
            });
        }

        public void AddTimelineMarker(TimeSpan mark, Action<object> callback, object tag = null)
        {
            callback(tag);
        }

        public void Dispose()
        {
        }
    }
}
