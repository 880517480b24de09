/*
 * Shares login behaviour across wizard pages. Each page wraps a login sub view model and keeps it
 * in step with the wizard's shared login helper. Tokens flow in both directions. A token from the
 * sub view model is pushed to the helper through SetLoginToken, tagged with IsLoginPage. When the
 * helper reports a change to its QuadaDorLoginToken property, OnLoginTokenChanged clears the sub
 * view model on a null token and passes the token to the HandleLoginChangedAsync hook. Derived
 * pages react to service-call progress through HandleServiceCallInProgress.
 */
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Utilities;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

public abstract class NewUserWizardLoginViewModelBase : NewUserWizardPageViewModelBase
{
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<NewUserWizardLoginViewModelBase>>();
    protected readonly NewUserWizardQuadaDorLoginHelper _loginHelper;

    private readonly NewUserWizardViewModel _parentWizard;
    private IDisposable _loginTokenSubscription;

    protected NewUserWizardLoginViewModelBase(NewUserWizardViewModel parentWizard, string titleKey, bool allowInAppRegistration)
        : base(parentWizard, titleKey, null)
    {
        _parentWizard = parentWizard;

        // Must be set before Localize runs below, because an override may read it.
        _loginHelper = _parentWizard.LoginHelper;
        // The callback fires only for the helper's QuadaDorLoginToken property. The returned
        // handle is disposed in UnconventionalDispose.
        _loginTokenSubscription = _parentWizard.LoginHelper.SafeWeakSubscribe<QuadaDorLoginToken>(nameof(NewUserWizardQuadaDorLoginHelper.QuadaDorLoginToken), OnLoginTokenChanged);

        var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
        // DoActionImage is built before the sub view model because it is passed into that
        // constructor.
        DoActionImage = SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.LeftToRight
            ? resourceService.GetImage(@"next_arrow_dark.emf")
            : resourceService.GetImage(@"back_arrow_dark.emf");

        // The sub view model starts from the helper's current token. OnLoginViewModelTokenChanged
        // is its way of reporting new tokens back.
        NewUserWizardLoginSubViewModel = new NewUserWizardLoginSubViewModel(_loginHelper.QuadaDorLoginToken, OnLoginViewModelTokenChanged, DoActionImage, allowInAppRegistration);
        NewUserWizardLoginSubViewModel.ServiceCallInProgress += HandleServiceCallInProgress;

        NextEnabled = true;

        // This is a virtual call, so a derived Localize override runs before the derived
        // constructor body has assigned that class's own fields.
        Localize();

        // Call this after viewModel is constructed
        HandleLoginChangedAsync(parentWizard.LoginHelper.QuadaDorLoginToken).FireAndForget(_logger);
    }

    public override NewUserWizardPageType PageType { get; }

    public NewUserWizardLoginSubViewModel NewUserWizardLoginSubViewModel { get; private set; }

    public QuadaDorLoginToken LoginToken => NewUserWizardLoginSubViewModel?.LoginToken;

    public string UserFirstName { get; private set; }

    public IBritezaImage DoActionImage { get; }

    protected virtual bool IsLoginPage => false;

    public override void OnNavigatingFrom()
    {
        base.OnNavigatingFrom();

        // Leaving the page stops any pending login and clears the message, so neither is still
        // showing when the user returns.
        NewUserWizardLoginSubViewModel.CancelLogin();
        NewUserWizardLoginSubViewModel.InformationText = null;
    }

    public override void Localize()
    {
        base.Localize();

        NewUserWizardLoginSubViewModel?.Localize();
    }

    protected abstract void HandleServiceCallInProgress(bool inProgress);

    protected virtual Task HandleLoginChangedAsync(QuadaDorLoginToken loginToken)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// The token subscription is released before the sub view model is disposed and nulled.
    /// OnLoginTokenChanged dereferences the sub view model without a null check.
    /// </summary>
    protected override void UnconventionalDispose(bool disposing)
    {
        if (disposing)
        {
            _loginTokenSubscription?.Dispose();
            _loginTokenSubscription = null;

            if (NewUserWizardLoginSubViewModel != null)
            {
                NewUserWizardLoginSubViewModel.ServiceCallInProgress -= HandleServiceCallInProgress;
                NewUserWizardLoginSubViewModel.Dispose();
                NewUserWizardLoginSubViewModel = null;
            }

        }

        base.UnconventionalDispose(disposing);
    }

    private void OnLoginViewModelTokenChanged(QuadaDorLoginToken loginToken)
    {
        // Records in the helper whether the login came from the login page.
        _parentWizard.LoginHelper.SetLoginToken(loginToken, IsLoginPage);
    }

    private void OnLoginTokenChanged(object sender, PropertyChangedEventArgs e)
    {
        if (_parentWizard.LoginHelper.QuadaDorLoginToken == null)
        {
            // A null token means logout or reset, so the sub view model is cleared before the hook
            // is notified.
            NewUserWizardLoginSubViewModel.Clear();
        }

        HandleLoginChangedAsync(_parentWizard.LoginHelper.QuadaDorLoginToken).FireAndForget(_logger);
    }
}
