namespace Briteza.Tts
{
    /// <summary>
    /// One folder where an engine looks for voice data.
    /// </summary>
    public class VoicePath
    {
        public VoicePath(string path, VoicePathType type)
        {
            Path = path;
            Type = type;
        }

        public string Path { get; }

        public VoicePathType Type { get; }
    }
}
