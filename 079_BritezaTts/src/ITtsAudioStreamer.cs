using System;

namespace Briteza.Tts
{
    /// <summary>
    /// Plays audio pulled from a delegate on an output device.
    /// </summary>
    public interface ITtsAudioStreamer : IDisposable
    {
        void Stream(ITtsAudioStreamDelegate dataProvider);

        /// <summary>
        /// Calls callback with tag when playback reaches mark, measured from the start of the stream.
        /// </summary>
        void AddTimelineMarker(TimeSpan mark, Action<object> callback, object tag = null);
    }
}
