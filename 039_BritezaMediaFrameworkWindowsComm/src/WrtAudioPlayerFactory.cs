/*
 * Creates a WrtAudioPlayer for the given device collection and device id, returned as an already
 * completed task.
 */
namespace Briteza.MediaFramework.WindowsCommon;

using System.Threading.Tasks;
using Briteza.MediaFramework;

public class WrtAudioPlayerFactory : IAudioPlayerFactory
{
    public Task<IAudioPlayer> FactoryPlayer(IBritezaMediaFrameworkAudioOutputDeviceCollection audioOutputDeviceCollection, string audioDeviceId)
    {
        return Task.FromResult((IAudioPlayer)new WrtAudioPlayer(audioOutputDeviceCollection, audioDeviceId));
    }
}
