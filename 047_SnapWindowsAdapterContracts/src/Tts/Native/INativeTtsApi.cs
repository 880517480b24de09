/*
 * Native TTS contract. GetVoices lists voice infos, FactoryVoice turns one into a Guid handle, and
 * Speak, Halt and Dispose take that handle.
 */
using System;
using System.Collections.Generic;

namespace Snap.Windows.Adapter.Contracts.Tts.Native
{
    public interface INativeTtsApi
    {
        // Adapter<>Native
        List<AdapterTtsVoiceInfo> NativeTts_Engine_GetVoices();
        Guid NativeTts_Engine_FactoryVoice(AdapterTtsVoiceInfo info);
        void NativeTts_Voice_Dispose(Guid voiceId);
        void NativeTts_Voice_Halt(Guid voiceId);
        void NativeTts_Voice_Speak(Guid voiceId, float rate, float pitch, float volume, string playbackDeviceId, string text);
    }
}
