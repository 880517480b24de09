/*
 * First-generation audio jack contract: a device id check and a state read.
 */
namespace Snap.Windows.Adapter.Contracts.I110
{
    public interface II110FirstGenerationApi
    {
        bool I110FirstGeneration_IsAudioJackDevice(string deviceId);
        AdapterAudioJackState I110FirstGeneration_GetAudioJackState();
    }
}
