/*
 * Connects MemoryStreamer to a source double that gives out one byte per frame from a queue and a
 * player double that drains frames when AudioStreamAvailable is called. Tests wait on
 * TaskCompletionSources with a fixed timeout, and the bytes collected in Frames show the order of
 * delivery. The cases cover a normal end, an abort, refusing a new stream while the player still
 * holds the previous one, and disposing the streamer in the middle of a stream.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Briteza.MediaFramework;
using Xunit;

namespace Program.Tests.MediaFramework
{
    /// <summary>
    /// MemoryStreamer pulling audio frames from a source into the platform player that drains them.
    /// </summary>
    public class MemoryStreamerTests
    {
        /// <summary>
        /// Limits every await, so a stream that never drains makes the test fail instead of hang.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Finished is expected to deliver all three frames, while Aborted is expected to deliver
        /// none and to report the abort as the final status.
        /// </summary>
        [Theory]
        [InlineData(AudioStreamStatus.Finished, new byte[] { 1, 2, 3 })]
        [InlineData(AudioStreamStatus.Aborted, new byte[0])]
        public async Task FramesReachThePlayerInOrder_UnlessTheSourceAborts(AudioStreamStatus end, byte[] played)
        {
            var player = new Player();
            var streamer = new MemoryStreamer(player);
            var source = new Source(end, 1, 2, 3);

            // Stream returns before playback is done, and the results arrive through Drained.
            streamer.Stream(source);

            Assert.Equal(end, await player.Drained.Task.WaitAsync(Timeout));
            Assert.Equal(played, player.Frames.ToArray());
            // The source must still be told its stream is complete after an abort.
            await source.Completed.Task.WaitAsync(Timeout);
        }

        [Fact]
        public async Task ANewStreamStartsOnlyAfterThePlayerHasFinishedTheLastOne()
        {
            // Hold keeps the player from calling Finished, so the first stream stays open after it
            // drains.
            var player = new Player { Hold = true };
            var streamer = new MemoryStreamer(player);
            streamer.Stream(new Source(AudioStreamStatus.Finished, 1));
            await player.Drained.Task.WaitAsync(Timeout);

            // A second Stream call is refused while the previous stream is still open.
            Assert.Throws<InvalidOperationException>(() => streamer.Stream(new Source(AudioStreamStatus.Finished, 2)));

            // Finishing the held provider closes the first stream, so the next Stream call must
            // not throw.
            player.Provider.Finished();
            streamer.Stream(new Source(AudioStreamStatus.Finished, 2));
        }

        [Fact]
        public async Task DisposingTheStreamerWhileTheSourceStillHasFrames_LetsThemAllReachThePlayer()
        {
            var player = new Player();
            var streamer = new MemoryStreamer(player);
            // Dispose runs inside TryGetData each time a frame is handed out, yet both frames are
            // expected to reach the player.
            var source = new Source(AudioStreamStatus.Finished, 1, 2) { OnFrame = streamer.Dispose };

            streamer.Stream(source);

            Assert.Equal(AudioStreamStatus.Finished, await player.Drained.Task.WaitAsync(Timeout));
            Assert.Equal(new byte[] { 1, 2 }, player.Frames.ToArray());
        }

        /// <summary>
        /// The sound source: hands out its frames, then its end status.
        /// </summary>
        private sealed class Source : IAudioStreamDelegate
        {
            private readonly Queue<byte> _frames;
            private readonly AudioStreamStatus _end;

            public Source(AudioStreamStatus end, params byte[] frames)
            {
                _end = end;
                _frames = new Queue<byte>(frames);
            }

            public TaskCompletionSource<bool> Completed { get; } = new TaskCompletionSource<bool>();
            public Action OnFrame { get; set; }

            /// <summary>
            /// Each call dequeues one byte as a one-element array and returns Data. Once the queue
            /// is empty, data is null and the end status is returned on every later call.
            /// </summary>
            public AudioStreamStatus TryGetData(out byte[] data)
            {
                data = _frames.Count > 0 ? new[] { _frames.Dequeue() } : null;
                if (data != null)
                {
                    // The hook runs after the frame has been taken and before Data is returned.
                    OnFrame?.Invoke();
                    return AudioStreamStatus.Data;
                }
                return _end;
            }

            /// <summary>
            /// TrySetResult allows repeated completion without throwing.
            /// </summary>
            public void StreamComplete() => Completed.TrySetResult(true);
        }

        /// <summary>
        /// Stands for the platform player: once the source has ended, drains the provider until it
        /// reports something other than Data, then finishes unless told to hold.
        /// </summary>
        private sealed class Player : IMemoryStreamerDelegate
        {
            public float Volume { get; set; }
            public bool Mute { get; set; }
            public bool Hold { get; set; }
            public List<byte> Frames { get; } = new List<byte>();
            public IMemoryStreamDataProvider Provider { get; private set; }
            public TaskCompletionSource<AudioStreamStatus> Drained { get; } = new TaskCompletionSource<AudioStreamStatus>();

            public void AudioStreamAvailable(IMemoryStreamDataProvider dataProvider)
            {
                // Kept so a test can call Finished later when Hold is set.
                Provider = dataProvider;
                // Waits for the producer so that an abort is already known when draining starts.
                Thread.Sleep(100);
                AudioStreamStatus status;
                // Loops until the first status other than Data, skipping a Data result that has no
                // bytes.
                while ((status = dataProvider.TryGetFrameData(out var data)) == AudioStreamStatus.Data)
                {
                    if (data != null)
                    {
                        Frames.AddRange(data);
                    }
                }
                if (!Hold)
                {
                    dataProvider.Finished();
                }
                // Reports the status that ended the loop, such as Finished or Aborted.
                Drained.TrySetResult(status);
            }

            public void TimelineMarkerAvailable(TimeSpan mark, Action<object> callback, object tag)
            {
            }
        }
    }
}
