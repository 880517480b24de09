/*
 * Defines the four verdicts a voice check can return, and a disposable checker that judges a
 * TtsVoiceInfo and is told about ElevenLabs speech errors.
 */
using System;
using Briteza.Tts;

namespace Snap.Core.Tts
{
    public enum VoiceUsageVerdict
    {
        Allowed,
        NotLicensed,
        NotConnected,
        NotAuthorized,
    }

    public interface IVoiceUsageChecker : IDisposable
    {
        VoiceUsageVerdict Check(TtsVoiceInfo info);

        void NotifyElevenLabsSpeechError(Exception e);
    }
}
