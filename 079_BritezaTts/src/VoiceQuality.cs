namespace Briteza.Tts
{
    /// <summary>
    /// Quality grade an engine gives its voices. AutomaticWithCorpusRules is the grade the voice
    /// banking engine gives its voices, Natural where the window program lists them; Computer is
    /// the online engine's grade for its generated voices.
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
        Computer,
        AutomaticWithCorpusRules = Natural,
    }
}
