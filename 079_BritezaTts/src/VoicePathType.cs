namespace Briteza.Tts
{
    /// <summary>
    /// Engines install into the first User path, else into the first path that is not ReadOnly.
    /// </summary>
    public enum VoicePathType
    {
        ReadOnly,
        User,
        System,
        Engine
    }
}
