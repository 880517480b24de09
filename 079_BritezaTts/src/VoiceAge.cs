namespace Briteza.Tts
{
    /// <summary>
    /// Age group of a voice. Unknown is the default of a new TtsVoiceInfo.
    /// </summary>
    public enum VoiceAge
    {
        Unknown,
        Child,
        Teen,
        Adult,
        Senior,
        Twenties,
        Thirties,
        SixtyPlus,
    }
}
