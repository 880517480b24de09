/*
 * Audio jack contracts: one exposes the current state as a property; the other raises a change
 * event, tests a device name, and fetches the state asynchronously.
 */
using System;
using System.Threading.Tasks;
using Snap.Core.ViewModels;
using Briteza.CommonAccessories;
using Windows.ApplicationModel;
using Windows.Devices.Enumeration;

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    public interface ISnapAudioJackStateProvider
    {
        AudioJackState AudioJackState { get; }
    }

    public interface ISnapAudioJackProviderAsync
	{
		event EventHandler<AudioJackState> OnAudioJackStateChanged;
		Task<bool> IsAudioJackDeviceAsync(string deviceName);
		Task<AudioJackState> GetAudioJackStateAsync();
	}
}
