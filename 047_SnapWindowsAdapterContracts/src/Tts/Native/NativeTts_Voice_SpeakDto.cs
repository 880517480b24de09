/*
 * Carries the six arguments of NativeTts_Voice_Speak: voice handle, float rate, pitch and volume,
 * playback device id and text.
 */
using System;

namespace Snap.Windows.Adapter.Contracts.Tts.Native
{
    public class NativeTts_Voice_SpeakDto
    {
        public Guid VoiceId { get; set; }
        public float Rate { get; set; }
        public float Pitch { get; set; }
        public float Volume { get; set; }
        public string PlaybackDeviceId { get; set; }
        public string Text { get; set; }
    }
}
