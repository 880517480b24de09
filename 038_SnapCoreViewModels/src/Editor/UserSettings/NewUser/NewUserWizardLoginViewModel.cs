/*
 * Serves as the login page of the new-user wizard. It adds layout-dependent images and page texts
 * to the shared login behaviour, and it manages the Next and Back buttons. The base constructor
 * calls the Localize and HandleLoginChangedAsync overrides before this constructor's body runs. At
 * that point _goToNextPage is still null. A token that is already logged in when the page is built
 * therefore leaves Next enabled but does not navigate. Later login changes reported by the helper
 * relabel Next, and a logged-in token advances the wizard.
 */
using System;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

public sealed class NewUserWizardLoginViewModel : NewUserWizardLoginViewModelBase
{
    private readonly IMvxCommand _goToNextPage;

    public NewUserWizardLoginViewModel(NewUserWizardViewModel parentWizard, IMvxCommand goToNextPage, bool allowInAppRegistration)
        : base(parentWizard, null, allowInAppRegistration)
    {
        _goToNextPage = goToNextPage;
        // The share image has a right-to-left variant. The sync and backup images are the same in
        // both directions.
        var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
        SyncImage = resourceService.GetImage(@"MyTd_Sync.png");
        BackupImage = resourceService.GetImage(@"MyTd_Backup.png");
        ShareImage = SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.LeftToRight
                         ? resourceService.GetImage(@"MyTd_Share.png")
                         : resourceService.GetImage(@"MyTd_Share_rtl.png");
    }

    public override NewUserWizardPageType PageType => NewUserWizardPageType.Login;

    public string DescriptionText { get; private set; }

    public string LoggedInTitleText { get; private set; }

    public string LoggedInAsText { get; private set; }

    public string LogoutPromptText { get; private set; }

    public string LogoutButtonText { get; private set; }

    public IBritezaImage SyncImage { get; }

    public IBritezaImage BackupImage { get; }

    public IBritezaImage ShareImage { get; }

    protected override bool IsLoginPage => true;

    public override void Localize()
    {
        base.Localize();

        DescriptionText = Strings.MyTobiiPeltemexDescription;

        // _loginHelper is assigned in the base constructor before it calls Localize, so it can be
        // read here even during construction.
        UpdateNextButtonLabel(_loginHelper.QuadaDorLoginToken);

        LoggedInTitleText = Strings.MyTobiiPeltemexAccount;
        LoggedInAsText = Strings.MyTobiiPeltemexLoggedInAs_NoColon;
        LogoutPromptText = Strings.MyTobiiPeltemexNotYourAccount;
        LogoutButtonText = Strings.Logout;
    }

    /// <summary>
    /// Both buttons are locked while a service call runs and both are re-enabled when it ends,
    /// whatever state Next was in before.
    /// </summary>
    protected override void HandleServiceCallInProgress(bool inProgress)
    {
        ShowBackButton = !inProgress;
        NextEnabled = !inProgress;
    }

    /// <summary>
    /// The base implementation returns a completed task, so the button work below runs
    /// synchronously.
    /// </summary>
    protected override async System.Threading.Tasks.Task HandleLoginChangedAsync(QuadaDorLoginToken loginToken)
    {
        await base.HandleLoginChangedAsync(loginToken);
        UpdateNextButtonLabel(loginToken);

        if (loginToken != null && loginToken.IsLoggedIn)
        {
            NextEnabled = true;
            // Null during construction, so the null-conditional call skips navigation then.
            _goToNextPage?.Execute();
        }
    }

    /// <summary>
    /// Clears the label when logged in and shows the skip text otherwise. With no token or a
    /// logged-out token, the user sees "skip".
    /// </summary>
    private void UpdateNextButtonLabel(QuadaDorLoginToken loginToken)
    {
        NextButtonLabel = loginToken != null && loginToken.IsLoggedIn
            ? null
            : Strings.SkipTitle;
    }
}
