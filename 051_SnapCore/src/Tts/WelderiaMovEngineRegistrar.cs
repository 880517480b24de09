using Briteza.Tts;
using Briteza.Tts.Welderia;

namespace Snap.Core.Tts
{
    internal sealed class WelderiaMovEngineRegistrar : ITtsEngineRegistrar
    {
        private IWelderiaMovEngine _welderiaMovEngine;

        public WelderiaMovEngineRegistrar(IWelderiaMovEngine welderiaMovEngine)
        {
            _welderiaMovEngine = welderiaMovEngine;
        }

        /// <summary>
        /// Registers the MOV filtered engine under its own kind, even though it shares the
        /// underlying engine with the standard Welderia registration.
        /// </summary>
        public void RegisterEngines(ITtsEngineRegistry ttsEngineRegistry)
        {
            ttsEngineRegistry.Register(_welderiaMovEngine, TtsEngineKind.WelderiaMov);
        }
    }
}
