/*
 * Reads, writes and removes credentials through the user service's current user; each call returns
 * false when the service or the current user is null.
 */
using Snap.Core.Services;
using Snap.Services.TobiiCloud;

namespace Snap.Core.Common
{
    public class SnapCredentialsStore : ICredentialsStore
    {
        private readonly IUserService _userService;

        public SnapCredentialsStore(IUserService userService)
        {
            _userService = userService;
        }

        public bool TryReadCredentials(string key, out Credentials credentials)
        {
            // Assigned first so that the out value is null when the call short-circuits.
            credentials = null;
            return _userService?.CurrentUser?.TryReadCredentials(key, out credentials) ?? false;
        }

        public bool TryWriteCredentials(string key, Credentials credentials)
        {
            return _userService?.CurrentUser?.TryWriteCredentials(key, credentials) ?? false;
        }

        public bool TryRemoveCredentials(string key)
        {
            return _userService?.CurrentUser?.TryRemoveCredentials(key) ?? false;
        }
    }
}
