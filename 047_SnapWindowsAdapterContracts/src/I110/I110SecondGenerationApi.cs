/*
 * Second-generation audio jack contract. Unlike the first generation, it adds Initialize, which
 * returns a bool, and Uninitialize.
 */
namespace Snap.Windows.Adapter.Contracts.I110
{
    public interface I110SecondGenerationApi
    {
        // I110 Second Generation
        bool I110SecondGeneration_Initialize();
        void I110SecondGeneration_Uninitialize();
        bool I110SecondGeneration_IsAudioJackDevice(string deviceId);
        AdapterAudioJackState I110SecondGeneration_GetAudioJackState();
    }
}
