/*
 * Asynchronously creates a streamer for a device from the collection, using the given audio
 * format.
 */
using System.Threading.Tasks;

namespace Briteza.MediaFramework
{
    public interface IAudioStreamerFactory
    {
        Task<IAudioStreamer> FactoryStreamer(IBritezaMediaFrameworkAudioOutputDeviceCollection audioDeviceCollection,
            string audioDeviceId, IAudioFormat audioFormat);
    }
}
