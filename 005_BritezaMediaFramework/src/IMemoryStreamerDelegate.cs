/*
 * Receiver of memory-streamed audio: it gets a frame provider for each stream and all timeline
 * markers, and it holds volume and mute.
 */
using System;

namespace Briteza.MediaFramework
{
    public interface IMemoryStreamerDelegate : IAudioVolumeController
    {
        void AudioStreamAvailable(IMemoryStreamDataProvider dataProvider);
        void TimelineMarkerAvailable(TimeSpan mark, Action<object> callback, object tag);
    }
}
