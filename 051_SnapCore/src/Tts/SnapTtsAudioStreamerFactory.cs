/*
 * Adapts the media framework's audio streamer to the TTS library's streamer interface.
 * FactoryStreamer converts the format, asks the wrapped factory for a streamer on the named output
 * device and wraps the result. Audio then flows back through Stream, whose delegate wrapper lets
 * the media streamer pull bytes from the TTS data provider and maps status codes between the two
 * enums. After Dispose the streamer wrapper quietly ignores further calls.
 */
using System;
using System.Threading.Tasks;
using Briteza.MediaFramework;
using Briteza.Tts;
using IAudioStreamDelegate = Briteza.MediaFramework.IAudioStreamDelegate;

namespace Snap.Core.Tts
{
    public class SnapTtsAudioStreamerFactory : ITtsAudioStreamerFactory
    {
        private readonly Briteza.MediaFramework.IAudioStreamerFactory _audioStreamerFactory;
        /// <summary>
        /// Passed on every FactoryStreamer call so the media factory can resolve audioDeviceId
        /// against it.
        /// </summary>
        private readonly IBritezaMediaFrameworkAudioOutputDeviceCollection _mediaFrameworkAudioOutputDeviceCollection;

        public SnapTtsAudioStreamerFactory(IBritezaMediaFrameworkAudioOutputDeviceCollection mediaFrameworkAudioOutputDeviceCollection, Briteza.MediaFramework.IAudioStreamerFactory audioStreamerFactory)
        {
            _mediaFrameworkAudioOutputDeviceCollection = mediaFrameworkAudioOutputDeviceCollection;
            _audioStreamerFactory = audioStreamerFactory;
        }

        public async Task<ITtsAudioStreamer> FactoryStreamer(string audioDeviceId, ITtsAudioFormat audioFormat)
        {
            // ToAudioFormat applies the encoding mapping; little-endian signed TTS audio, for
            // example, opens as PcmInt16.
            var audioStreamer = await _audioStreamerFactory.FactoryStreamer(_mediaFrameworkAudioOutputDeviceCollection, audioDeviceId, audioFormat.ToAudioFormat());
            return new TtsAudioStreamerWrapper(audioStreamer);
        }

        private class TtsAudioStreamerWrapper : ITtsAudioStreamer
        {
            /// <summary>
            /// Dispose sets this to null; the null checks then turn Stream and AddTimelineMarker
            /// into no-ops.
            /// </summary>
            private Briteza.MediaFramework.IAudioStreamer _impl;

            public TtsAudioStreamerWrapper(Briteza.MediaFramework.IAudioStreamer impl)
            {
                _impl = impl;
            }

            public void Stream(ITtsAudioStreamDelegate dataProvider)
            {
                if (_impl == null)
                {
                    return;
                }
                // A provider with no volume plays at full volume, 1.0.
                _impl.Volume = dataProvider.Volume ?? 1.0f;
                // A fresh delegate wrapper is made on each Stream call around that call's
                // provider.
                _impl.Stream(new TtsAudioStreamDelegateWrapper(dataProvider));
            }

            public void AddTimelineMarker(TimeSpan mark, Action<object> callback, object tag)
            {
                _impl?.AddTimelineMarker(mark, callback, tag);
            }

            public void Dispose()
            {
                _impl?.Dispose();
                _impl = null;
            }
        }

        private class TtsAudioStreamDelegateWrapper : IAudioStreamDelegate
        {
            private readonly ITtsAudioStreamDelegate _impl;

            public TtsAudioStreamDelegateWrapper(ITtsAudioStreamDelegate impl)
            {
                _impl = impl;
            }

            public AudioStreamStatus TryGetData(out byte[] data)
            {
                // Set first so the out parameter holds a value on the early return.
                data = null;

                if (_impl == null)
                {
                    return AudioStreamStatus.Finished;
                }

                var status = _impl.TryGetData(out data);
                switch (status)
                {
                    // A normal end of TTS audio finishes the stream, while a stop aborts it.
                    case TtsAudioStreamStatus.Ended:
                        return AudioStreamStatus.Finished;
                    case TtsAudioStreamStatus.Stopped:
                        return AudioStreamStatus.Aborted;
                    // Ok without data means nothing is ready yet: Data with null data makes the
                    // streamer ask again. Any status not handled above is treated the same.
                    case TtsAudioStreamStatus.Ok:
                    default:
                        return AudioStreamStatus.Data;
                }
            }

            public void StreamComplete()
            {
                // Completion is forwarded so the TTS provider learns that playback has ended.
                _impl?.StreamComplete();
            }
        }
    }
}
