/*
 * Callback contract: Pong, audio jack and FAC change notifications, and TTS read-text events. Each
 * TTS method carries a voice Guid and one AdapterReadTextEvent, the same pair the ReadTextEventDto
 * classes hold.
 */
using Snap.Windows.Adapter.Contracts.FAC;
using Snap.Windows.Adapter.Contracts.I110;
using Snap.Windows.Adapter.Contracts.Tts;
using System;

namespace Snap.Windows.Adapter.Contracts
{
    public interface IAdapterServiceCallback
    {
        void Pong();
        void I110FirstGeneration_OnAudioJackStateChanged(AdapterAudioJackState state);
        void Fac_InteractionModeChanged(AdapterInteractionMode mode);
        void Fac_WindowsControlModeChanged(AdapterWindowsControlMode mode);
        void Fac_TrackedEyeChanged(AdapterTrackedEye trackedEye);
        void NuanceTts_Voice_ReadTextEvent(Guid voiceId, AdapterReadTextEvent  eevent);
        void NativeTts_Voice_ReadTextEvent(Guid voiceId, AdapterReadTextEvent  eevent);
    }
}
