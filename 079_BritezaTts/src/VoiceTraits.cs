using System;

namespace Briteza.Tts
{
    /// <summary>
    /// Flags describing how a voice is provided and used. Stored as an int next to the voice line.
    /// </summary>
    [Flags]
    public enum VoiceTraits
    {
        None = 0,
        Standard = 1,
        Online = 2,
        IsPersonal = 4,
        MultipleSpeakers = 8,
        NoTtsDownload = 16,
        Fetched = 32
    }
}
