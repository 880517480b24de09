/*
 * Async I110 second-generation contract: initialize, uninitialize and audio jack queries; unlike
 * the first generation, it has no change event.
 */
using System.Threading.Tasks;
using Briteza.CommonAccessories;

namespace Snap.Core.Services
{
    public interface ISnapI110SecondGenerationAsync
    {
        Task<bool> InitializeAsync();
        Task UninitializeAsync();
        Task<bool> IsAudioJackDeviceAsync(string deviceName);
        Task<AudioJackState> GetAudioJackStateAsync();
    }
}
