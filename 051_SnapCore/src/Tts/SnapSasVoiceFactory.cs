/*
 * Turns ISasVoiceInfo into ISasVoice by unwrapping the TtsVoiceInfo, asking the matching engine
 * from ITtsMngr for a voice, and wrapping that voice. The wrapper keeps a table keyed by speakable
 * Key, so engine callbacks can be mapped back to the original SAS speakable and callback. Entries
 * leave the table when the End event arrives. Engine speech errors are reported to an optional
 * handler together with the voice info that failed.
 */
using System;
using System.Collections.Generic;
using Snap.Core.Utilities;
using Briteza.Sas;
using Briteza.Tts;

namespace Snap.Core.Tts
{
    public class SnapSasVoiceFactory : ISasVoiceFactory
    {
        private readonly ITtsMngr _ttsMngr;
        private readonly Action<TtsVoiceInfo, Exception> _onSpeechError;

        public SnapSasVoiceFactory(ITtsMngr ttsMngr, Action<TtsVoiceInfo, Exception> onSpeechError = null)
        {
            _ttsMngr = ttsMngr;
            _onSpeechError = onSpeechError;
        }

        public ISasVoice FactoryVoice(ISasVoiceInfo sasVoiceInfo)
        {
            // Only SasVoiceInfoWrapper is accepted; other infos return null. The result is also
            // null when the engine's FactoryVoice returns null, because Factory passes null
            // through.
            if (sasVoiceInfo is SasVoiceInfoWrapper wrapper)
            {
                var voiceInfo = wrapper.WrappedInfo;
                // The closure captures voiceInfo so the shared handler learns which voice failed.
                // With no handler, the callback stays null and errors are dropped.
                Action<Exception> speechErrorCallback = _onSpeechError != null ? 
                    (e) => _onSpeechError(voiceInfo, e) : (Action<Exception>)null;

                return SnapSasVoiceWrapper.Factory(_ttsMngr.GetEngine(voiceInfo.EngineUid).FactoryVoice(voiceInfo), speechErrorCallback);
            }

            return null;
        }

        private class SnapSasVoiceWrapper : ISasVoice
        {
            private readonly ITtsVoice _ttsVoice;
            private readonly Action<Exception> _onSpeechError;
            /// <summary>
            /// Maps each speakable Key to the original SAS speakable and the SAS callback given to
            /// Speak.
            /// </summary>
            private readonly Dictionary<long, Tuple<ISasSpeakable, Action<ISasSpeakable, ISasSpeechEvent, object>>> _speakables;

            /// <inheritdoc />
            public bool IsSpeaking => _ttsVoice.IsSpeaking;

            /// <inheritdoc />
            public float Rate
            {
                get => _ttsVoice.Rate;
                set => _ttsVoice.Rate = value;
            }

            /// <inheritdoc />
            public float Volume
            {
                // A null engine volume reads as 1.0.
                get => _ttsVoice.Volume ?? 1.0f;
                set => _ttsVoice.Volume = value;
            }

            /// <inheritdoc />
            public float Pitch
            {
                get => _ttsVoice.Pitch;
                set
                {
                    // Writes are silently ignored for voices that cannot configure pitch, so
                    // reading Pitch back may not return the value just set.
                    if (_ttsVoice.CanConfigurePitch)
                    {
                        _ttsVoice.Pitch = value;
                    }
                }
            }

            public static SnapSasVoiceWrapper Factory(ITtsVoice wrappedVoice, Action<Exception> onSpeechError = null)
            {
                if (wrappedVoice == null)
                {
                    return null;
                }

                return new SnapSasVoiceWrapper(wrappedVoice, onSpeechError);
            }

            private SnapSasVoiceWrapper(ITtsVoice ttsVoice, Action<Exception> onSpeechError)
            {
                _ttsVoice = ttsVoice;
                _onSpeechError = onSpeechError;
                // Subscribed here and unsubscribed in Dispose.
                _ttsVoice.SpeechError += OnSpeechError;
                _speakables = new Dictionary<long, Tuple<ISasSpeakable, Action<ISasSpeakable, ISasSpeechEvent, object>>>();
            }

            /// <inheritdoc />
            public void Dispose()
            {
                _ttsVoice.SpeechError -= OnSpeechError;
                // Tell the TTS voice instance to release any native resources, or similar
                _ttsVoice.DisposeIfDisposable();
            }

            /// <inheritdoc />
            public void Halt()
            {
                _ttsVoice.Halt();
            }

            /// <inheritdoc />
            public void Speak(ISasSpeakable sasSpeakable, string sasPlaybackDeviceId, Action<ISasSpeakable, ISasSpeechEvent, object> sasCallback, object sasTag)
            {
                // Non-ISpeakable input and null Text are ignored with no callback. Speaking the
                // same Key again overwrites the entry, so only the latest callback receives later
                // events.
                if (sasSpeakable is ISpeakable speakable && !(speakable.Text is null))
                {
                    _speakables[speakable.Key] = new Tuple<ISasSpeakable, Action<ISasSpeakable, ISasSpeechEvent, object>>(sasSpeakable, sasCallback);
                    _ttsVoice.Speak(speakable, sasPlaybackDeviceId, OnTextToSpeechSpeechCallback, sasTag);
                }
            }

            /// <inheritdoc />
            public void Speak(ISasSpeakable sasSpeakable, ISasVoiceStreamer audioStreamer, Action<ISasSpeakable, ISasSpeechEvent, object> sasCallback, object sasTag)
            {
                // Same rule as the device overload, and the streamer must also be an
                // ITtsAudioStreamer or nothing happens.
                if (sasSpeakable is ISpeakable speakable && !(speakable.Text is null) && audioStreamer is ITtsAudioStreamer streamer)
                {
                    _speakables[speakable.Key] = new Tuple<ISasSpeakable, Action<ISasSpeakable, ISasSpeechEvent, object>>(sasSpeakable, sasCallback);
                    _ttsVoice.Speak(speakable, streamer, OnTextToSpeechSpeechCallback, sasTag);
                }
            }

            private void OnTextToSpeechSpeechCallback(ISpeakable speakable, ReadTextEvent readTextEvent, object tag)
            {
                // Events for keys not in the table are dropped.
                if (_speakables.TryGetValue(speakable.Key, out var pair))
                {
                    var sasSpeakable = pair.Item1;
                    var sasCallback = pair.Item2;

                    // The entry is removed before the callback runs, so the End event is still
                    // delivered, but any later event for that Key is dropped until it is spoken
                    // again.
                    if (readTextEvent.Equals(ReadTextEvent.End))
                    {
                        _speakables.Remove(speakable.Key);
                    }

                    // Wrapping the event lets SasSpeechEventExtensions unwrap it later.
                    sasCallback?.Invoke(sasSpeakable, new SnapSasReadTextEventWrapper(readTextEvent), tag);
                }
            }

            private void OnSpeechError(object sender, Exception e)
            {
                _onSpeechError?.Invoke(e);
            }
        }
    }
}
