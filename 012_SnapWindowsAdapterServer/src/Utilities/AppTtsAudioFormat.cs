/*
 * Provides settable format holders for the media-framework and TTS audio interfaces, plus an
 * extension that copies a TTS format into a new media-framework format field by field, translating
 * only the encoding enum.
 */
using Briteza.MediaFramework;
using Briteza.Tts;

namespace Snap.Windows.Adapter.Server.Utilities
{
    public class AppAudioFormat : IAudioFormat
    {
        public int Channels { get; set; }

        public int SampleRate { get; set; }

        public int BitsPerSample { get; set; }

        public AudioEncoding AudioEncoding { get; set; }
    }

    public class AppTtsAudioFormat : ITtsAudioFormat
    {
        public int Channels { get; set; }

        public int SampleRate { get; set; }

        public int BitsPerSample { get; set; }

        public TtsAudioEncoding AudioEncoding { get; set; }
    }

    public static class ITtsAudioFormatExtensions
    {
        /// <summary>
        /// source must not be null because its properties are read directly; the result is a new
        /// object, so later changes to source do not reach it.
        /// </summary>
        public static IAudioFormat ToAudioFormat(this ITtsAudioFormat source)
        {
            return new AppAudioFormat
            {
                Channels = source.Channels,
                SampleRate = source.SampleRate,
                BitsPerSample = source.BitsPerSample,
                AudioEncoding = ToAudioEncoding(source.AudioEncoding)
            };
        }

        /// <summary>
        /// Example: FloatPcm with BitsPerSample 32 yields PcmFloat32 with BitsPerSample still 32.
        /// </summary>
        private static AudioEncoding ToAudioEncoding(TtsAudioEncoding audioEncoding)
        {
            switch (audioEncoding)
            {
                // Integer PCM is reported as 16-bit; BitsPerSample carries the actual depth.
                case TtsAudioEncoding.Pcm:
                    return AudioEncoding.PcmInt16;
                case TtsAudioEncoding.FloatPcm:
                    return AudioEncoding.PcmFloat32;
                // Any other encoding becomes Unknown rather than throwing.
                default:
                    return AudioEncoding.Unknown;
            }
        }
    }
}
