/*
 * Drives a modal dialog where the user enters, validates or removes an ElevenLabs API key. The
 * constructor reads any stored key and calls Refresh, which sets the single action button to log
 * out (key present, field read-only) or to validate (no key). Validation first writes the key to
 * the credentials store and then asks the engine for its scopes. If the key is valid for TTS the
 * dialog closes with Ok; otherwise the stored key is removed again and an error is shown. Logout
 * clears the key and the store, waits, and closes. Result records the outcome so the owner can
 * read it after the result action fires.
 */
using Microsoft.Extensions.Logging;

using MvvmCross.Commands;

using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.MixPanel;
using Snap.Core.Tts;
using Snap.Core.ViewModels.Common;

using Briteza.Tts.ElevenLabs;

using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Snap.Services.TobiiCloud;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload
{
    public sealed class ElevenLabsApiKeyDialogViewModel : ModalViewModel, ILocalizable, IDisposable
    {
        /// <summary>
        /// Both services are resolved from the container when the fields initialize, so the
        /// container must already be set up before this view model is constructed.
        /// </summary>
        private readonly ILogger<ElevenLabsApiKeyDialogViewModel> Logger = CoreIoc.Provider.Resolve<ILogger<ElevenLabsApiKeyDialogViewModel>>();
        private readonly IMixPanelService _mixPanelService = CoreIoc.Provider.Resolve<IMixPanelService>();
        private readonly IElevenLabsCredentialsStore _credentialsStore;
        private readonly IElevenLabsEngine _engine;

        private string _apiKey;
        private bool _working;
        private bool _isReadOnly;
        private ElevenLabsApiKeyValidationResultResult _result;
        private string _titleLabel;
        private string _cancelText;
        private string _errorText;
        private string _apiKeyLabel;
        private string _actionText;
        private IMvxCommand _actionCommand;

        /// <summary>
        /// resultAction receives the ModalResult passed to Close. The engine and the store are the
        /// same instances the caller uses afterwards, so key changes made here are visible to the
        /// caller.
        /// </summary>
        public ElevenLabsApiKeyDialogViewModel(Action<ModalResult> resultAction, IElevenLabsEngine engine, IElevenLabsCredentialsStore credentialsStore, CancellationToken cancellationToken) : base(resultAction)
        {
            _engine = engine;
            _credentialsStore = credentialsStore;

            // If the caller's token is cancelled, the dialog closes as Cancel, and the result
            // action still fires.
            cancellationToken.Register(() => Close(ModalResult.Cancel));

            // Localize sets the title and cancel labels. ActionText is left to Refresh below,
            // because it depends on whether a key is stored.
            Localize();

            _credentialsStore.TryReadCredentials(out var credentials);
            // A missing credentials object and an empty password are both treated as no key.
            if (!string.IsNullOrEmpty(credentials?.Password))
            {
                ApiKey = credentials.Password;
                // A stored non-empty key is taken as valid without calling the engine, so the
                // dialog opens in logout mode with the field locked.
                Refresh(true);
            }
            else
            {
                ApiKey = "";
                Refresh(false);
            }
        }

        public bool Working
        {
            get => _working;
            private set
            {
                if (_working == value) return;
                _working = value;
                RaisePropertyChanged(() => Working);
            }
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            private set
            {
                if (_isReadOnly == value) return;
                _isReadOnly = value;
                RaisePropertyChanged(() => IsReadOnly);
            }
        }

        public ElevenLabsApiKeyValidationResultResult Result
        {
            get => _result;
            private set
            {
                if (_result == value) return;
                _result = value;
                RaisePropertyChanged(() => Result);
            }
        }

        public string TitleLabel
        {
            get => _titleLabel;
            private set
            {
                if (string.Equals(_titleLabel, value, StringComparison.Ordinal)) return;
                _titleLabel = value;
                RaisePropertyChanged(() => TitleLabel);
            }
        }

        public string CancelText
        {
            get => _cancelText;
            private set
            {
                if (string.Equals(_cancelText, value, StringComparison.Ordinal)) return;
                _cancelText = value;
                RaisePropertyChanged(() => CancelText);
            }
        }

        public string ErrorText
        {
            get => _errorText;
            private set
            {
                if (string.Equals(_errorText, value, StringComparison.Ordinal)) return;
                _errorText = value;
                RaisePropertyChanged(() => ErrorText);
            }
        }

        public string ApiKeyLabel
        {
            get => _apiKeyLabel;
            private set
            {
                if (string.Equals(_apiKeyLabel, value, StringComparison.Ordinal)) return;
                _apiKeyLabel = value;
                RaisePropertyChanged(() => ApiKeyLabel);
            }
        }

        public string ActionText
        {
            get => _actionText;
            private set
            {
                if (string.Equals(_actionText, value, StringComparison.Ordinal)) return;
                _actionText = value;
                RaisePropertyChanged(() => ActionText);
            }
        }

        /// <summary>
        /// Setting the key re-raises the command properties and CanExecuteChanged on ActionCommand.
        /// Typing the first character into an empty field therefore enables the button, and
        /// clearing the field disables it again.
        /// </summary>
        public string ApiKey
        {
            get => _apiKey;
            set
            {
                if (string.Equals(_apiKey, value, StringComparison.Ordinal)) return;
                _apiKey = value;

                RaisePropertyChanged(() => ValidateCommand);
                RaisePropertyChanged(() => InvalidateCommand);
                RaisePropertyChanged(() => ApiKey);
                ActionCommand?.RaiseCanExecuteChanged();
            }
        }

        public IMvxCommand ActionCommand
        {
            get => _actionCommand;
            private set
            {
                if (_actionCommand == value) return;
                _actionCommand = value;
                RaisePropertyChanged(() => ActionCommand);
            }
        }

        /// <summary>
        /// Closes without touching the store or Result, so Result keeps whatever value it had
        /// before.
        /// </summary>
        public IMvxCommand CancelCommand => Commands.Get(() => Close(ModalResult.Cancel));

        /// <summary>
        /// Both commands use HasKey as their can-execute check, so neither action can run while the
        /// key is empty.
        /// </summary>
        private IMvxCommand ValidateCommand
        {
            get { return AsyncCommands.Get(DoValidate, HasKey, "ValidateCommand"); }
        }

        private IMvxCommand InvalidateCommand
        {
            get { return AsyncCommands.Get(DoInvalidate, HasKey, "InvalidateCommand"); }
        }

        public void Dispose()
        {

        }

        public void Localize()
        {
            TitleLabel = Strings.ElevenLabsManageApiKeyTitle;
            CancelText = Strings.GenericCancel;
            ApiKeyLabel = Strings.GenericApiKey;
            ErrorText = "";
        }

        /// <summary>
        /// Check provided api key
        /// </summary>
        private async Task DoValidate()
        {
            // The field is locked before the request so the key cannot change while it is being
            // checked.
            Working = true;
            IsReadOnly = true;
            ErrorText = "";
            // The key is stored before the engine call, and every path except success removes it
            // again. The store therefore keeps only a key that passed validation.
            _credentialsStore.TryWriteCredentials(new Credentials {Username = string.Empty, Password = ApiKey});
            try
            {
                var scopes = await _engine.ValidateApiKeyAsync();
                // On success the dialog closes at once; Working is reset after Close returns.
                if (scopes.IsValidForTts())
                {
                    _mixPanelService.TrackElevenLabsLogin(Logger, true);
                    Result = ElevenLabsApiKeyValidationResultResult.Authorized;
                    Close(ModalResult.Ok);
                }
                else
                {
                    _mixPanelService.TrackElevenLabsLogin(Logger, false);
                    _credentialsStore.TryRemoveCredentials();
                    Result = ElevenLabsApiKeyValidationResultResult.Unauthorized;
                    IsReadOnly = false;
                    ErrorText = Strings.ElevenLabsInvalidApiKey;
                }
            }
            catch (Exception e)
            {
                _credentialsStore.TryRemoveCredentials();
                // Only a SocketException wrapped as the InnerException shows the offline text, and
                // any other failure shows the unknown-error text. Result is Offline in both cases,
                // and the owner maps that value to an error.
                ErrorText = e.InnerException is SocketException
                    ? Strings.ElevenLabsOffline
                    : Strings.ElevenLabsUnknownError;
                Result = ElevenLabsApiKeyValidationResultResult.Offline;

                IsReadOnly = false;
            }

            // Reached on every path, because the catch handles all exceptions.
            Working = false;
        }

        /// <summary>
        /// Log out of ElevenLabs
        /// </summary>
        private async Task DoInvalidate()
        {
            Working = true;
            IsReadOnly = true;

            // Clearing the key also makes HasKey false, which disables this command during the
            // delay.
            ApiKey = "";
            ErrorText = "";
            _credentialsStore.TryRemoveCredentials();

            await Task.Delay(800); // otherwise, refresh on api key call still returns an invalid api key (lag in api it seems)
            Working = false;

            // Once the delay ends, the logout is tracked and Result is set to Unauthorized.
            // Refresh(false) puts the dialog back in validate mode before it closes with Ok.
            _mixPanelService.TrackElevenLabsLogout(Logger);
            Result = ElevenLabsApiKeyValidationResultResult.Unauthorized;
            Refresh(false);
            Close(ModalResult.Ok);
        }

        /// <summary>
        /// Reads the backing field, so it reflects ApiKey exactly, including whitespace-only keys,
        /// which count as present.
        /// </summary>
        private bool HasKey()
        {
            return !string.IsNullOrEmpty(_apiKey);
        }

        /// <summary>
        /// Only switches the mode; it does not check the key. true gives logout text, a read-only
        /// field and InvalidateCommand; false gives validate text, an editable field and
        /// ValidateCommand.
        /// </summary>
        private void Refresh(bool validKey)
        {
            if (validKey)
            {
                ActionText = Strings.Logout;
                IsReadOnly = true;
                ActionCommand = InvalidateCommand;
            }
            else
            {
                ActionText = Strings.GenericValidate;
                IsReadOnly = false;
                ActionCommand = ValidateCommand;
            }
        }
    }
}
