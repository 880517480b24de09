// Plain stand-in for the Microsoft.CognitiveServices.Speech client (not served here): no network, produces no audio.
namespace Microsoft.CognitiveServices.Speech
{
    public enum SynthesisVoiceGender
    {
        Unknown,
        Female,
        Male
    }
}
