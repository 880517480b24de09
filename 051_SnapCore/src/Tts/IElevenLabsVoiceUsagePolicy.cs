/*
 * Declares a parameterless check that returns a VoiceUsageVerdict such as NotConnected.
 */
namespace Snap.Core.Tts
{
    public interface IElevenLabsVoiceUsagePolicy
    {
        VoiceUsageVerdict Check();
    }
}
