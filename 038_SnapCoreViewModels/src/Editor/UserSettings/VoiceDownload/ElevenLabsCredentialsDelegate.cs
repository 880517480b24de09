/*
 * Gives a caller ElevenLabs credential state through IElevenLabsCredentialsDelegate.
 * GetCredentialsState checks the stored key against the engine without any UI. PresentCredentials
 * shows the API key dialog and turns its Result into a CredentialsState. Both share the store and
 * engine with the dialog, so a key saved or removed there is what later checks see. A key counts
 * as logged in when its scopes are valid for TTS, or when the token quota is used up (limit above
 * zero and count at or over it).
 */
using Microsoft.Extensions.Logging;

using Snap.Core.Locale;
using Snap.Core.Tts;
using Snap.Core.ViewModels.Common;

using Briteza.Tts.ElevenLabs;

using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Snap.Services.TobiiCloud;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload
{
    internal sealed class ElevenLabsCredentialsDelegate : IElevenLabsCredentialsDelegate
    {
        private readonly IElevenLabsCredentialsStore _credentialsStore;
        private readonly IDialogPresenter _dialogPresenter;
        private readonly IElevenLabsEngine _engine;
        private readonly ILogger<ElevenLabsCredentialsDelegate> _logger;

        /// <summary>
        /// Returns true for every instance.
        /// </summary>
        public bool LogoutOnError => true;

        public ElevenLabsCredentialsDelegate(IElevenLabsEngine engine,
            IElevenLabsCredentialsStore credentialsStore,
            IDialogPresenter dialogPresenter,
            ILogger<ElevenLabsCredentialsDelegate> logger)
        {
            _logger = logger;
            _engine = engine;
            _credentialsStore = credentialsStore;
            _dialogPresenter = dialogPresenter;
        }

        /// <summary>
        /// Checks run in this order: stored key, User scope, user info, then TTS scope or exhausted
        /// quota. Example: without TTS scope, a limit of 10000 with a count of 10000 gives
        /// LoggedIn, while a limit of 0 gives an invalid-key Error.
        /// </summary>
        public async Task<CredentialsState> GetCredentialsState(Credentials value, CancellationToken ct)
        {
            // With no stored entry or a blank password, the method returns LoggedOut without any
            // network call.
            if (!_credentialsStore.TryReadCredentials(out var storedCredentials) || string.IsNullOrWhiteSpace(storedCredentials.Password))
                return new CredentialsState { Status = CredentialsStatus.LoggedOut };

            try
            {
                var scopes = await _engine.ValidateApiKeyAsync(ct);
                // Without the User scope the user info below cannot be read, so the key is
                // reported as invalid.
                if (!scopes.HasFlag(ElevenLabsApiScopes.User))
                    return new CredentialsState { Status = CredentialsStatus.Error, ErrorMessage = Strings.ElevenLabsInvalidApiKey };

                //only able to do this test if the api key has the include userread scope
                var userinfo = await _engine.GetUserInfoAsync(ct);
                // A null user info means logged out, not an error.
                if (userinfo == null)
                    return new CredentialsState { Status = CredentialsStatus.LoggedOut };

                var credentials = new Credentials
                {
                    Username = userinfo.Name,
                    Password = storedCredentials.Password,
                    TokenCount = userinfo.TokenCount,
                    TokenLimit = userinfo.TokenLimit
                };

                //this is needed becasue we were able to fetch user info (only can be done with the given scope)
                if (scopes.IsValidForTts())
                    return new CredentialsState { Credentials = credentials, Status = CredentialsStatus.LoggedIn };

                if (userinfo.TokenLimit > 0 && userinfo.TokenCount >= userinfo.TokenLimit)
                    return new CredentialsState { Credentials = credentials, Status = CredentialsStatus.LoggedIn };

                return new CredentialsState { Status = CredentialsStatus.Error, ErrorMessage = Strings.ElevenLabsInvalidApiKey };
            }
            catch (HttpRequestException e) when (e.StatusCode == HttpStatusCode.Unauthorized)
            {
                _logger.LogWarning(e, "Failed to get ElevenLabs credentials state.");
                return new CredentialsState { Status = CredentialsStatus.Error, ErrorMessage = Strings.ElevenLabsInvalidApiKey };
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, "Failed to get ElevenLabs credentials state.");
                return new CredentialsState { Status = CredentialsStatus.Error, ErrorMessage = Strings.ElevenLabsUnknownError };
            }
        }

        public async Task<CredentialsState> PresentCredentials(Credentials seed, CancellationToken ct)
        {
            // The completion source turns the dialog's result callback into an awaitable task.
            // TrySetResult ignores any later Close calls.
            var tcs = new TaskCompletionSource<ModalResult>();
            var dialogView = new ElevenLabsApiKeyDialogViewModel(result => tcs.TrySetResult(result), _engine, _credentialsStore, ct);
            _dialogPresenter.ShowDialog(new StandardDialogInfo(dialogView));
            // Completes on any close path: the action button, Cancel, or cancellation of ct, which
            // the dialog registers itself.
            await tcs.Task;
            _dialogPresenter.CloseDialog(dialogView);

            // The returned credentials are built from the key left in the dialog, which is empty
            // after logout or when validation failed.
            seed = new Credentials
            {
                Password = dialogView.ApiKey
            };
            if (!string.IsNullOrEmpty(dialogView.ApiKey))
            {
                // If user info fails, name and token counts fall back to empty and zero instead of
                // failing the whole call.
                try
                {
                    var userinfo = await _engine.GetUserInfoAsync(ct);
                    seed.Username = userinfo.Name;
                    seed.TokenCount = userinfo.TokenCount;
                    seed.TokenLimit = userinfo.TokenLimit;
                }
                catch (Exception)
                {
                    seed.Username = "";
                    seed.TokenCount = 0;
                    seed.TokenLimit = 0;
                }
            }

            // None (closed with no validation or logout) validates again through the engine, and
            // that call can throw. Authorized maps to LoggedIn and Unauthorized to LoggedOut. Any
            // other result, such as Offline, maps to Error.
            return new CredentialsState
            {
                Status = dialogView.Result switch
                {
                    ElevenLabsApiKeyValidationResultResult.None => IsLoggedIn(await _engine.ValidateApiKeyAsync(ct), seed)
                        ? CredentialsStatus.LoggedIn
                        : CredentialsStatus.LoggedOut,
                    ElevenLabsApiKeyValidationResultResult.Authorized => CredentialsStatus.LoggedIn,
                    ElevenLabsApiKeyValidationResultResult.Unauthorized => CredentialsStatus.LoggedOut,
                    _ => CredentialsStatus.Error
                },
                Credentials = seed
            };
        }

        /// <summary>
        /// Uses the same rule as GetCredentialsState. Example: without TTS scope, TokenLimit 500
        /// and TokenCount 500 return true, and TokenLimit 0 returns false.
        /// </summary>
        private bool IsLoggedIn(ElevenLabsApiScopes scopes, Credentials credentials)
        {
            //this is needed because we were able to fetch user info (only can be done with the given scope)
            if (scopes.IsValidForTts())
                return true;

            return credentials.TokenLimit > 0 && credentials.TokenCount >= credentials.TokenLimit;
        }
    }
}
