/*
 * Holds the ElevenLabs engine passed to the constructor and adds it to a TTS engine registry under
 * the ElevenLabs kind when RegisterEngines is called.
 */
using Briteza.Tts;
using Briteza.Tts.ElevenLabs;

namespace Snap.Core.Tts
{
    internal sealed class ElevenLabsEngineRegistrar : ITtsEngineRegistrar
    {
        private IElevenLabsEngine _elevenLabsEngine;

        public ElevenLabsEngineRegistrar(IElevenLabsEngine elevenLabsEngine)
        {
            _elevenLabsEngine = elevenLabsEngine;
        }

        public void RegisterEngines(ITtsEngineRegistry ttsEngineRegistry)
        {
            // Each call registers the same stored instance again, because no new engine is created
            // here.
            ttsEngineRegistry.Register(_elevenLabsEngine, TtsEngineKind.ElevenLabs);
        }
    }
}
