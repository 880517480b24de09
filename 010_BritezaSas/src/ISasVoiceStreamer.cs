namespace Briteza.Sas
{
    /// <summary>
    /// Marks an external audio streamer a SpeechToken can speak through instead of a playback
    /// device; ISasVoice implementations cast it to their own streamer type.
    /// </summary>
    public interface ISasVoiceStreamer
    {
    }
}
