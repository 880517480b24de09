/*
 * Immutable sample rate, bit depth and channel count, with a shared Invalid value built from -1 in
 * every field.
 */
namespace Snap.Core.Services
{
    public struct AudioFormatInfo
    {
        public static AudioFormatInfo Invalid { get; } = new AudioFormatInfo(-1, -1, -1);

        public AudioFormatInfo(int sampleRate, int bitsPerSample, int channels)
        {
            SampleRate = sampleRate;
            BitsPerSample = bitsPerSample;
            Channels = channels;
        }

        public int BitsPerSample { get; }
        public int Channels { get; }
        public int SampleRate { get; }

        /// <summary>
        /// Any one negative field makes the format invalid, so (44100, 16, -1) counts as invalid
        /// just like Invalid itself.
        /// </summary>
        public bool IsInvalid() {
            return SampleRate < 0 || BitsPerSample < 0 || Channels < 0;
        }
    }
}
