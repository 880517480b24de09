/*
 * Describes audio data layout: channel count, sample rate, bit depth and encoding.
 */
namespace Briteza.MediaFramework
{
    public interface IAudioFormat
    {
        int Channels { get; }
        int SampleRate { get; }
        int BitsPerSample { get; }
        AudioEncoding AudioEncoding { get; }
    }
}
