namespace Briteza.MediaFramework.WindowsCommon;

using System.Threading.Tasks;
using Briteza.MediaFramework;

public class WrtAudioStreamFactory : IAudioStreamerFactory
{
    /// <summary>
    /// The streamer is built synchronously, so the returned task is already complete.
    /// </summary>
    public Task<IAudioStreamer> FactoryStreamer(IBritezaMediaFrameworkAudioOutputDeviceCollection audioDeviceCollection, string audioDeviceId, IAudioFormat audioFormat)
    {
        return Task.FromResult((IAudioStreamer)new WrtAudioStreamer(audioDeviceCollection, audioDeviceId, audioFormat));
    }
}
