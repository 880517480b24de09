/*
 * Keeps a live list of the audio streamers and players created through it, each wrapped so that
 * disposing the wrapper removes it from the list. The two factory methods forward to the injected
 * factories and register the non-null results. Lookup by identifier and enumeration both work on
 * that same list. After a wrapper is disposed, its properties return defaults and its calls do
 * nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteza.MediaFramework;

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    public class WinUiAudioMixer : IAudioMixer, IAudioStreamerFactory, IAudioPlayerFactory,
                                                IAudioVolumeController, IReadOnlyCollection<IAudioOutput>, IDisposable

    {
        private readonly IAudioStreamerFactory _streamerFactory;
        private readonly IAudioPlayerFactory _playerFactory;
        /// <summary>
        /// Holds only wrappers not yet disposed; the nested wrapper classes add and remove
        /// themselves through this field.
        /// </summary>
        private readonly List<IAudioOutput> _audioOutputs;

        public WinUiAudioMixer(IAudioStreamerFactory streamerFactory, IAudioPlayerFactory playerFactory)
        {
            _audioOutputs = new List<IAudioOutput>();
            _streamerFactory = streamerFactory;
            _playerFactory = playerFactory;
        }

        #region IAudioMixer

        public void Halt()
        {
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Only the first output with the exact identifier is checked; if it is not a T, the result
        /// is false even when a later output would match.
        /// </summary>
        public bool TryGet<T>(string identifier, out T instance) where T : class, IAudioOutput
        {
            instance = _audioOutputs.FirstOrDefault(output =>
                string.Equals(output.Identifier, identifier, StringComparison.Ordinal)) as T;
            return instance != null;
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion

        #region IAudioStreamerFactory

        public async Task<IAudioStreamer> FactoryStreamer(IBritezaMediaFrameworkAudioOutputDeviceCollection audioDeviceCollection, string audioDeviceId,
            IAudioFormat audioFormat)
        {
            // A null streamer from the inner factory is returned as is and never tracked.
            var audioStreamer = await _streamerFactory.FactoryStreamer(audioDeviceCollection, audioDeviceId, audioFormat);
            if (audioStreamer != null)
            {
                // The wrapper, not the inner streamer, is listed and returned, so its Dispose can
                // take it back out of the list.
                audioStreamer = new WinUiAudioStreamer(this, audioStreamer);
                _audioOutputs.Add(audioStreamer);
            }
            return audioStreamer;
        }

        #endregion

        #region IAudioPlayerFactory

        public async Task<IAudioPlayer> FactoryPlayer(IBritezaMediaFrameworkAudioOutputDeviceCollection audioDeviceCollection, string audioDeviceId)
        {
            // As with streamers, a null player is passed through untracked.
            var audioPlayer = await _playerFactory.FactoryPlayer(audioDeviceCollection, audioDeviceId);
            if (audioPlayer != null)
            {
                audioPlayer = new WinUiAudioPlayer(this, audioPlayer);
                _audioOutputs.Add(audioPlayer);
            }

            return audioPlayer;
        }

        #endregion

        #region IReadOnlyCollection<IAudioOutput>

        /// <summary>
        /// Falls as outputs are disposed, since each wrapper removes itself.
        /// </summary>
        public int Count => _audioOutputs.Count;

        /// <summary>
        /// Returns the list's own enumerator, so disposing an output during enumeration changes the
        /// list and makes the next MoveNext throw.
        /// </summary>
        public IEnumerator<IAudioOutput> GetEnumerator()
        {
            return _audioOutputs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private sealed class WinUiAudioStreamer : IAudioStreamer
        {
            private readonly WinUiAudioMixer _owner;
            private IAudioStreamer _impl;

            /// <summary>
            /// The owner is kept only so Dispose can reach the owner's output list.
            /// </summary>
            public WinUiAudioStreamer(WinUiAudioMixer owner, IAudioStreamer impl)
            {
                _owner = owner;
                _impl = impl;
            }

            #region IDisposable

            public void Dispose()
            {
                // The body runs once: _impl is cleared afterwards, so later calls neither dispose
                // again nor touch the list.
                if (_impl != null)
                {
                    _impl.Dispose();
                    _owner._audioOutputs.Remove(this);
                    _impl = null;
                }
            }

            #endregion

            #region IAudioOutput

            public float Volume
            {
                // After disposal the getters fall back to full volume, unmuted and an empty
                // identifier, and the setters are ignored.
                get => _impl?.Volume ?? 1.0f;
                set
                {
                    if (_impl != null)
                        _impl.Volume = value;
                }
            }

            public bool Mute
            {
                get => _impl?.Mute ?? false;
                set
                {
                    if (_impl != null)
                        _impl.Mute = value;
                }
            }

            public string Identifier
            {
                get => _impl?.Identifier ?? "";
                set
                {
                    if (_impl != null)
                        _impl.Identifier = value;
                }
            }

            #endregion


            #region IAudioStreamer

            /// <summary>
            /// Once disposed, streaming requests and timeline markers are dropped without error.
            /// </summary>
            public void Stream(IAudioStreamDelegate ddelegate)
            {
                _impl?.Stream(ddelegate);
            }

            public void AddTimelineMarker(TimeSpan mark, Action<object> callback, object tag)
            {
                _impl?.AddTimelineMarker(mark, callback, tag);
            }
            #endregion
        }

        private sealed class WinUiAudioPlayer : IAudioPlayer
        {
            private readonly WinUiAudioMixer _owner;
            private IAudioPlayer _impl;

            public WinUiAudioPlayer(WinUiAudioMixer owner, IAudioPlayer impl)
            {
                _owner = owner;
                _impl = impl;
            }

            #region IDisposable

            /// <summary>
            /// Same once-only disposal as the streamer wrapper.
            /// </summary>
            public void Dispose()
            {
                if (_impl != null)
                {
                    _impl.Dispose();
                    _owner._audioOutputs.Remove(this);
                    _impl = null;
                }
            }

            #endregion

            #region IAudioOutput

            public float Volume
            {
                get => _impl?.Volume ?? 1.0f;
                set
                {
                    if (_impl != null)
                        _impl.Volume = value;
                }
            }

            public bool Mute
            {
                get => _impl?.Mute ?? false;
                set
                {
                    if (_impl != null)
                        _impl.Mute = value;
                }
            }

            public string Identifier
            {
                get => _impl?.Identifier ?? "";
                set
                {
                    if (_impl != null)
                        _impl.Identifier = value;
                }
            }

            #endregion

            #region IAudioPlayer

            /// <summary>
            /// Once disposed, State is the enum's default value and each playback call returns
            /// false without playing.
            /// </summary>
            public AudioPlayerState State => _impl?.State ?? default(AudioPlayerState);

            public bool PlayAudio(string filename)
            {
                return _impl?.PlayAudio(filename) ?? false;
            }

            public bool PlayAudio(byte[] data)
            {
                return _impl?.PlayAudio(data) ?? false;
            }

            public bool Pause()
            {
                return _impl?.Pause() ?? false;
            }

            public bool Resume()
            {
                return _impl?.Resume() ?? false;
            }

            public bool Stop()
            {
                return _impl?.Stop() ?? false;
            }

            #endregion
        }

        #region IAudioVolumeController

        public float Volume { get; set; }

        public bool Mute { get; set; }

        #endregion
        #endregion
    }
}
