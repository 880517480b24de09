/*
 * Mutable property bag for the media framework's audio format interface; ToAudioFormat fills it.
 */
using Briteza.MediaFramework;

namespace Snap.Core.Tts
{
    public class AppAudioFormat : IAudioFormat
    {
        public int Channels { get; set; }

        public int SampleRate { get; set; }

        public int BitsPerSample { get; set; }

        public AudioEncoding AudioEncoding { get; set; }
    }
}
