/*
 * Adapts first-generation I110 audio-jack queries and change notifications from the adapter
 * service client to the app's async interface, converting the adapter's jack state to the shared
 * AudioJackState. Queries call the adapter synchronously and return completed tasks. The public
 * event stays subscribed to the adapter event only while it has at least one handler. Each adapter
 * notification is raised again on the main thread through the dispatcher.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Windows.Adapter.Client;
using AudioJackState = Briteza.CommonAccessories.AudioJackState;
using I110AudioJackState = Snap.Windows.Adapter.Contracts.I110.AdapterAudioJackState;

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    public class WinUiI110FirstGeneration : ISnapI110FirstGenerationAsync
    {
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<WinUiI110FirstGeneration>>();
        private readonly IAdapterServiceClient Adapter = CoreIoc.Provider.Resolve<IAdapterServiceClient>();
        private readonly Snap.Core.IMainThreadAsyncDispatcher Dispatcher = CoreIoc.Provider.Resolve<Snap.Core.IMainThreadAsyncDispatcher>();

        public Task<bool> IsAudioJackDeviceAsync(string deviceName)
        {
            return Task.FromResult(Adapter.I110FirstGeneration_IsAudioJackDevice(deviceName));
        }

        public Task<AudioJackState> GetAudioJackStateAsync()
        {
            return Task.FromResult(ToAudioJackState(Adapter.I110FirstGeneration_GetAudioJackState()));
        }

        private event EventHandler<AudioJackState> _onAudioJackStateChanged;
        public event EventHandler<AudioJackState> OnAudioJackStateChanged
        {
            add
            {
                // Checked before adding, so the adapter subscription is made only once, for the
                // first handler.
                var isFirst = _onAudioJackStateChanged == null;
                _onAudioJackStateChanged += value;
                if (isFirst)
                {
                    Adapter.I110FirstGeneration_AudioJackStateChanged += OnAdapterAudioJackStateChanged;
                }
            }
            remove
            {
                _onAudioJackStateChanged -= value;
                // After the last handler is removed the adapter subscription is dropped, so no
                // notifications are dispatched when nobody is listening.
                if (_onAudioJackStateChanged == null)
                {
                    Adapter.I110FirstGeneration_AudioJackStateChanged -= OnAdapterAudioJackStateChanged;
                }
            }
        }

        private void OnAdapterAudioJackStateChanged(object sender, I110AudioJackState state)
        {
            Dispatcher.ExecuteOnMainThreadAsync(() =>
            {
                // The handler list is read when the dispatched action runs, so a handler removed
                // before then is not called.
                _onAudioJackStateChanged?.Invoke(this, ToAudioJackState(state));
            }, true).FireAndForget(_logger);
        }

        private static AudioJackState ToAudioJackState(I110AudioJackState state)
        {
            // Any adapter state other than Plugged or Unplugged maps to Unknown.
            return state switch
            {
                I110AudioJackState.Plugged => AudioJackState.Connected,
                I110AudioJackState.Unplugged => AudioJackState.Disconnected,
                _ => AudioJackState.Unknown,
            };
        }
    }
}
