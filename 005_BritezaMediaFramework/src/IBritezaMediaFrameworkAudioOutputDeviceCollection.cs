/*
 * Looks up output devices asynchronously by identifier and supplies a listener for device arrival
 * and removal.
 */
using System.Threading.Tasks;

namespace Briteza.MediaFramework
{
    public interface IBritezaMediaFrameworkAudioOutputDeviceCollection
    {
        Task<IBritezaMediaFrameworkAudioOutputDevice> TryGetDevice(string identifier);
        IBritezaMediaFrameworkAudioOutputDeviceListener GetDeviceListener();
    }
}
