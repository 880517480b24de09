using Snap.Services.TobiiCloud;

namespace Snap.Core.Services
{
    /// <summary>
    /// Keeps credentials under a key (e.g. one per voice engine account). Each call returns false
    /// when it could not be done; a failed read leaves the credentials null.
    /// </summary>
    public interface ICredentialsStore
    {
        bool TryReadCredentials(string key, out Credentials credentials);

        bool TryWriteCredentials(string key, Credentials credentials);

        bool TryRemoveCredentials(string key);
    }
}
