/*
 * Lets each engine be registered with a kind, and that kind be queried later by engine id.
 */
using Briteza.Tts;

namespace Snap.Core.Tts
{
    public enum TtsEngineKind
    {
        /// <summary>
        /// Unknown is the first member, so it is the default value of TtsEngineKind.
        /// </summary>
        Unknown,
        Native,
        Welderia,
        WelderiaMov,
        Nuance,
        VoiceKeeper,
        MicrosoftNeural,
        ElevenLabs,
        AudioRecorder,
        Android,
    }

    public interface ITtsEngineRegistry
    {
        void Register(ITtsEngine engine, TtsEngineKind engineKind);

        TtsEngineKind GetEngineKind(string engineId);
    }
}
