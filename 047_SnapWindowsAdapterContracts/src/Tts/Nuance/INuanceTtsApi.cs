/*
 * Same shape as INativeTtsApi, but for Nuance. It adds CanUninstallVoice and UninstallVoice, which
 * each take an AdapterTtsVoiceInfo and return a bool. FactoryVoice returns the Guid that Speak,
 * Halt and Dispose take.
 */
using System;
using System.Collections.Generic;

namespace Snap.Windows.Adapter.Contracts.Tts.Nuance
{
    public interface INuanceTtsApi
    {
        // Adapter<>Nuance
        List<AdapterTtsVoiceInfo> NuanceTts_Engine_GetVoices();
        bool NuanceTts_Engine_CanUninstallVoice(AdapterTtsVoiceInfo info);
        bool NuanceTts_Engine_UninstallVoice(AdapterTtsVoiceInfo info);
        Guid NuanceTts_Engine_FactoryVoice(AdapterTtsVoiceInfo info);
        void NuanceTts_Voice_Dispose(Guid voiceId);
        void NuanceTts_Voice_Halt(Guid voiceId);
        void NuanceTts_Voice_Speak(Guid voiceId, float rate, float pitch, float volume, string playbackDeviceId, string text);
    }
}
