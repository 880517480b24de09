/*
 * Mutable property bag for the TTS library's audio format: channels, sample rate, sample width,
 * encoding.
 */
using Briteza.Tts;

namespace Snap.Core.Tts
{
    public class AppTtsAudioFormat: ITtsAudioFormat
    {
        public int Channels { get; set; }

        public int SampleRate { get; set; }

        public int BitsPerSample { get; set; }

        public TtsAudioEncoding AudioEncoding { get; set; }
    }
}
