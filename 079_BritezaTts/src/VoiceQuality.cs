namespace Briteza.Tts
{
    /// <summary>
    /// Quality grade an engine gives its voices.
    /// </summary>
    public enum VoiceQuality
    {
        Unknown,
        Low,
        Normal,
        High,
        Premium,
        Medium,
        Natural,
        Ultra,
    }
}
