/*
 * Asynchronously creates a player for a device identified within the given collection.
 */
using System.Threading.Tasks;

namespace Briteza.MediaFramework
{
    public interface IAudioPlayerFactory
    {
        Task<IAudioPlayer> FactoryPlayer(IBritezaMediaFrameworkAudioOutputDeviceCollection audioDeviceCollection,
            string audioDeviceId);
    }
}
