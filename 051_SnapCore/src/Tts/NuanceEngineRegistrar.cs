/*
 * Registers the injected Nuance engine with the TTS engine registry under the Nuance kind.
 */
using Briteza.Tts.Nuance;

namespace Snap.Core.Tts;

internal sealed class NuanceEngineRegistrar : ITtsEngineRegistrar
{
    private INuanceEngine _nuanceEngine;

    public NuanceEngineRegistrar(INuanceEngine nuanceEngine)
    {
        _nuanceEngine = nuanceEngine;
    }

    public void RegisterEngines(ITtsEngineRegistry ttsEngineRegistry)
    {
        ttsEngineRegistry.Register(_nuanceEngine, TtsEngineKind.Nuance);
    }
}
