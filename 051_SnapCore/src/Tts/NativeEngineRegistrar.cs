/*
 * Registers each injected native engine with the TTS engine registry under the Native kind. An
 * empty sequence registers nothing.
 */
using System.Collections.Generic;
using Briteza.Tts;

namespace Snap.Core.Tts;

internal sealed class NativeEngineRegistrar : ITtsEngineRegistrar
{
    private IEnumerable<INativeEngine> _nativeEngines;

    public NativeEngineRegistrar(IEnumerable<INativeEngine> nativeEngines)
    {
        _nativeEngines = nativeEngines;
    }

    public void RegisterEngines(ITtsEngineRegistry ttsEngineRegistry)
    {
        foreach (var nativeEngine in _nativeEngines)
        {
            ttsEngineRegistry.Register(nativeEngine, TtsEngineKind.Native);
        }
    }
}
