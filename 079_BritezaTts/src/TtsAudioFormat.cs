/*
 * Describes an audio format whose values are set once in the constructor and never change. Nothing
 * is checked, so zero, negative or mismatched values are kept as given.
 */
namespace Briteza.Tts
{
    /// <summary>
    /// A fixed audio format, e.g. (1, 24000, 16, SignedPcm) for 24 kHz 16-bit mono.
    /// </summary>
    public class TtsAudioFormat : ITtsAudioFormat
    {
        public TtsAudioFormat(int channels, int samplesPerSecond, int bitsPerSample, TtsAudioEncoding encoding)
        {
            Channels = channels;
            // The samplesPerSecond argument is exposed as SampleRate.
            SampleRate = samplesPerSecond;
            BitsPerSample = bitsPerSample;
            AudioEncoding = encoding;
        }

        public int Channels { get; }

        public int SampleRate { get; }

        public int BitsPerSample { get; }

        public TtsAudioEncoding AudioEncoding { get; }
    }
}
