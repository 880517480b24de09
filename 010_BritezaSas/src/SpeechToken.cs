using System;

namespace Briteza.Sas
{
    /// <summary>
    /// Content comes from either Speakable or AudioStreamer, matching the two ISasVoice.Speak
    /// overloads. A set Rate should lie in 0.1 to 2.0, Pitch in 0.5 to 2.0 and Volume in 0 to 1,
    /// following ISasVoice.
    /// </summary>
    public class SpeechToken : ISasToken
    {
        // |Speakable| to speak with a given |Voice|.
        public ISasSpeakable Speakable { get; set; }

        // |Voice| to speak |Speakable| with.
        public ISasVoiceInfo Voice { get; set; }

        // |AudioStreamer| can be used instead of |Speakable| to stream raw audio data from an external source.
        public ISasVoiceStreamer AudioStreamer { get; set; }

        // |SpeechCallback| will be called when |Speakable| has completed playback.
        public Action<ISasSpeakable, ISasSpeechEvent, object> SpeechCallback { get; set; }

        // |Tag| is a user-defined object that will be passed to the |SpeechCallback|.
        public object Tag { get; set; }

        // |Rate| overrides the voice's default speech rate of 1.0.
        public float? Rate { get; set; }

        // |Volume| overrides the engine's default volume of 1.0.
        public float? Volume { get; set; }

        // |Pitch| overrides the voice's defalt speech pitch of 1.0.
        public float? Pitch { get; set; }

        // |PlaybackDeviceId| indicates which output device to use (not used for built-in TTS voices).
        public string PlaybackDeviceId { get; set; }
    }
}
