/*
 * Registers the injected Microsoft Neural engine with the TTS engine registry under the
 * MicrosoftNeural kind whenever RegisterEngines is called.
 */
using Briteza.Tts.MicrosoftNeural;

namespace Snap.Core.Tts;

internal sealed class MicrosoftNeuralEngineRegistrar : ITtsEngineRegistrar
{
    private IMicrosoftNeuralEngine _microsoftNeuralEngine;

    public MicrosoftNeuralEngineRegistrar(IMicrosoftNeuralEngine microsoftNeuralEngine)
    {
        _microsoftNeuralEngine = microsoftNeuralEngine;
    }

    public void RegisterEngines(ITtsEngineRegistry ttsEngineRegistry)
    {
        ttsEngineRegistry.Register(_microsoftNeuralEngine, TtsEngineKind.MicrosoftNeural);
    }
}
