/*
 * Public contract for reporting two royalty events, each returning a Task<bool>; implementations
 * must also be disposable.
 */
using System;
using System.Threading.Tasks;

namespace Briteza.Shared.RoyaltyRegistry
{
    public interface IRoyaltyRegistryProvider: IDisposable
    {
        Task<bool> ReportMicrosoftNeuralVoiceActivation(string sdkVersion, string modelName);

        Task<bool> ReportJoinInExtendedUse();
    }
}
