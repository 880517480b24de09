/*
 * Token kinds for the audio engine, each carrying one source (a file path, raw bytes or a streamer
 * delegate) plus the shared device id and optional volume.
 */
using System;

namespace Briteza.Sas
{
    public abstract class AudioToken : ISasToken
    {
        public string PlaybackDeviceId { get; set; }
        public float? Volume { get; set; }
    }
    
    public class AudioFileToken : AudioToken
    {
        public string AudioFile { get; set; }
        
    }

    public class AudioDataToken : AudioToken
    {
        public byte[] AudioData { get; set; }
    }

    public class AudioStreamToken : AudioToken
    {
        public ISasAudioStreamerDelegate Delegate { get; set; }
    }
}
