using System;

namespace Briteza.Tts
{
    /// <summary>
    /// Flags describing how a voice is provided and used. Stored as an int next to the voice line.
    /// Standard is the trait the online engine gives its voices; Online and IsOnline are its
    /// names where the core and the voice picker read it.
    /// </summary>
    [Flags]
    public enum VoiceTraits
    {
        None = 0,
        Standard = 1,
        IsPersonal = 4,
        MultipleSpeakers = 8,
        NoTtsDownload = 16,
        Fetched = 32,
        Online = Standard,
        IsOnline = Standard
    }
}
