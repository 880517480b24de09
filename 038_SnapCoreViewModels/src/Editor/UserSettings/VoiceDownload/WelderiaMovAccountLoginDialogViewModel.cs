/*
 * Backs a modal dialog for signing in to or out of a WelderiaMov account. The constructor sets the
 * mode: seed credentials open it in logout mode with read-only fields, and no seed opens it in
 * login mode. Refresh moves ActionCommand, ActionText and TitleLabel between the LoginCommand and
 * LogoutCommand forms. DoLogin and DoLogout set Result and close with ModalResult.Ok, while
 * CancelCommand or the constructor's token close with ModalResult.Cancel and leave Result
 * unchanged. After the close callback fires, a caller can read Result, Username and Password.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.MixPanel;
using Snap.Core.Tts;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Services.TobiiCloud;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;

public class WelderiaMovAccountLoginDialogViewModel : ModalViewModel, ILocalizable, IDisposable
{
    /// <summary>
    /// The caller's permission to link; CanLinkToWelderia also requires that the dialog is not
    /// logged in.
    /// </summary>
    private readonly bool _canLinkToWelderia;
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<WelderiaMovAccountLoginDialogViewModel>>();
    private readonly IMixPanelService _mixPanelService = CoreIoc.Provider.Resolve<IMixPanelService>();
    private string _password;

    private string _username;
    private bool _isReadOnly;
    private bool _isLoggedIn;
    private bool _isWorking;
    private string _titleLabel;
    private string _usernameText;
    private string _passwordText;
    private string _forgotPasswordText;
    private string _noAccountText;
    private string _createAccountText;
    private string _cancelText;
    private string _errorText;
    private WelderiaMovAccountLoginResult? _result;
    private string _actionLabel;
    private IMvxCommand _actionCommand;

    public WelderiaMovAccountLoginDialogViewModel(Action<ModalResult> resultAction, bool canLinkToWelderia, Credentials seed, CancellationToken ct) : base(resultAction)
    {
        _canLinkToWelderia = canLinkToWelderia;

        // Cancelling the token closes the dialog as cancelled; a token that is already cancelled
        // runs this at once, before Localize and the field setup.
        ct.Register(() => Close(ModalResult.Cancel));

        Localize();

        // Seed credentials are taken as already signed in and are not checked here, so the dialog
        // opens in logout mode.
        if(seed is not null)
        {
            Username = seed.Username;
            Password = seed.Password;
            Refresh(true);
        }
        else
        {
            Username = "";
            Password = "";
            Refresh(false);
        }
    }

    public bool CanLinkToWelderia => _canLinkToWelderia && !IsLoggedIn;

    public bool IsReadOnly
    {
        get => _isReadOnly;
        private set
        {
            if(_isReadOnly == value)
            {
                return;
            }

            _isReadOnly = value;
            RaisePropertyChanged(() => IsReadOnly);
        }
    }

    public bool IsLoggedIn
    {
        get => _isLoggedIn;
        private set
        {
            if(_isLoggedIn == value)
            {
                return;
            }

            _isLoggedIn = value;
            // CanLinkToWelderia depends on IsLoggedIn, so it must be raised here as well.
            RaisePropertyChanged(() => CanLinkToWelderia);
            RaisePropertyChanged(() => IsLoggedIn);
        }
    }

    public bool Working
    {
        get => _isWorking;
        private set
        {
            if(_isWorking == value)
            {
                return;
            }

            _isWorking = value;
            RaisePropertyChanged(() => Working);
        }
    }

    public string TitleLabel
    {
        get => _titleLabel;
        private set
        {
            if(string.Equals(_titleLabel, value))
            {
                return;
            }

            _titleLabel = value;
            RaisePropertyChanged(() => TitleLabel);
        }
    }

    public string UsernameText
    {
        get => _usernameText;
        private set
        {
            if(string.Equals(_usernameText, value))
            {
                return;
            }

            _usernameText = value;
            RaisePropertyChanged(() => UsernameText);
        }
    }

    public string PasswordText

    {
        get => _passwordText;
        private set
        {
            if(string.Equals(_passwordText, value))
            {
                return;
            }

            _passwordText = value;
            RaisePropertyChanged(() => PasswordText);
        }
    }

    public string ForgotPasswordText
    {
        get => _forgotPasswordText;
        private set
        {
            if(string.Equals(_forgotPasswordText, value))
            {
                return;
            }

            _forgotPasswordText = value;
            RaisePropertyChanged(() => ForgotPasswordText);
        }
    }

    public string NoAccountText
    {
        get => _noAccountText;
        private set
        {
            if(string.Equals(_noAccountText, value))
            {
                return;
            }

            _noAccountText = value;
            RaisePropertyChanged(() => NoAccountText);
        }
    }

    public string CreateAccountText
    {
        get => _createAccountText;
        private set
        {
            if(string.Equals(_createAccountText, value))
            {
                return;
            }

            _createAccountText = value;
            RaisePropertyChanged(() => CreateAccountText);
        }
    }

    public string CancelText
    {
        get => _cancelText;
        private set
        {
            if(string.Equals(_cancelText, value))
            {
                return;
            }

            _cancelText = value;
            RaisePropertyChanged(() => CancelText);
        }
    }

    public string ErrorText
    {
        get => _errorText;
        private set
        {
            if(string.Equals(_errorText, value))
            {
                return;
            }

            _errorText = value;
            RaisePropertyChanged(() => ErrorText);
        }
    }

    public WelderiaMovAccountLoginResult? Result
    {
        get => _result;
        private set
        {
            if(_result == value)
            {
                return;
            }

            _result = value;
            RaisePropertyChanged(() => Result);
        }
    }

    public string Username
    {
        get => _username;
        set
        {
            if(string.Equals(_username, value))
            {
                return;
            }

            _username = value;
            // Raising LoginCommand and LogoutCommand lets bindings fetch the commands again;
            // LoginCommand's can-execute is re-queried because HasCredentials reads this field.
            RaisePropertyChanged(() => LoginCommand);
            RaisePropertyChanged(() => LogoutCommand);
            RaisePropertyChanged(() => Username);
            LoginCommand.RaiseCanExecuteChanged();
        }
    }

    public string Password
    {
        get => _password;
        set
        {
            if(string.Equals(_password, value))
            {
                return;
            }

            _password = value;
            // Same notifications as for Username, since HasCredentials reads both fields.
            RaisePropertyChanged(() => LoginCommand);
            RaisePropertyChanged(() => LogoutCommand);
            RaisePropertyChanged(() => Password);
            LoginCommand.RaiseCanExecuteChanged();
        }
    }

    public string ActionText
    {
        get => _actionLabel;
        private set
        {
            if(string.Equals(_actionLabel, value))
            {
                return;
            }

            _actionLabel = value;
            RaisePropertyChanged(() => ActionText);
        }
    }

    public IMvxCommand ActionCommand
    {
        get => _actionCommand;
        private set
        {
            if(Equals(_actionCommand, value))
            {
                return;
            }

            _actionCommand = value;
            RaisePropertyChanged(() => ActionCommand);
        }
    }

    public IMvxCommand CancelCommand
    {
        // Closes as cancelled without touching Result, so the caller sees whatever Result held
        // before.
        get { return Commands.Get(() => Close(ModalResult.Cancel)); }
    }

    public IMvxCommand RegisterCommand
    {
        get { return Commands.Get(DoRegister); }
    }

    public IMvxCommand ForgotPasswordCommand
    {
        get { return Commands.Get(DoForgotPassword); }
    }

    private IMvxCommand LoginCommand
    {
        // Login and logout are both enabled only while HasCredentials holds.
        get { return AsyncCommands.Get(DoLogin, HasCredentials); }
    }

    private IMvxCommand LogoutCommand
    {
        get { return AsyncCommands.Get(DoLogout, HasCredentials); }
    }

    /// <summary>
    /// Only suppresses finalization; no other cleanup is done.
    /// </summary>
    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }

    public void Localize()
    {
        UsernameText = Strings.GenericUsername;
        PasswordText = Strings.PasswordTitle;

        ForgotPasswordText = Strings.ForgotPasswordTitle;
        NoAccountText = Strings.NoAccount;
        CreateAccountText = Strings.CreateAccountTitle;
        CancelText = Strings.GenericCancel;
        // Re-localizing also clears any error on display; TitleLabel and ActionText are set by
        // Refresh, not here.
        ErrorText = "";
    }

    /// <summary>
    /// Switches every mode-dependent property together, so title, read-only state, action command
    /// and action text always agree with IsLoggedIn.
    /// </summary>
    private void Refresh(bool loggedIn)
    {
        if(loggedIn)
        {
            TitleLabel = Strings.WelderiaMovLogoutTitle;
            IsReadOnly = true;
            IsLoggedIn = true;

            ActionCommand = LogoutCommand;
            ActionText = Strings.Logout;
        }
        else
        {
            TitleLabel = Strings.WelderiaMovLoginTitle;
            IsReadOnly = false;
            IsLoggedIn = false;
            ActionCommand = LoginCommand;
            ActionText = Strings.Login;
        }
    }

    private async Task DoLogin()
    {
        Working = true;
        // Locks the fields and clears any old error while the login request is in flight.
        IsReadOnly = true;
        ErrorText = "";

        var welderiaService = CoreIoc.Provider.Resolve<IWelderiaMovClient>();
        var loginResult = await welderiaService.TryLoginAsync(Username, Password);

        // Refresh runs before the outcome is inspected, so after a failure the dialog is back in
        // login mode with LoginCommand as its action.
        Refresh(loggedIn: loginResult.Success);
        Working = false;

        _mixPanelService.TrackWelderiaMovLogin(_logger, loginResult.Success);

        if(loginResult.Success)
        {
            Result = WelderiaMovAccountLoginResult.LoggedIn;
            // Result is set before Close, so the close callback's consumer sees LoggedIn.
            Close(ModalResult.Ok);
        }
        else
        {
            // Failure unlocks the fields, shows the exception's message or a generic one, and
            // clears the password, which disables login until a new password is typed.
            IsReadOnly = false;
            ErrorText = loginResult.Exception?.Message ?? Strings.WelderiaMovUnknownError;
            Password = "";
        }
    }

    private bool HasCredentials()
    {
        // Both fields need a non-whitespace character: "user1" with "  " gives false.
        return !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Password);
    }

    private async Task DoLogout()
    {
        Working = true;
        IsReadOnly = true;
        // Clearing the fields leaves Username and Password empty for anything that reads them
        // after the dialog closes.
        Username = "";
        Password = "";

        ErrorText = "";

        // A fixed 800 ms pause with Working set; no service call is made during logout.
        await Task.Delay(800);

        Working = false;
        _mixPanelService.TrackWelderiaMovLogout(_logger);
        // Result is set before Close, so the close callback's consumer sees LoggedOut.
        Result = WelderiaMovAccountLoginResult.LoggedOut;
        Refresh(loggedIn: false);
        Close(ModalResult.Ok);
    }

    private void DoRegister()
    {
        LaunchWelderiaMovWebsite();
    }

    private void DoForgotPassword()
    {
        LaunchWelderiaMovWebsite();
    }

    /// <summary>
    /// Registration and password recovery both open the same static account page; FireAndForget
    /// does not await the launch and is given the logger.
    /// </summary>
    private void LaunchWelderiaMovWebsite()
    {
        var snapApplication = CoreIoc.Provider.Resolve<SnapApplication>();

        snapApplication.LaunchStaticUri(SnapStaticUri.WelderiaMovAccount).FireAndForget(_logger);
    }
}
