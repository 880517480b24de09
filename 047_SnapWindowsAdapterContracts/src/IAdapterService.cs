/*
 * Gathers seven API interfaces into one service contract and adds ServiceVersion and Ping.
 * IAdapterServiceCallback declares the matching Pong.
 */
using Snap.Windows.Adapter.Contracts.FAC;
using Snap.Windows.Adapter.Contracts.HardwareInfo;
using Snap.Windows.Adapter.Contracts.I110;
using Snap.Windows.Adapter.Contracts.SwiftKey;
using Snap.Windows.Adapter.Contracts.Tts.Nuance;
using Snap.Windows.Adapter.Contracts.Tts.Native;

namespace Snap.Windows.Adapter.Contracts
{
    public interface IAdapterService : 
        IHardwareInfoApi, 
        IFacApi, 
        II110FirstGenerationApi, 
        I110SecondGenerationApi, 
        ISwiftKeySdkApi,
        INuanceTtsApi,
        INativeTtsApi
    {
        string ServiceVersion();
        void Ping();
    }
}
