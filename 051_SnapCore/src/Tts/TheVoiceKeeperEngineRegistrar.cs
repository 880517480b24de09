/*
 * Registers the injected TheVoiceKeeper engine under the VoiceKeeper kind whenever a TTS engine
 * registry asks this registrar for its engines.
 */
using Briteza.Tts;
using Briteza.Tts.TheVoiceKeeper;

namespace Snap.Core.Tts
{
    internal sealed class TheVoiceKeeperEngineRegistrar : ITtsEngineRegistrar
    {
        private ITheVoiceKeeperEngine _theVoiceKeeperEngine;

        public TheVoiceKeeperEngineRegistrar(ITheVoiceKeeperEngine theVoiceKeeperEngine)
        {
            _theVoiceKeeperEngine = theVoiceKeeperEngine;
        }

        public void RegisterEngines(ITtsEngineRegistry ttsEngineRegistry)
        {
            ttsEngineRegistry.Register(_theVoiceKeeperEngine, TtsEngineKind.VoiceKeeper);
        }
    }
}
