// Stand-in for the Google account sign-in (a cloud sign-in service, not rebuilt here): no account is ever authorized.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Snap.Core.GoogleAuthorization
{
    /// <summary>
    /// The user's Google account authorization, kept under the user's folder. This stand-in never
    /// obtains a grant: every scope reads as not authorized and a request grants nothing.
    /// </summary>
    public sealed class GoogleAuthorizer : INotifyPropertyChanged, IDisposable
    {
        private readonly HashSet<GoogleAuthScope> _authorizedScopes = new HashSet<GoogleAuthScope>();
        private string _googleAccountEmail;

        public GoogleAuthorizer(string userFolderPath)
        {
            UserFolderPath = userFolderPath;
            HttpClient = new HttpClient();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised with the scopes now granted whenever they change.
        /// </summary>
        public event EventHandler<IEnumerable<GoogleAuthScope>> AuthorizedScopesChanged;

        public string UserFolderPath { get; }

        /// <summary>
        /// The client that sends requests on behalf of the account.
        /// </summary>
        public HttpClient HttpClient { get; }

        /// <summary>
        /// The e-mail of the signed-in account, null while none is.
        /// </summary>
        public string GoogleAccountEmail
        {
            get => _googleAccountEmail;
            private set
            {
                if (_googleAccountEmail == value) return;
                _googleAccountEmail = value;
                OnPropertyChanged();
            }
        }

        public Task<bool> GetIsAuthorized(GoogleAuthScope scope)
        {
            return Task.FromResult(_authorizedScopes.Contains(scope));
        }

        public Task<bool> GetIsAuthorized(IEnumerable<GoogleAuthScope> scopes)
        {
            return Task.FromResult(scopes.All(_authorizedScopes.Contains));
        }

        /// <summary>
        /// Asks the user to grant the scopes; returns whether they are all granted afterwards.
        /// </summary>
        public Task<bool> RequestAuthorization(IEnumerable<GoogleAuthScope> scopes)
        {
            return GetIsAuthorized(scopes);
        }

        /// <summary>
        /// Makes sure the access token for the scope is valid; false when the scope is not granted.
        /// </summary>
        public Task<bool> RefreshTokenIfNecessary(GoogleAuthScope scope)
        {
            return GetIsAuthorized(scope);
        }

        public Task SignOutAsync()
        {
            if (_authorizedScopes.Count > 0)
            {
                _authorizedScopes.Clear();
                AuthorizedScopesChanged?.Invoke(this, Enumerable.Empty<GoogleAuthScope>());
            }

            GoogleAccountEmail = null;
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            HttpClient.Dispose();
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
