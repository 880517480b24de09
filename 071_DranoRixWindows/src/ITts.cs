using System;

namespace DranoRix.Windows
{
    using System.Threading.Tasks;

    /// <summary>
    /// A single loaded engine. Dispose calls the engine's Unload.
    /// </summary>
    public interface ITts : IDisposable
    {
        /// <summary>
        /// Retrieves information about the current voice.
        /// </summary>
        VoiceInfo CurrentVoice { get; }
        
        /// <summary>
        /// Gets or sets the vocalization speed.
        /// </summary>
        int Speed { get; set; }
        
        /// <summary>
        /// Gets or sets the vocalization mode.
        /// </summary>
        int VoiceShaping { get; set; }
        
        /// <summary>
        /// Gets or sets the frequency shift applied to the voice.
        /// </summary>
        int Pitch { get; set; }
        
        /// <summary>
        /// Gets or sets the amplifier applied to the voice.
        /// </summary>
        int AudioBoost { get; set; }
        
        /// <summary>
        /// Gets or sets the voice volume.
        /// </summary>
        int Volume { get; set; }

        /// <summary>
        /// Gets or sets the types of events that are triggered during speech synthesis.
        /// </summary>
        TtsEventFlags AllowedEvents { get; set; }
        
        /// <summary>
        /// Retrieves the status (speaking or not).
        /// </summary>
        bool IsSpeaking { get; }

        /// <summary>
        /// Loads a voice.
        /// </summary>
        /// <param name="voiceName">
        /// The name of the voice to load.
        /// </param>
        /// <returns>
        /// An indicator of the success or failure of the operation.
        /// </returns>
        LoadError Load(string voiceName);

        /// <summary>
        /// Synthesizes a text into a data buffer.
        /// </summary>
        /// <param name="text">
        /// The text to synthesize.
        /// </param>
        Task<SpeakError> SpeakToBufferAsync(string text);
        
        /// <summary>
        /// A handler added twice is kept once. The engine is only hooked while at least one
        /// listener is registered.
        /// </summary>
        void AddListener(EventHandler<ITtsAudioBufferEventArgs> listener);
        
        /// <summary>
        /// Removing a handler that was never added has no effect.
        /// </summary>
        void RemoveListener(EventHandler<ITtsAudioBufferEventArgs> listener);
        
        Task<SpeakError> SpeakToFileAsync(string text, string file, string eventFile = null);

        Task<SpeakError> Stop();

        SpeakError SetText(string text);

        /// <summary>
        /// The args come back as null when the engine's result is not an audio buffer. Check them
        /// as well as the returned code.
        /// </summary>
        SpeakError ReadBuffer(out ITtsAudioBufferEventArgs args);

        string GetVoiceVersionEx();

        /// <summary>
        /// Passed straight to the engine.
        /// </summary>
        void ResetSettings();
    }
}
