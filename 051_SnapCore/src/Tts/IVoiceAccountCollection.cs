/*
 * Offers the same listing and install operations as IVoiceAccountClient, but it has no login step
 * and no Identifier.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Services;
using Briteza.Tts.ElevenLabs;

namespace Snap.Core.Tts
{
    public interface IVoiceAccountCollection
    {
        Task<IReadOnlyCollection<VoiceAccountData>> GetVoicesAsync(CancellationToken ct);

        Task<bool> InstallVoiceAsync(VoiceAccountData voiceData, IOperationProgressCallback progressHandler);
    }
}
