using Briteza.Tts;
using Briteza.Tts.Welderia;

namespace Snap.Core.Tts
{
    internal sealed class WelderiaEngineRegistrar : ITtsEngineRegistrar
    {
        private IWelderiaEngine _welderiaEngine;

        public WelderiaEngineRegistrar(IWelderiaEngine welderiaEngine)
        {
            _welderiaEngine = welderiaEngine;
        }

        /// <summary>
        /// Registers the standard, non-MOV filtered engine under the Welderia kind.
        /// </summary>
        public void RegisterEngines(ITtsEngineRegistry ttsEngineRegistry)
        {
            ttsEngineRegistry.Register(_welderiaEngine, TtsEngineKind.Welderia);
        }
    }
}
