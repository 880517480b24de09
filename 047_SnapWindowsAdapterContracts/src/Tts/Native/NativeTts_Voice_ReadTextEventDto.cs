/*
 * Pairs a voice handle with one AdapterReadTextEvent, matching the arguments of
 * NativeTts_Voice_ReadTextEvent.
 */
using System;

namespace Snap.Windows.Adapter.Contracts.Tts.Native
{
    public class NativeTts_Voice_ReadTextEventDto
    {
        public Guid VoiceId { get; set; }
        public AdapterReadTextEvent Event { get; set; }
    }
}
