using System.Threading;
using System.Threading.Tasks;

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

        /// <summary>
        /// global:: takes the Credentials type from the global namespace, not any nearer type with
        /// the same name.
        /// </summary>
        Task<CredentialsState> GetCredentialsState(global::Credentials value, CancellationToken ct);

        Task<CredentialsState> PresentCredentials(global::Credentials seed, CancellationToken ct);
    }
}
