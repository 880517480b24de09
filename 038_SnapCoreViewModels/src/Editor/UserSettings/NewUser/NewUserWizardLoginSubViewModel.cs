/*
 * Login step of the new-user wizard, built on the shared user login view model. It listens to the
 * ServiceCallInProgress event and uses the current login token to decide whether login succeeded.
 * It locks the email and password fields and hides the login button while a call runs or once a
 * token exists. Clear resets these flags, the spinner is suppressed after success, and Dispose
 * removes the event subscription.
 */
using System;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

public class NewUserWizardLoginSubViewModel : UserLoginViewModel
{
    private bool _loginSuccessful = false;
    private bool _showLoginButton = true;
    private bool _newUserWizardEmailEnabled = true;
    private bool _newUserWizardPasswordEnabled = true;

    public NewUserWizardLoginSubViewModel(
        QuadaDorLoginToken initialToken,
        Action<QuadaDorLoginToken> onLoginChanged,
        IBritezaImage doActionImage,
        bool allowInAppRegistration) : base(onLoginChanged, allowInAppRegistration, false, initialToken)
    {
        DoActionImage = doActionImage;

        var resourceService = CoreIoc.Provider.Resolve<Services.IResourceService>();
        CheckmarkImage = resourceService.GetImage("checkmark_green.emf");

        // This runs once before subscribing, so the flags match the initial token. With a token,
        // the fields start locked and the button hidden.
        OnServiceCallInProgress(false);
        ServiceCallInProgress += OnServiceCallInProgress;

        Localize();
    }

    public bool LoginSuccessful {
        get => _loginSuccessful;
        private set {
            if (_loginSuccessful == value)
            {
                return;
            }

            _loginSuccessful = value;
            RaisePropertyChanged();
        }
    }

    public bool ShowLoginButton
    {
        get => _showLoginButton;
        private set
        {
            if (_showLoginButton == value)
            {
                return;
            }

            _showLoginButton = value;
            RaisePropertyChanged();
        }
    }

    public bool NewUserWizardEmailEnabled
    {
        get => _newUserWizardEmailEnabled;
        private set
        {
            if (_newUserWizardEmailEnabled == value)
            {
                return;
            }

            _newUserWizardEmailEnabled = value;
            RaisePropertyChanged();
        }
    }

    public bool NewUserWizardPasswordEnabled
    {
        get => _newUserWizardPasswordEnabled;
        private set
        {
            if (_newUserWizardPasswordEnabled == value)
            {
                return;
            }

            _newUserWizardPasswordEnabled = value;
            RaisePropertyChanged();
        }
    }

    public IBritezaImage DoActionImage { get; }

    public IBritezaImage CheckmarkImage { get; }

    public override void Clear()
    {
        base.Clear();
        // Restores the not-logged-in state. The flags are recomputed from the token on the next
        // service call event.
        LoginSuccessful = false;
        ShowLoginButton = true;
        NewUserWizardEmailEnabled = true;
        NewUserWizardPasswordEnabled = true;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            ServiceCallInProgress -= OnServiceCallInProgress;
        }

        base.Dispose(disposing);
    }

    protected override bool ShouldShowSpinner(bool enableNavigationUI)
    {
        // Once logged in, the spinner stays hidden even when the base would show it.
        return base.ShouldShowSpinner(enableNavigationUI) && !LoginSuccessful;
    }

    private void OnServiceCallInProgress(bool inProgress)
    {
        // If a call ends with a token (inProgress false), LoginSuccessful is true and all three
        // flags become false. If it ends without a token, all three become true again.
        LoginSuccessful = LoginToken is not null;
        NewUserWizardEmailEnabled = !inProgress && !LoginSuccessful;
        NewUserWizardPasswordEnabled = !inProgress && !LoginSuccessful;
        ShowLoginButton = !inProgress && !LoginSuccessful;
    }
}
