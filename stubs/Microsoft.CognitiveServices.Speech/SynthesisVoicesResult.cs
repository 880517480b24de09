// Plain stand-in for the Microsoft.CognitiveServices.Speech client (not served here): no network, produces no audio.
using System.Collections.Generic;

namespace Microsoft.CognitiveServices.Speech
{
    public sealed class SynthesisVoicesResult
    {
        public SynthesisVoicesResult(IReadOnlyList<VoiceInfo> voices)
        {
            Voices = voices;
        }

        public IReadOnlyList<VoiceInfo> Voices { get; }
    }
}
