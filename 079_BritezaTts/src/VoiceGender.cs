namespace Briteza.Tts
{
    /// <summary>
    /// Gender of a voice. Unknown is the default of a new TtsVoiceInfo.
    /// </summary>
    public enum VoiceGender
    {
        Unknown,
        Female,
        Male,
        Neutral
    }
}
