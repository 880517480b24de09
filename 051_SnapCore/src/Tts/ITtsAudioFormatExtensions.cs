/*
 * Converts a TTS audio format into a media framework format. Channels, sample rate and bits per
 * sample are copied unchanged and the encoding enum is mapped; the streamer factory calls this
 * before opening a device.
 */
using Briteza.MediaFramework;
using Briteza.Tts;

namespace Snap.Core.Tts
{
    public static class ITtsAudioFormatExtensions
    {
        public static IAudioFormat ToAudioFormat(this ITtsAudioFormat source)
        {
            // A new object each call; the source is not kept.
            return new AppAudioFormat
            {
                Channels = source.Channels,
                SampleRate = source.SampleRate,
                BitsPerSample = source.BitsPerSample,
                AudioEncoding = ToAudioEncoding(source.AudioEncoding)
            };
        }

        private static AudioEncoding ToAudioEncoding(TtsAudioEncoding audioEncoding)
        {
            switch (audioEncoding)
            {
                // Pcm maps to PcmInt16 whatever BitsPerSample holds; the width is copied
                // separately and not checked against the encoding.
                case TtsAudioEncoding.Pcm:
                    return AudioEncoding.PcmInt16;
                case TtsAudioEncoding.FloatPcm:
                    return AudioEncoding.PcmFloat32;
                case TtsAudioEncoding.UnsignedInteger:
                    return AudioEncoding.UnsignedInteger;
                // Little-endian signed input becomes plain PcmInt16, so the byte order is not
                // carried into the result.
                case TtsAudioEncoding.SignedIntegerLittleEndian:
                    return AudioEncoding.PcmInt16;
                // Any other TTS encoding maps to Unknown instead of throwing.
                default:
                    return AudioEncoding.Unknown;
            }
        }
    }
}
