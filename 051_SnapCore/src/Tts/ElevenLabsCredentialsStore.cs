using Microsoft.Extensions.Logging;
using Snap.Core.Services;
using System;
using System.ComponentModel;
using Snap.Services.TobiiCloud;

namespace Snap.Core.Tts
{
    /// <summary>
    /// Implementation of <see cref="IElevenLabsCredentialsStore"/> which reads and writes to the
    /// platform keychain.
    /// </summary>
    internal sealed class ElevenLabsCredentialsStore : IElevenLabsCredentialsStore
    {
        public string Identifier { get; } = "eleven-labs";

        private readonly ILogger _logger;
        private readonly ICredentialsStore _credentialsStore;
        private readonly IUserService _userService;

        public ElevenLabsCredentialsStore(
            ILogger<ElevenLabsCredentialsStore> logger,
            ICredentialsStore credentialsStore,
            IUserService userService)
        {
            _logger = logger;
            _credentialsStore = credentialsStore;
            _userService = userService;

            // Subscription happens only when the user service raises property changes. Without it,
            // CredentialsChanged fires only on writes and removals, and Dispose undoes the
            // subscription.
            if (_userService is INotifyPropertyChanged notifyPropertyChanged)
            {
                notifyPropertyChanged.PropertyChanged += OnCurrentUserChanged;
            }
        }

        /// <summary>
        /// Dispose of this instance
        /// </summary>
        public void Dispose()
        {
            if (_userService is INotifyPropertyChanged notifyPropertyChanged)
            {
                notifyPropertyChanged.PropertyChanged -= OnCurrentUserChanged;
            }
        }

        /// <summary>
        /// Event raised when the stored credentials have changed.
        /// </summary>
        public event EventHandler<ElevenLabsCredentialsChangedEventArgs> CredentialsChanged;

        /// <summary>
        /// Try to read the ElevenLabs credentials saved in the keychain.
        /// </summary>
        /// <param name="credentials">Receives the credentials, if found.</param>
        /// <returns>
        /// <see langword="true"/> when credentials are found for ElevenLabs;
        /// otherwise, <see langword="false"/>.
        /// </returns>
        public bool TryReadCredentials(out Credentials credentials)
        {
            return TryReadCredentials(Identifier, out credentials);
        }

        /// <summary>
        /// Try to save the provided credentials to the keychain, associating them with the ElevenLabs service.
        /// </summary>
        /// <param name="credentials">The credentials to save.</param>
        /// <returns>
        /// <see langword="true"/> when credentials are saved successfully; otherwise, <see langword="false"/>.
        /// </returns>
        public bool TryWriteCredentials(Credentials credentials)
        {
            return TryWriteCredentials(Identifier, credentials);
        }

        /// <summary>
        /// Try to remove any credentials stored in the keychain which are marked for use with
        /// ElevenLabs.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> when credentials are removed; otherwise, <see langword="false"/>.
        /// </returns>
        public bool TryRemoveCredentials()
        {
            return TryRemoveCredentials(Identifier);
        }

        /// <summary>
        /// The key overloads raise CredentialsChanged for any key, and the event args do not say
        /// which key changed.
        /// </summary>
        public bool TryReadCredentials(string key, out Credentials credentials)
        {
            return _credentialsStore.TryReadCredentials(key, out credentials);
        }

        public bool TryWriteCredentials(string key, Credentials credentials)
        {
            var result = _credentialsStore.TryWriteCredentials(key, credentials);
            // The event fires after every write attempt, even when the store reports failure. It
            // carries the password, or "" when the credentials or the password are null.
            CredentialsChanged?.Invoke(this, new ElevenLabsCredentialsChangedEventArgs(credentials?.Password ?? string.Empty));
            return result;
        }

        public bool TryRemoveCredentials(string key)
        {
            var result = _credentialsStore.TryRemoveCredentials(key);
            // Removal always reports an empty password, whether or not anything was actually
            // removed.
            CredentialsChanged?.Invoke(this, new ElevenLabsCredentialsChangedEventArgs(string.Empty));
            return result;
        }

        private void OnCurrentUserChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a CurrentUser change triggers a re-read. The event then carries whatever is
            // stored under Identifier, or "" when nothing is found.
            if (e.PropertyName != nameof(_userService.CurrentUser))
            {
                return;
            }

            _credentialsStore.TryReadCredentials(Identifier, out var credentials);
            CredentialsChanged?.Invoke(this, new ElevenLabsCredentialsChangedEventArgs(credentials?.Password ?? string.Empty));
        }
    }
}
