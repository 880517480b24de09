/*
 * Reports audio jack state for a first-generation I110 device, on request or through a change
 * event.
 */
using System;
using System.Threading.Tasks;
using Briteza.CommonAccessories;

namespace Snap.Core.Services
{
    public interface ISnapI110FirstGenerationAsync
    {
        event EventHandler<AudioJackState> OnAudioJackStateChanged;
        Task<bool> IsAudioJackDeviceAsync(string deviceName);
        Task<AudioJackState> GetAudioJackStateAsync();
    }
}
