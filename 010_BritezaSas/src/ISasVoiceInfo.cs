/*
 * Describes a voice, and engines compare descriptions through IsEquivalent.
 */
namespace Briteza.Sas
{
    public interface ISasVoiceInfo
    {
        bool IsEquivalent(ISasVoiceInfo other);
    }
}
