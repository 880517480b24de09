/*
 * Declares an account client that logs in with a username and password, lists account voices
 * asynchronously and installs one VoiceAccountData, reporting progress to a callback.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Services;

namespace Snap.Core.Tts
{
    public interface IVoiceAccountClient
    {
        string Identifier { get; }

        Task<bool> LoginAsync(string username, string password);

        Task<IReadOnlyCollection<VoiceAccountData>> GetVoicesAsync(CancellationToken ct);

        Task<bool> InstallVoiceAsync(VoiceAccountData data, IOperationProgressCallback progressHandler);
    }
}
