/*
 * Lets a component add its engines to an ITtsEngineRegistry that it is handed.
 */
namespace Snap.Core.Tts
{
    public interface ITtsEngineRegistrar
    {
        void RegisterEngines(ITtsEngineRegistry ttsEngineRegistry);
    }
}
