/*
 * Exposes second-generation I110 initialization and audio-jack queries as async methods by calling
 * the adapter service client synchronously and wrapping each result in a completed task. Unlike
 * the first generation it has no change event, and its initialize and uninitialize calls are
 * passed straight to the adapter.
 */
using System.Threading.Tasks;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Windows.Adapter.Client;
using AudioJackState = Briteza.CommonAccessories.AudioJackState;
using I110AudioJackState = Snap.Windows.Adapter.Contracts.I110.AdapterAudioJackState;

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    public class WinUiI110SecondGeneration : ISnapI110SecondGenerationAsync
    {
        private readonly IAdapterServiceClient Adapter = CoreIoc.Provider.Resolve<IAdapterServiceClient>();

        public Task<bool> InitializeAsync()
        {
            // The adapter's boolean result is passed back unchanged.
            return Task.FromResult(Adapter.I110SecondGeneration_Initialize());
        }

        public Task UninitializeAsync()
        {
            Adapter.I110SecondGeneration_Uninitialize();
            return Task.CompletedTask;
        }

        public Task<bool> IsAudioJackDeviceAsync(string deviceName)
        {
            return Task.FromResult(Adapter.I110SecondGeneration_IsAudioJackDevice(deviceName));
        }

        public Task<AudioJackState> GetAudioJackStateAsync()
        {
            return Task.FromResult(ToAudioJackState(Adapter.I110SecondGeneration_GetAudioJackState()));

            static AudioJackState ToAudioJackState(I110AudioJackState state)
            {
                // Same mapping as the first generation: Plugged becomes Connected, Unplugged
                // becomes Disconnected, and anything else becomes Unknown.
                return state switch
                {
                    I110AudioJackState.Plugged => AudioJackState.Connected,
                    I110AudioJackState.Unplugged => AudioJackState.Disconnected,
                    _ => AudioJackState.Unknown,
                };
            }
        }
    }
}
