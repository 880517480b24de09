using System.ComponentModel;

namespace BriteNia.MobilityNetComponent
{
    /// <summary>
    /// Age of a voice
    /// </summary>
    public enum VoiceAge
    {
        /// <summary>
        /// Any integer from the age key is cast here, so unlisted values can occur. An unparseable
        /// key gives 0, which has no member.
        /// </summary>
        VOICE_BABY = 1,
        VOICE_TODDLER = 3,
        VOICE_CHILD = 6,
        VOICE_CHILD8 = 8,
        VOICE_ADOLESCENT = 14,
        VOICE_ADULT = 30,
        VOICE_ELDERLY = 70,
        VOICE_UNKNOWN = -1,
    }
    /// <summary>
    /// Preferred gender for the voice to use
    /// </summary>
    public enum VoiceGender
    {
        /// <summary>
        /// The gender key is cast directly, and an unparseable value gives 0, which reads as
        /// neutral.
        /// </summary>
        VOICE_GENDER_NEUTRAL = 0,
        VOICE_GENDER_FEMALE = 1,
        VOICE_GENDER_MALE = 2,
        VOICE_GENDER_UNKNOWN = -1
    }
    /// <summary>
    /// Sampling rate of a voice, used internally
    /// </summary>
    public enum VoiceSamplingRate
    {
        /// <summary>
        /// Members hold the kHz figure used by the freq key, whereas VoiceInfo.Frequency stores Hz.
        /// </summary>
        VOICE_SAMP_6KHZ = 6,
        VOICE_SAMP_8KHZ = 8,
        VOICE_SAMP_11KHZ = 11,
        VOICE_SAMP_16KHZ = 16,
        VOICE_SAMP_22KHZ = 22,
        VOICE_SAMP_32KHZ = 32,
        VOICE_SAMP_44KHZ = 44,
        VOICE_SAMP_48KHZ = 48,
        VOICE_SAMP_UNKNOWN = -1
    }

    /// <summary>
    /// Synthesizer internal information. Overview only, for informations.
    /// </summary>
    public enum VoiceSynth
    {
        /// <summary>
        /// Value 1 has no member. A synth key of 1 still casts without error.
        /// </summary>
        VOICE_SYNTH_BABIL = 0,
        VOICE_SYNTH_SELECTOR = 2,
        VOICE_SYNTH_COLIBRI = 3,
        VOICE_SYNTH_ANNTTS = 4,
        VOICE_SYNTH_NV = 5,
        VOICE_SYNTH_UNKNOWN = -1
    }
    /// <summary>
    /// Status of the engine - current operation
    /// </summary>
    [Description("Status of engine")]
    public enum SpeechStatus
    {
        TTS_PROCESSING,
        TTS_SPEAKING,
        TTS_PAUSED,
        TTS_STOPPED
    }
    /// <summary>
    /// Error code when loading the voice
    /// </summary>
    [Description("Error code when loading the voice")]
    public enum LoadError
    {
        /// <summary>
        /// SUCCESS
        /// </summary>
        E_SUCCESS = 1,

        //ERRORS
        /// <summary>
        /// Error on speaking
        /// </summary>
        E_ERROR_SPEAKING = -1,

        /// <summary>
        /// No voice loaded
        /// </summary>
        E_ERROR_NOVOICE = -2,

        E_ERROR_ENGINE = -3,

        E_ERROR_INITVOICE = -4,

        E_ERROR_LICENSE = -5,
        E_ERROR_INVALID_LICENSE = -6
    }


    /// <summary>
    /// Error code for Speak
    /// </summary>
    [Description("Error code for Speak")]
    public enum SpeakError
    {
        /// <summary>
        /// Success
        /// </summary>
        E_SUCCESS = 1,
        /// <summary>
        /// Zero means no more data, not an error. Success is positive and errors are negative.
        /// </summary>
        E_NOMOREDATA = 0,
        //ERRORS
        /// <summary>
        /// Error on speaking
        /// </summary>
        E_ERROR_SPEAKING = -1,
        E_ERROR_NOVOICE = -2,
        E_ERROR_AUDIODEVICE = -3,
        E_ERROR_ACCESS_DENIED = -4,
        E_ERROR_AUDIOERROR = -5,
        E_ERROR_INVALIDTEXT = -6,
        E_ERROR_PROCESS = -7
    }

}
