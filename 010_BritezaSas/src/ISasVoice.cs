using System;

namespace Briteza.Sas
{
    /// <summary>
    /// AudioEngine's counterpart for speech: SpeechEngine disposes the voice when the engine is
    /// destroyed and treats IsSpeaking false as playback finished.
    /// </summary>
    public interface ISasVoice : IDisposable
    {
        // A thread-safe way to determine if we are currently speaking or not.
        bool IsSpeaking { get; }

        // Voice speech rate 0.1 .. 2.0
        float Rate { get; set; }

        // Voice master volume 0 .. 1
        float Volume { get; set; }

        // Voice speech pitch 0.5 .. 2.0
        float Pitch { get; set; }

        // Speak any ISasSpeakable using a particular playbackDeviceId (imp. specific, unused by Tts voices).
        void Speak(ISasSpeakable speakable, string playbackDeviceId, Action<ISasSpeakable, ISasSpeechEvent, object> callback, object tag);

        // Speak using an ISasVoiceStreamer, rather than an ISasSpeakable. This is used internally for high-performance
        // playback; should rarely need to be used by the public API.
        void Speak(ISasSpeakable speakable, ISasVoiceStreamer audioStreamer, Action<ISasSpeakable, ISasSpeechEvent, object> callback, object tag);

        // Stop speaking
        void Halt();
    }

    /// <summary>
    /// SpeechEngine keeps the info it passes here, so IsEqualVoice can later compare requests with
    /// it.
    /// </summary>
    public interface ISasVoiceFactory
    {
        // Factory a voice using a particular voice info, created probably from |Sas.MakeVoiceInfo|.
        ISasVoice FactoryVoice(ISasVoiceInfo info);
    }
}
