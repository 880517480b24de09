/*
 * Output fed from a pull source that can fire callbacks at timeline positions.
 */
using System;

namespace Briteza.MediaFramework
{
    public interface IAudioStreamer : IAudioOutput
    {
        void Stream(IAudioStreamDelegate ddelegate);
        void AddTimelineMarker(TimeSpan mark, Action<object> callback, object tag);
    }
}
