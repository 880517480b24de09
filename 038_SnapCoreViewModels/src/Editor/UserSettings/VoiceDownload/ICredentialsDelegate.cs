/*
 * Declares a three-state login status and a delegate that checks given Credentials or presents a
 * seed for entry, each returning a CredentialsState asynchronously and honouring cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Snap.Services.TobiiCloud;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload
{
    public enum CredentialsStatus
    {
        LoggedIn,
        LoggedOut,
        Error,
    }

    public interface ICredentialsDelegate
    {
        bool LogoutOnError { get; }

        Task<CredentialsState> GetCredentialsState(Credentials value, CancellationToken ct);

        Task<CredentialsState> PresentCredentials(Credentials seed, CancellationToken ct);
    }
}
