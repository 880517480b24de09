/*
 * Describes a voice's audio layout, used to open a streamer.
 */
namespace Briteza.Tts
{
    public interface ITtsAudioFormat
    {
        int Channels { get; }

        int SampleRate { get; }

        int BitsPerSample { get; }

        TtsAudioEncoding AudioEncoding { get; }
    }
}
