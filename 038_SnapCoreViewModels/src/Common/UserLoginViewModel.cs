/*
 * Drives a sign-in panel with three modes (Login, Register and ForgotPassword), each of which runs
 * an account call with the entered email and password. When a user object is supplied, the calls
 * go through that user; otherwise they go to the resolved API client. PrimaryCommand and
 * PrimaryCommandText follow Mode, so a view can bind one button to whichever action the current
 * mode needs. Every service call goes through PrepareForServiceCall and ServiceCallFinished, which
 * create and clear the shared cancellation source. That source both marks a call as in flight and
 * blocks the navigation commands. A successful login or registration sets LoginToken, which passes
 * the new token to the owner's callback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;
using Microsoft.Extensions.Logging;

namespace Snap.Core.ViewModels.Common;

/// <summary>
/// Construction runs Init before InitializeToken, so commands, localized text and the primary
/// command exist before a starting token fills in the email and password.
/// </summary>
public class UserLoginViewModel : SnapViewModelBase, IDisposable, ILocalizable
{
    /// <summary>
    /// Both services are resolved on first use through the lazy properties below and cached in
    /// static fields, so every instance shares them.
    /// </summary>
    private static AppLauncherService _appLauncher;
    private static SnapApplication _snapApplication;

    /// <summary>
    /// Decides whether the "no account" link switches to Register mode or opens an external page
    /// instead; it also picks the link's text in Localize.
    /// </summary>
    private readonly bool _allowInAppRegistration;
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<SnapApplication>>();

    /// <summary>
    /// Used only when no user was given; in that case login, account creation and password reset go
    /// straight to this client.
    /// </summary>
    private readonly QuadaDorApi _quadaDorApi = CoreIoc.Provider.Resolve<QuadaDorApi>();
    /// <summary>
    /// Async and sync command stores; the command properties fetch their commands from these by
    /// name on each read.
    /// </summary>
    private AsyncCommandDictionary _asyncCommands;
    private CommandDictionary _commands;

    private string _confirmPassword;
    /// <summary>
    /// Non-null exactly while a service call is in flight. The can-execute checks of the login,
    /// register and navigation commands read this to disable themselves, and the Do methods return
    /// early on it to block a second call.
    /// </summary>
    private CancellationTokenSource _cts;
    private string _emailAddress;
    private QuadaDorLoginToken _loginToken;
    private LoginMode _mode;
    /// <summary>
    /// Called with every new token value that the LoginToken setter accepts, including null after a
    /// failed call or a logout.
    /// </summary>
    private Action<QuadaDorLoginToken> _onLoginChanged;
    private string _password;
    /// <summary>
    /// When null, the Do methods call the API client directly and build the token from the returned
    /// login info.
    /// </summary>
    private IUser _user;

    public UserLoginViewModel(
        IUser user,
        Action<QuadaDorLoginToken> onLoginChanged,
        bool allowInAppRegistration = true,
        bool readonlyLogin = false,
        QuadaDorLoginToken initialToken = null)
    {
        _allowInAppRegistration = allowInAppRegistration;
        IsReadOnlyLogin = readonlyLogin;
        Init(user, onLoginChanged);
        InitializeToken(initialToken);
    }

    public UserLoginViewModel(
        Action<QuadaDorLoginToken> onLoginChanged,
        bool allowInAppRegistration = true,
        bool readonlyLogin = false,
        QuadaDorLoginToken initialToken = null)
        : this(null, onLoginChanged, allowInAppRegistration, readonlyLogin, initialToken)
    {
    }

    private static AppLauncherService AppLauncher => _appLauncher ??= CoreIoc.Provider.Resolve<AppLauncherService>();
    private static SnapApplication SnapApplication => _snapApplication ??= CoreIoc.Provider.Resolve<SnapApplication>();

    /// <summary>
    /// The properties below store their values through the field keyword and raise a change
    /// notification only when the value actually differs.
    /// </summary>
    public IMvxCommand PrimaryCommand
    {
        get => field;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => PrimaryCommand);
        }
    }

    public string PrimaryCommandText
    {
        get => field;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => PrimaryCommandText);
        }
    }

    public bool ShowSpinner
    {
        get => field;
        private set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => ShowSpinner);
        }
    }

    public string EmailText
    {
        get => field;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => EmailText);
        }
    }

    /// <summary>
    /// Unlike most text properties, this one and ErrorText have public setters, so owners can post
    /// their own messages.
    /// </summary>
    public string InformationText
    {
        get => field;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => InformationText);
        }
    }

    public string ErrorText
    {
        get => field;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => ErrorText);
        }
    }

    public bool EmailBoxEnabled
    {
        get => field;
        private set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => EmailBoxEnabled);
        }
    }

    /// <summary>
    /// Switching mode first cancels any in-flight call, then clears both messages and swaps the
    /// primary command. For example, going from Login to Register while a login runs cancels its
    /// token, and DoLogin later skips showing its error because the mode is no longer Login.
    /// </summary>
    public LoginMode Mode
    {
        get => _mode;
        set
        {
            if (_mode == value)
            {
                return;
            }

            CancelLogin();
            _mode = value;
            RaisePropertyChanged(() => Mode);
            InformationText = null;
            ErrorText = null;
            UpdatePrimaryCommandAndText();
        }
    }

    /// <summary>
    /// Fixed at construction; when true, the email box stays disabled even when the rest of the UI
    /// is enabled.
    /// </summary>
    public bool IsReadOnlyLogin { get; }

    /// <summary>
    /// Besides notifying for the address itself, a change re-runs the can-execute checks of the
    /// login, register and reset commands, since all three depend on the email.
    /// </summary>
    public string EmailAddress
    {
        get => _emailAddress;
        set
        {
            if (string.Equals(_emailAddress, value, StringComparison.Ordinal))
            {
                return;
            }

            _emailAddress = value;
            RaisePropertyChanged(() => LoginCommand);
            RaisePropertyChanged(() => RegisterCommand);
            RaisePropertyChanged(() => CreateNewPasswordCommand);
            RaisePropertyChanged(() => EmailAddress);
            LoginCommand.RaiseCanExecuteChanged();
            CreateNewPasswordCommand.RaiseCanExecuteChanged();
            RegisterCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Editing the password clears any earlier message and re-checks the login and register
    /// commands; the reset command does not use the password.
    /// </summary>
    public string Password
    {
        get => _password;
        set
        {
            if (string.Equals(_password, value, StringComparison.Ordinal))
            {
                return;
            }

            _password = value;
            RaisePropertyChanged(() => LoginCommand);
            RaisePropertyChanged(() => RegisterCommand);
            RaisePropertyChanged(() => Password);
            InformationText = null;
            ErrorText = null;
            LoginCommand.RaiseCanExecuteChanged();
            RegisterCommand.RaiseCanExecuteChanged();
        }
    }

    public string PasswordText
    {
        get => field;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => PasswordText);
        }
    }

    public string ConfirmPasswordText
    {
        get => field;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => ConfirmPasswordText);
        }
    }

    public bool PasswordBoxEnabled
    {
        get => field;
        private set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => PasswordBoxEnabled);
        }
    }

    /// <summary>
    /// This one and the other mode-switch and logout commands are enabled only when no call is in
    /// flight.
    /// </summary>
    public IMvxCommand LoginModeCommand =>
        _commands.Get(DoLoginModeCommand, () => _cts == null, nameof(LoginModeCommand));

    public string LoginTitleText
    {
        get => field;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => LoginTitleText);
        }
    }

    public string LoginText
    {
        get => field;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => LoginText);
        }
    }

    public string UsernameOrEmailText
    {
        get => field;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => UsernameOrEmailText);
        }
    }

    public string ForgotPasswordText
    {
        get => field;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => ForgotPasswordText);
        }
    }

    public string CreateAccountText
    {
        get => field;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => CreateAccountText);
        }
    }

    public string NoAccountText
    {
        get => field;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => NoAccountText);
        }
    }

    public string PasswordSentText
    {
        get => field;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => PasswordSentText);
        }
    }

    /// <summary>
    /// Enabled only when no call is running and both email and password are non-empty.
    /// </summary>
    public IMvxCommand LoginCommand => _asyncCommands.Get(DoLogin, CanLogin, nameof(LoginCommand));

    public IMvxCommand RegisterModeCommand =>
        _commands.Get(DoRegisterMode, () => _cts == null, nameof(RegisterModeCommand));

    public IMvxCommand ForgotPasswordModeCommand => _commands.Get(DoForgotPasswordMode, () => _cts == null,
        nameof(ForgotPasswordModeCommand));

    public IMvxCommand LogoutCommand => _commands.Get(DoLogout, () => _cts == null, nameof(LogoutCommand));

    /// <summary>
    /// Assigning the same token again does nothing; any other value notifies bindings and then runs
    /// the owner's callback.
    /// </summary>
    public QuadaDorLoginToken LoginToken
    {
        get => _loginToken;
        private set
        {
            if (Equals(_loginToken, value))
            {
                return;
            }

            _loginToken = value;
            RaisePropertyChanged(() => LoginToken);
            _onLoginChanged(_loginToken);
        }
    }

    public string RegisterTitleText
    {
        get => field;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => RegisterTitleText);
        }
    }

    public string RegisterText
    {
        get => field;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => RegisterText);
        }
    }

    public string HaveAccountText
    {
        get => field;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => HaveAccountText);
        }
    }

    public string SignInText
    {
        get => field;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => SignInText);
        }
    }

    /// <summary>
    /// Needs a valid email, both password fields and no call in flight; whether the two passwords
    /// match is checked only when it runs.
    /// </summary>
    public IMvxCommand RegisterCommand => _asyncCommands.Get(DoRegister, CanRegister, nameof(RegisterCommand));

    public string ConfirmPassword
    {
        get => _confirmPassword;
        set
        {
            if (string.Equals(_confirmPassword, value, StringComparison.Ordinal))
            {
                return;
            }

            _confirmPassword = value;
            RaisePropertyChanged(() => RegisterCommand);
            RaisePropertyChanged(() => ConfirmPassword);
            InformationText = null;
            ErrorText = null;
            LoginCommand.RaiseCanExecuteChanged();
            RegisterCommand.RaiseCanExecuteChanged();
        }
    }

    public string ForgotPasswordTitleText
    {
        get => field;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => ForgotPasswordTitleText);
        }
    }

    public string SendText
    {
        get => field;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => SendText);
        }
    }

    public string HavePasswordText
    {
        get => field;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => HavePasswordText);
        }
    }

    /// <summary>
    /// Its can-execute check looks only at the email format.
    /// </summary>
    public IMvxCommand CreateNewPasswordCommand =>
        _asyncCommands.Get(DoCreateNewPassword, CanCreateNewPassword, nameof(CreateNewPasswordCommand));

    /// <summary>
    /// Standard dispose pattern; disposing cancels and releases any pending call's token source.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Called from Init during construction and can be called again to refresh all labels after a
    /// language change. It does not refresh PrimaryCommandText, which keeps its earlier value until
    /// the mode changes.
    /// </summary>
    public virtual void Localize()
    {
        EmailText = Strings.EmailTitle;
        UsernameOrEmailText = Strings.EmailTitle;
        PasswordText = Strings.PasswordTitle;
        ConfirmPasswordText = Strings.ConfirmPassword;

        LoginTitleText = Strings.MyTbdLogin;
        LoginText = Strings.Login;
        ForgotPasswordText = Strings.ForgotPasswordTitle;
        // Example: with in-app registration off, the link text reads as manage-account, and
        // DoRegisterMode opens a page instead of switching mode.
        NoAccountText = _allowInAppRegistration ? Strings.NoAccount : Strings.ManageAccount;
        CreateAccountText = _allowInAppRegistration ? Strings.CreateAccountTitle : Strings.MyTobiiPeltemexLink;

        RegisterTitleText = Strings.NewMyTbdAccount;
        RegisterText = Strings.Create;
        HaveAccountText = Strings.ExistingAccount;
        SignInText = Strings.SignInTitle;

        ForgotPasswordTitleText = Strings.SendNewPasswordTitle;
        SendText = Strings.Send;
        HavePasswordText = Strings.HavePassword;
        PasswordSentText = Strings.PasswordSent2;
    }

    /// <summary>
    /// Raised with true just before a service call and with false just after it, for owners that
    /// block other UI meanwhile.
    /// </summary>
    public event ServiceCallInProgressHandler ServiceCallInProgress;

    /// <summary>
    /// Setting Mode first cancels any running call; clearing LoginToken last sends null to the
    /// owner's callback.
    /// </summary>
    public virtual void Clear()
    {
        Mode = LoginMode.Login;
        EmailAddress = null;
        Password = null;
        ConfirmPassword = null;
        LoginToken = null;
    }

    /// <summary>
    /// Cancelling makes the pending call stop; nulling the field re-enables the commands that test
    /// for a null source.
    /// </summary>
    public void CancelLogin()
    {
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;
    }

    /// <summary>
    /// With false, it creates the source that the Do methods pass to the service; with true, it
    /// releases that source. In both cases it then updates the inputs, the spinner and every
    /// command gated on the source.
    /// </summary>
    public void UpdateUIAndHandleCts(bool enableNavigationUI)
    {
        if (enableNavigationUI)
        {
            _cts?.Dispose();
            _cts = null;
        }
        else
        {
            // Any earlier source is replaced without being disposed; the Do methods avoid this by
            // returning early while one exists.
            _cts = new CancellationTokenSource();
        }

        EnableNavigationUI(enableNavigationUI);
        ShowSpinner = ShouldShowSpinner(enableNavigationUI);
        // CreateNewPasswordCommand is not refreshed here, since its check does not depend on the
        // source.
        RegisterCommand.RaiseCanExecuteChanged();
        RegisterModeCommand.RaiseCanExecuteChanged();
        LoginCommand.RaiseCanExecuteChanged();
        LoginModeCommand.RaiseCanExecuteChanged();
        ForgotPasswordModeCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// The finalizer path (disposing false) does nothing here.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            CancelLogin();
        }
    }

    /// <summary>
    /// Two routes: with no user, the API login result is turned into a token that also keeps the
    /// password; with a user, that user returns the token directly. In both routes a failure leaves
    /// the token null and keeps the error message for display.
    /// </summary>
    protected virtual async Task DoLogin()
    {
        // A second invocation while a call runs is ignored.
        if (_cts != null)
        {
            return;
        }

        PrepareForServiceCall();
        string errorMessage = null;
        QuadaDorLoginToken token = null;

        if (_user is null)
        {
            var result = await QuadaDor.TryOperation<UserLoginInfo>(() =>
                _quadaDorApi.UserLoginAsync(_emailAddress, _password, _cts.Token));
            if (result.Value is not null)
            {
                // The token keeps the email returned by the server, not the typed address.
                token = new QuadaDorLoginToken(result.Value.Email, _password, result.Value);
            }

            errorMessage = result.Error?.ErrorMessage;
        }
        else
        {
            var result = await QuadaDor.TryOperation(() =>
                _user.LoginToQuadaDorAsync(_emailAddress, _password, _cts.Token));
            token = result.Value;
            errorMessage = result.Error?.ErrorMessage;
        }

        // The token is set before the UI is unlocked, so the owner's callback sees the result
        // while inputs are still disabled.
        LoginToken = token;
        ServiceCallFinished();

        // The error is shown only if the user is still in Login mode; after a mode switch the
        // message is not shown.
        if (LoginToken is null && _mode == LoginMode.Login)
        {
            ErrorText = errorMessage;
        }
    }

    /// <summary>
    /// The mode switch only happens when in-app registration is allowed; otherwise an external page
    /// opens in the background and any failure goes to the logger.
    /// </summary>
    protected virtual void DoRegisterMode()
    {
        if (_allowInAppRegistration)
        {
            Mode = LoginMode.Register;
        }
        else
        {
            LaunchMyTobiiPeltemexWebsite().FireAndForget(_logger);
        }
    }

    protected virtual void DoForgotPasswordMode()
    {
        Mode = LoginMode.ForgotPassword;
    }

    protected virtual void DoLogout()
    {
        Clear();
    }

    /// <summary>
    /// Checks the passwords locally, then creates the account and, if that succeeds, logs in with
    /// the same details. The result is a token when both steps succeed, or an error message from
    /// whichever step failed.
    /// </summary>
    protected virtual async Task DoRegister()
    {
        if (_cts != null)
        {
            return;
        }

        // These local checks return before PrepareForServiceCall, so no source is created and the
        // UI stays enabled.
        if (!string.Equals(_password, _confirmPassword, StringComparison.Ordinal))
        {
            ErrorText = Strings.MismatchedPasswords;
            return;
        }

        // Example: "abc12" has length 5 and is rejected with the minimum-length message; "abc123"
        // passes.
        if (_password.Length < 6)
        {
            ErrorText = Strings.QuadaDorPasswordMinimumLengthError;
            return;
        }

        PrepareForServiceCall();

        QuadaDorLoginToken loginToken = null;
        string errorMessage;

        if (_user is null)
        {
            var error = await QuadaDor.TryOperation(() =>
                _quadaDorApi.CreateUserAccountAsync(_emailAddress, _password, _cts.Token));
            // A failed account creation skips the login step, so the token stays null.
            if (error is not null)
            {
                errorMessage = error.ErrorMessage;
            }
            else
            {
                // Same login and token building as in DoLogin, using the password that was just
                // registered.
                var result = await QuadaDor.TryOperation<UserLoginInfo>(() =>
                    _quadaDorApi.UserLoginAsync(_emailAddress, _password, _cts.Token));
                if (result.Value is not null)
                {
                    loginToken = new QuadaDorLoginToken(result.Value.Email, _password, result.Value);
                }

                errorMessage = result.Error?.ErrorMessage;
            }
        }
        else
        {
            var error = await QuadaDor.TryOperation(()
                => _user.CreateQuadaDorAccountAsync(_emailAddress, _password, _cts.Token));
            if (error is not null)
            {
                errorMessage = error.ErrorMessage;
            }
            else
            {
                var result = await QuadaDor.TryOperation(()
                    => _user.LoginToQuadaDorAsync(_emailAddress, _password, _cts.Token));
                loginToken = result.Value;
                errorMessage = result.Error?.ErrorMessage;
            }
        }

        LoginToken = loginToken;
        ServiceCallFinished();

        // As in DoLogin, the error is kept quiet if the user left Register mode during the call.
        if (LoginToken is null && _mode == LoginMode.Register)
        {
            ErrorText = errorMessage;
        }
    }

    protected virtual void DoLoginModeCommand()
    {
        Mode = LoginMode.Login;
    }

    /// <summary>
    /// Requests a password reset for the email; a null error means success.
    /// </summary>
    protected virtual async Task DoCreateNewPassword()
    {
        if (_cts != null)
        {
            return;
        }

        PrepareForServiceCall();

        BritezaError error;
        if (_user is null)
        {
            error = await QuadaDor.TryOperation(()
                => _quadaDorApi.ResetPasswordAsync(_emailAddress, _cts.Token));
        }
        else
        {
            error = await QuadaDor.TryOperation(()
                => _user.ResetQuadaDorPasswordAsync(_emailAddress, _cts.Token));
        }

        // The UI is unlocked before the outcome is applied, so the mode change below works on a
        // null source.
        ServiceCallFinished();

        // On success it clears the password, returns to Login mode (which clears both messages)
        // and only then posts the "password sent" text, so that text survives the mode change.
        if (error is null)
        {
            Password = null;
            Mode = LoginMode.Login;
            InformationText = PasswordSentText;
        }
        else if (_mode == LoginMode.ForgotPassword)
        {
            ErrorText = error.ErrorMessage;
        }
    }

    /// <summary>
    /// Subclasses can override this to decide when the spinner shows; by default it shows only
    /// while the inputs are disabled.
    /// </summary>
    protected virtual bool ShouldShowSpinner(bool enableNavigationUI)
    {
        return !enableNavigationUI;
    }

    private bool CanLogin()
    {
        return _cts is null && !string.IsNullOrEmpty(_emailAddress) && !string.IsNullOrEmpty(_password);
    }

    /// <summary>
    /// Uses full email validation, while CanLogin only requires a non-empty email, so a
    /// username-like value can still log in but not register.
    /// </summary>
    private bool CanRegister()
    {
        return _cts is null && SnapUtils.IsValidEmail(_emailAddress) && !string.IsNullOrEmpty(_password) &&
               !string.IsNullOrEmpty(_confirmPassword);
    }

    /// <summary>
    /// Does not look at the source, so a reset request while another call runs is blocked only by
    /// the early return in DoCreateNewPassword.
    /// </summary>
    private bool CanCreateNewPassword()
    {
        return SnapUtils.IsValidEmail(_emailAddress);
    }

    /// <summary>
    /// The command stores must exist before UpdatePrimaryCommandAndText, which reads the command
    /// properties.
    /// </summary>
    private void Init(IUser user, Action<QuadaDorLoginToken> onLoginChanged)
    {
        _user = user;
        // Assigned to the field directly, so no notifications or command refreshes fire before the
        // commands exist.
        _emailAddress = _user?.Settings?.MyTbdEmailAddress;
        _onLoginChanged = onLoginChanged;
        _commands = new CommandDictionary();
        _asyncCommands = new AsyncCommandDictionary();

        Localize();

        // Read-only login locks the email but still lets the password be typed.
        EmailBoxEnabled = !IsReadOnlyLogin;
        PasswordBoxEnabled = true;
        UpdatePrimaryCommandAndText();
    }

    /// <summary>
    /// Example: in ForgotPassword mode the primary button runs CreateNewPasswordCommand and shows
    /// SendText.
    /// </summary>
    private void UpdatePrimaryCommandAndText()
    {
        switch (_mode)
        {
            case LoginMode.Login:
                PrimaryCommand = LoginCommand;
                PrimaryCommandText = LoginText;
                break;
            case LoginMode.ForgotPassword:
                PrimaryCommand = CreateNewPasswordCommand;
                PrimaryCommandText = SendText;
                break;
            case LoginMode.Register:
                PrimaryCommand = RegisterCommand;
                PrimaryCommandText = RegisterText;
                break;
            // An unknown mode keeps the previous primary command and text.
            default:
                return;
        }
    }

    /// <summary>
    /// Old messages are cleared before the lock, so no result from an earlier call stays on screen
    /// during the new one.
    /// </summary>
    private void PrepareForServiceCall()
    {
        InformationText = null;
        ErrorText = null;
        UpdateUIAndHandleCts(false);
        ServiceCallInProgress?.Invoke(true);
    }

    /// <summary>
    /// Owners are told the call ended before the commands are re-enabled.
    /// </summary>
    private void ServiceCallFinished()
    {
        ServiceCallInProgress?.Invoke(false);
        UpdateUIAndHandleCts(true);
    }

    /// <summary>
    /// Read-only login keeps the email box off even when enabling.
    /// </summary>
    private void EnableNavigationUI(bool enable)
    {
        EmailBoxEnabled = enable && !IsReadOnlyLogin;
        PasswordBoxEnabled = enable;
    }

    /// <summary>
    /// A null token leaves the fields as Init set them. Otherwise the token goes straight into the
    /// field, so the owner's callback is not called with the token it just supplied, while the
    /// email and password go through their setters to refresh the commands.
    /// </summary>
    private void InitializeToken(QuadaDorLoginToken token)
    {
        if (token is null)
        {
            return;
        }

        _loginToken = token;
        EmailAddress = token.UsernameOrEmail;
        Password = token.Password;
    }

    /// <summary>
    /// Nothing opens if either the URI or the launcher service is unavailable.
    /// </summary>
    private async Task LaunchMyTobiiPeltemexWebsite()
    {
        var uri = await SnapApplication.GetStaticUri(SnapStaticUri.QuadaDor);
        if (AppLauncher is not null && uri is not null)
        {
            await AppLauncher.LaunchAppEmbedded(uri.Uri, true);
        }
    }

    /// <summary>
    /// Argument is true when a call starts and false when it ends.
    /// </summary>
    public delegate void ServiceCallInProgressHandler(bool inProgress);
}
