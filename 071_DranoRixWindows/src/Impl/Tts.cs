/*
 * Adapts one native BriteNia TTS instance to ITts: settings and calls are forwarded to Impl, and
 * native load, speak and event values are converted through TtsTypes. Audio-buffer notifications
 * are multiplexed: the class subscribes its single handler to the native TTSAudioBuffer event only
 * while at least one listener is registered. Each native buffer is then fanned out to a snapshot
 * of the listener set. Dispose unloads the native instance.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BriteNia.MobilityNetComponent;

namespace DranoRix.Windows.Impl
{
    internal class Tts : ITts
    {
        /// <summary>
        /// Registered audio-buffer listeners; set semantics make a repeated AddListener of an equal
        /// delegate a no-op, so that delegate is invoked once per buffer.
        /// </summary>
        private readonly HashSet<EventHandler<ITtsAudioBufferEventArgs>> _audioBufferEventListeners;
        
        public Tts(BriteNia.MobilityNetComponent.TTS instance)
        {
            Impl = instance;
            _audioBufferEventListeners = new HashSet<EventHandler<ITtsAudioBufferEventArgs>>();
        }
        
        public void Dispose()
        {
            Impl.Unload();
        }
        
        internal BriteNia.MobilityNetComponent.TTS Impl { get; }
        
        public VoiceInfo CurrentVoice
        {
            // Produces a new VoiceInfo on each read, or null when the native instance reports no
            // current voice.
            get => TtsTypes.FactoryVoiceInfo(Impl.CurrentVoice);
        }

        public int Speed
        {
            get => Impl.Speed;
            set => Impl.Speed = value;
        }

        public int VoiceShaping
        {
            get => Impl.VoiceShaping;
            set => Impl.VoiceShaping = value;
        }

        public int Pitch
        {
            get => Impl.Pitch;
            set => Impl.Pitch = value;
        }

        public int AudioBoost
        {
            get => Impl.AudioBoost;
            set => Impl.AudioBoost = value;
        }
        
        public int Volume
        {
            get => Impl.Volume;
            set => Impl.Volume = value;
        }

        public TtsEventFlags AllowedEvents
        {
            get => TtsTypes.ToEventFlags(Impl.AllowedEvents);
            // Only the six mapped flag bits survive the conversion; any other bits are dropped.
            set => Impl.AllowedEvents = TtsTypes.FromEventFlags(value);
        }

        public bool IsSpeaking => Impl.IsSpeaking;

        public LoadError Load(string voiceName)
        {
            var result = Impl.Load(voiceName);
            
            return TtsTypes.ToLoadError(result);
        }

        public async Task<SpeakError> SpeakToBufferAsync(string text)
        {
            var result = await Impl.SpeakToBufferAsync(text);

            return TtsTypes.ToSpeakError(result);
        }

        public void AddListener(EventHandler<ITtsAudioBufferEventArgs> listener)
        {
            // Subscribes to the native event only on the 0 to 1 transition; a duplicate add
            // returns false and never subscribes twice.
            if (_audioBufferEventListeners.Add(listener) && _audioBufferEventListeners.Count == 1)
            {
                Impl.TTSAudioBuffer += OnImplAudioBuffer;
            }
        }

        public void RemoveListener(EventHandler<ITtsAudioBufferEventArgs> listener)
        {
            // Unsubscribes only when the last listener leaves; removing a delegate that was never
            // added changes nothing.
            if (_audioBufferEventListeners.Remove(listener) && _audioBufferEventListeners.Count == 0)
            {
                Impl.TTSAudioBuffer -= OnImplAudioBuffer;
            }
        }

        public async Task<SpeakError> SpeakToFileAsync(string text, string file, string eventFile = null)
        {
            var result = await Impl.SpeakToFileAsync(text, file, eventFile);

            return TtsTypes.ToSpeakError(result);
        }

        public async Task<SpeakError> Stop()
        {
            return TtsTypes.ToSpeakError(await Impl.Stop());
        }
                                                                          
        public SpeakError SetText(string text)
        {
            return TtsTypes.ToSpeakError(Impl.SetText(text));
        }

        public SpeakError ReadBuffer(out ITtsAudioBufferEventArgs buffer)
        {
            var status = Impl.ReadBuffer(out var i);
            // The out value is null if the native call produced no event, or if that event is not
            // an audio-buffer event; the status is converted either way.
            buffer = TtsTypes.FactoryEventArgs(i) as ITtsAudioBufferEventArgs;
            
            return TtsTypes.ToSpeakError(status);
        }

        public string GetVoiceVersionEx()
        {
            return Impl.GetVoiceVersionEx();
        }

        public void ResetSettings()
        {
            Impl.ResetSettings();
        }

        private void OnImplAudioBuffer(object sender, TTSAudioBufferEventArgs args)
        {
            // One wrapper is built per native buffer and shared by every listener.
            ITtsAudioBufferEventArgs outArgs = new TtsAudioBufferEventArgs(args);
            
            // Iterates over a copy, so a listener that adds or removes listeners during the
            // callback does not invalidate the enumeration.
            foreach (var listener in new List<EventHandler<ITtsAudioBufferEventArgs>>(_audioBufferEventListeners))
            {
                listener?.Invoke(this, outArgs);
            }
        }
    }
}
