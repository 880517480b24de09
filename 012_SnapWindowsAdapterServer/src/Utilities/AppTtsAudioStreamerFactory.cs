/*
 * Bridges TTS audio streaming onto a media-framework streamer factory. FactoryStreamer converts
 * the TTS format, asks the wrapped factory for a streamer bound to the stored device collection
 * and the requested device id, and wraps the result as a TTS streamer. That wrapper in turn wraps
 * each TTS data provider, so the media streamer pulls audio through it with the status values
 * translated between the two enums.
 */
using System;
using System.Threading.Tasks;
using Briteza.MediaFramework;
using Briteza.Tts;

namespace Snap.Windows.Adapter.Server.Utilities
{
    public class AppTtsAudioStreamerFactory : ITtsAudioStreamerFactory
    {
        private readonly IBritezaMediaFrameworkAudioOutputDeviceCollection _mediaFrameworkAudioOutputDeviceCollection;

        public AppTtsAudioStreamerFactory(IAudioStreamerFactory impl, IBritezaMediaFrameworkAudioOutputDeviceCollection mediaFrameworkAudioOutputDeviceCollection)
        {
            Impl = impl ?? throw new ArgumentNullException(nameof(impl));
            // Both dependencies are required and checked up front, so later calls never see them
            // as null.
            _mediaFrameworkAudioOutputDeviceCollection = mediaFrameworkAudioOutputDeviceCollection ??
                                                         throw new ArgumentNullException(nameof(mediaFrameworkAudioOutputDeviceCollection));
        }

        private IAudioStreamerFactory Impl { get; }

        public async Task<ITtsAudioStreamer> FactoryStreamer(string audioDeviceId, ITtsAudioFormat audioFormat)
        {
            // audioFormat must be non-null because its properties are read. Unsupported encodings
            // arrive as AudioEncoding.Unknown.
            return new TtsAudioStreamerWrapper(await Impl.FactoryStreamer(_mediaFrameworkAudioOutputDeviceCollection, audioDeviceId, audioFormat.ToAudioFormat()));
        }

        private class TtsAudioStreamerWrapper : ITtsAudioStreamer
        {
            /// <summary>
            /// Not readonly because Dispose clears it; after disposal every method on the wrapper
            /// becomes a no-op.
            /// </summary>
            private IAudioStreamer _impl;

            public TtsAudioStreamerWrapper(IAudioStreamer impl)
            {
                _impl = impl;
            }

            public void Stream(ITtsAudioStreamDelegate dataProvider)
            {
                // A new delegate wrapper is made for each Stream call, around whatever provider is
                // passed.
                _impl?.Stream(new TtsAudioStreamDelegateWrapper(dataProvider));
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

            /// <summary>
            /// Example: a provider that reports Ok has its bytes passed through unchanged as Data;
            /// Stopped becomes Aborted, so a stopped stream is told apart from one that reached its
            /// end.
            /// </summary>
            public AudioStreamStatus TryGetData(out byte[] data)
            {
                // The out argument is assigned first, so the early return below yields null data.
                data = null;
                if (_impl == null)
                    return AudioStreamStatus.Finished;

                // data is written by the provider on every path from here, so the media streamer
                // sees exactly what the provider returned.
                switch (_impl.TryGetData(out data))
                {
                    case TtsAudioStreamStatus.Ok:
                        return AudioStreamStatus.Data;
                    case TtsAudioStreamStatus.Stopped:
                        return AudioStreamStatus.Aborted;
                    case TtsAudioStreamStatus.Ended:
                    default:
                        return AudioStreamStatus.Finished;
                }
            }

            public void StreamComplete()
            {
                // Skipped silently when no provider was given.
                _impl?.StreamComplete();
            }
        }
    }
}
