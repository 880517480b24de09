/*
 * Pairs a voice handle with one AdapterReadTextEvent, matching the arguments of
 * NuanceTts_Voice_ReadTextEvent.
 */
using System;

namespace Snap.Windows.Adapter.Contracts.Tts.Nuance
{
    public class NuanceTts_Voice_ReadTextEventDto
    {
        public Guid VoiceId { get; set; }
        public AdapterReadTextEvent Event { get; set; }
    }
}
