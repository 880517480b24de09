// Plain stand-in for the Microsoft.CognitiveServices.Speech client (not served here): no network, produces no audio.
namespace Microsoft.CognitiveServices.Speech
{
    public sealed class VoiceInfo
    {
        public string Name { get; set; }

        public SynthesisVoiceGender Gender { get; set; }

        public string VoicePath { get; set; }
    }
}
