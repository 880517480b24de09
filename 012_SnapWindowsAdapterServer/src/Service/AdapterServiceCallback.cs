/*
 * Implements the adapter callback contract by funnelling every callback into one delegate, with
 * the callback method's name as the event name and its argument as payload. The two read-text
 * callbacks bundle voice id and event into one anonymous object, and Pong sends a null payload.
 */
using System;
using Snap.Windows.Adapter.Contracts;
using Snap.Windows.Adapter.Contracts.FAC;
using Snap.Windows.Adapter.Contracts.I110;
using Snap.Windows.Adapter.Contracts.Tts;

namespace Snap.Windows.Adapter.Server.Service
{
    internal sealed class AdapterServiceCallback : IAdapterServiceCallback
    {
        /// <summary>
        /// Receives (event name, payload) for every callback.
        /// </summary>
        private readonly Action<string, object> _raiseEvent;

        public AdapterServiceCallback(Action<string, object> raiseEvent)
        {
            _raiseEvent = raiseEvent;
        }

        /// <summary>
        /// Because nameof supplies the event name, renaming a callback method changes the name
        /// receivers see.
        /// </summary>
        public void I110FirstGeneration_OnAudioJackStateChanged(AdapterAudioJackState state) => _raiseEvent.Invoke(nameof(this.I110FirstGeneration_OnAudioJackStateChanged), state);

        public void Fac_InteractionModeChanged(AdapterInteractionMode mode) => _raiseEvent.Invoke(nameof(this.Fac_InteractionModeChanged), mode);

        public void Fac_WindowsControlModeChanged(AdapterWindowsControlMode mode) => _raiseEvent.Invoke(nameof(this.Fac_WindowsControlModeChanged), mode);

        public void Fac_TrackedEyeChanged(AdapterTrackedEye trackedEye) => _raiseEvent.Invoke(nameof(this.Fac_TrackedEyeChanged), trackedEye);

        /// <summary>
        /// The payload is an anonymous object with properties voiceId and eevent.
        /// </summary>
        public void NuanceTts_Voice_ReadTextEvent(Guid voiceId, AdapterReadTextEvent eevent) => _raiseEvent.Invoke(nameof(this.NuanceTts_Voice_ReadTextEvent), new { voiceId, eevent });

        public void NativeTts_Voice_ReadTextEvent(Guid voiceId, AdapterReadTextEvent eevent) => _raiseEvent.Invoke(nameof(this.NativeTts_Voice_ReadTextEvent), new { voiceId, eevent });

        /// <summary>
        /// Carries no payload; only the name matters.
        /// </summary>
        public void Pong() => _raiseEvent.Invoke(nameof(this.Pong), null);
    }
}
