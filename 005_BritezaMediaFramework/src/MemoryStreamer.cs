/*
 * Bridges a pull-based IAudioStreamDelegate to an IMemoryStreamerDelegate receiver. Stream hands
 * the source to a nested provider, which queues two thread-pool items: one drains the source into
 * a blocking queue, and the other passes the provider to the receiver, which then polls
 * TryGetFrameData. Volume, Mute and timeline markers go straight to the receiver. Only one stream
 * can be active until the receiver calls Finished.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Briteza.MediaFramework
{
    public sealed class MemoryStreamer : IAudioStreamer
    {
        private readonly IMemoryStreamerDelegate _delegate;
        private DataProvider _provider;

        public MemoryStreamer(IMemoryStreamerDelegate ddelegate)
        {
            _delegate = ddelegate ?? throw new ArgumentNullException(nameof(ddelegate));
            _provider = new DataProvider(this);
        }

        public float Volume
        {
            get => _delegate.Volume;
            set => _delegate.Volume = value;
        }

        public bool Mute
        {
            get => _delegate.Mute;
            set => _delegate.Mute = value;
        }

        public string Identifier { get; set; }

        public void Dispose()
        {
            _provider?.Dispose();
            _provider = null;
        }

        public void Stream(IAudioStreamDelegate ddelegate)
        {
            if (ddelegate == null)
            {
                throw new ArgumentNullException(nameof(ddelegate), $"null {nameof(IAudioStreamDelegate)} " +
                    $"provided to {nameof(IAudioStreamer)}.{nameof(Stream)}");
            }

            _provider.Start(ddelegate);
        }

        public void AddTimelineMarker(TimeSpan mark, Action<object> callback, object tag)
        {
            _delegate.TimelineMarkerAvailable(mark, callback, tag);
        }

        private class DataProvider : IMemoryStreamDataProvider, IDisposable
        {
            private readonly MemoryStreamer _owner;
            private IAudioStreamDelegate _source;
            private BlockingCollection<byte[]> _frames;
            private volatile bool _discardRemainingFrames;

            public DataProvider(MemoryStreamer owner)
            {
                _owner = owner;
            }

            public void Start(IAudioStreamDelegate source)
            {
                // The source stays set until Finished or Dispose clears it, so calling Stream
                // again before completion throws here.
                if (_source != null)
                {
                    throw new InvalidOperationException($"There is already an active {nameof(IAudioStreamDelegate)}, " +
                        $"indicating a receiver failed to call {nameof(Finished)}.");
                }

                _source = source;
                // Each stream needs a fresh queue, because the previous one was already marked
                // complete.
                _frames = new BlockingCollection<byte[]>();
                _discardRemainingFrames = false;

                // The two work items run in no set order, so the receiver may poll before the
                // first frame has arrived.
                ThreadPool.QueueUserWorkItem(DoProduceAudio, source);
                ThreadPool.QueueUserWorkItem(DoConsumeAudio);
            }

            public void Dispose()
            {
                _source?.StreamComplete();
                _source = null;
            }

            public AudioStreamStatus TryGetFrameData(out byte[] data)
            {
                data = null;

                // This is checked before IsCompleted so that an aborted source reports Aborted,
                // not Finished, even though its queue was completed too.
                if (_discardRemainingFrames)
                {
                    return AudioStreamStatus.Aborted;
                }

                if (_frames.IsCompleted)
                {
                    return AudioStreamStatus.Finished;
                }

                // TryTake does not wait, so with nothing queued the call returns Data with a null
                // buffer and the receiver should poll again.
                _frames.TryTake(out data);

                return AudioStreamStatus.Data;
            }

            public void Finished()
            {
                // Clearing the source is what lets the next Stream call pass the active-source
                // check.
                _source?.StreamComplete();
                _source = null;
            }

            private void DoProduceAudio(object state)
            {
                var source = (IAudioStreamDelegate)state;
                AudioStreamStatus status;

                do
                {
                    byte[] data;
                    status = source.TryGetData(out data);

                    // A buffer returned along with Finished or Aborted is still queued; for
                    // example, Data(A), Data(B), Finished(C) queues A, B and C.
                    if (data != null)
                    {
                        _frames.Add(data);
                    }
                }
                while (status == AudioStreamStatus.Data);

                // Once the queue is completed and drained, TryGetFrameData reports Finished.
                _frames.CompleteAdding();
                _discardRemainingFrames = status == AudioStreamStatus.Aborted;
            }

            private void DoConsumeAudio(object unused)
            {
                _owner._delegate.AudioStreamAvailable(this);
            }
        }
    }
}
