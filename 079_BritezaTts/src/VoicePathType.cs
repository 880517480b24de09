namespace Briteza.Tts
{
    /// <summary>
    /// Engines install into the first User path, else into the first path that is not ReadOnly.
    /// Install and InstallReadOnly are the same two kinds as an engine names them.
    /// </summary>
    public enum VoicePathType
    {
        ReadOnly,
        User,
        System,
        Engine,
        Install = User,
        InstallReadOnly = ReadOnly
    }
}
