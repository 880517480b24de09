using System;

namespace Briteza.Tts
{
    /// <summary>
    /// One loaded voice of an engine. Speak returns at once; progress arrives through the delegate,
    /// which always sees Start and End for an utterance that is spoken. AudioFormat is the format
    /// of the audio it hands to a streamer; Dispose releases the engine's voice.
    /// </summary>
    public interface ITtsVoice : ITtsAudioFormatProvider, IDisposable
    {
        TtsVoiceInfo Info { get; }

        /// <summary>
        /// Speech rate 0.1 .. 2.0.
        /// </summary>
        float Rate { get; set; }

        bool CanConfigurePitch { get; }

        /// <summary>
        /// Speech pitch 0.5 .. 2.0.
        /// </summary>
        float Pitch { get; set; }

        bool CanBoost { get; }

        bool Boost { get; set; }

        /// <summary>
        /// Volume 0 .. 1; null keeps full volume.
        /// </summary>
        float? Volume { get; set; }

        bool IsSpeaking { get; }

        void Speak(ISpeakable speakable, string playbackDeviceId, SpeechDelegate speechDelegate, object tag);

        void Speak(ISpeakable speakable, ITtsAudioStreamer streamer, SpeechDelegate speechDelegate, object tag);

        bool Halt();

        event EventHandler<Exception> SpeechError;
    }
}
