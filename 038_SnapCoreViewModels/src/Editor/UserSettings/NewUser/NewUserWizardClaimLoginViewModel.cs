/*
 * Drives a wizard login page that, once an account is logged in, fetches its tokens, lists the
 * products they grant and enables Next. The overridden hooks set the page state:
 * HandleServiceCallInProgress hides the professionals link and license details and disables Next,
 * and HandleLoginChangedAsync either loads the tokens or restores the logged-out layout. Two
 * commands open static pages, supplied by SnapApplication, in the embedded app launcher. Dispose
 * cancels a pending token fetch.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ProductManagement;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services.Impl;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

public class NewUserWizardClaimLoginViewModel : NewUserWizardLoginViewModelBase
{
    /// <summary>
    /// Static caches shared by all instances, each resolved on first access through its property.
    /// </summary>
    private static SnapApplication _snapApplication;
    private static AppLauncherService _appLauncher;
    private static SnapProductHelper _SnapProductHelper;

    /// <summary>
    /// Created anew for each token fetch. Dispose cancels and disposes it so that an in-flight
    /// GetAccountTokensAsync call can stop.
    /// </summary>
    private CancellationTokenSource _getTokensCts;

    /// <summary>
    /// Starts as true, so the professionals link shows before any login.
    /// </summary>
    private bool _profsLinkVisible = true;
    
    private static SnapApplication SnapApplication => _snapApplication ?? (_snapApplication = CoreIoc.Provider.Resolve<SnapApplication>());
    private static AppLauncherService AppLauncher => _appLauncher ?? (_appLauncher = CoreIoc.Provider.Resolve<AppLauncherService>());
    private static SnapProductHelper SnapProductHelper => _SnapProductHelper ?? (_SnapProductHelper = CoreIoc.Provider.Resolve<SnapProductHelper>());

    #region BindableVariables

    private string _instructionText;
    public string InstructionText
    {
        get => _instructionText;

        private set
        {
            if (string.Equals(_instructionText, value, StringComparison.Ordinal))
                return;
            _instructionText = value;
            RaisePropertyChanged(() => InstructionText);
        }
    }

    public bool ProfessionalsLinkVisible
    {
        get => _profsLinkVisible;
        
        private set
        {
            if (_profsLinkVisible == value)
                return;
            _profsLinkVisible = value;
            RaisePropertyChanged(() => ProfessionalsLinkVisible);
        }
    }
    
    public IMvxCommand SetUpProAccountCommand { get; }

    private string _profsLabel;

    public string ProfessionalsLabel
    {
        get => _profsLabel;

        private set
        {
            if (string.Equals(_profsLabel, value, StringComparison.Ordinal))
                return;
            _profsLabel = value;
            RaisePropertyChanged(() => ProfessionalsLabel);
        }
    }
    
    private string _profsLinkText;

    public string ProfessionalsLinkText
    {
        get => _profsLinkText;

        private set
        {
            if (string.Equals(_profsLinkText, value, StringComparison.Ordinal))
                return;
            _profsLinkText = value;
            RaisePropertyChanged(() => ProfessionalsLinkText);
        }
    }

    private string _licenseDetailsLabel;
    public string LicenseDetailsLabel
    {
        get => _licenseDetailsLabel;

        private set
        {
            if (string.Equals(_licenseDetailsLabel, value, StringComparison.Ordinal))
                return;
            _licenseDetailsLabel = value;
            RaisePropertyChanged(() => LicenseDetailsLabel);
        }
    }

    private string _manageTokensLabel;
    public string ManageTokensLabel
    {
        get => _manageTokensLabel;

        private set
        {
            if (string.Equals(_manageTokensLabel, value, StringComparison.Ordinal))
                return;
            _manageTokensLabel = value;
            RaisePropertyChanged(() => ManageTokensLabel);
        }
    }
    
    public IMvxCommand ManageTokensCommand { get; }
    
    private bool _licenseDetailsVisible;

    public bool LicenseDetailsVisible
    {
        get => _licenseDetailsVisible;

        private set
        {
            if (_licenseDetailsVisible == value)
                return;
            _licenseDetailsVisible = value;
            RaisePropertyChanged(() => LicenseDetailsVisible);
        }
    }

    private bool _checkingLicense = false;

    public bool CheckingLicense
    {
        get => _checkingLicense;

        private set
        {
            if (_checkingLicense == value)
                return;
            _checkingLicense = value;
            RaisePropertyChanged(() => CheckingLicense);
        }
    }
    #endregion

    public override NewUserWizardPageType PageType => NewUserWizardPageType.ClaimLogin;

    public override bool ShowPageProgress => false;

    /// <summary>
    /// Passes the title resource key and the registration flag to the base class. Both navigation
    /// buttons are shown, but Next is enabled only after tokens are loaded.
    /// </summary>
    public NewUserWizardClaimLoginViewModel(NewUserWizardViewModel parentWizard, bool allowInAppRegistration) : base(parentWizard, "ClaimVersionTitle", allowInAppRegistration)
    {
        ShowNextButton = ShowBackButton = true;
        
        // Does nothing if SnapApplication cannot be resolved. It launches only when both the
        // launcher and the resolved address are non-null.
        ManageTokensCommand = new MvxAsyncCommand(
            async () =>
            {
                if (SnapApplication == null)
                    return;
                
                // "Manage Products" static page
                var redirectUri = await SnapApplication.GetStaticUri(SnapStaticUri.QuadaDorTokens);

                if (AppLauncher != null && redirectUri != null)
                    await AppLauncher.LaunchAppEmbedded(redirectUri.Uri, false);
            }
        );
        
        SetUpProAccountCommand = new MvxAsyncCommand(async () =>
        {
            // "Set up pro account" static page
            var redirectUri = await SnapApplication.GetStaticUri(SnapStaticUri.QuadaDorProAccount);

            if (AppLauncher != null && redirectUri != null)
                await AppLauncher.LaunchAppEmbedded(redirectUri.Uri, false);
        });
    }

    public override void Localize()
    {
        base.Localize();

        InstructionText = Strings.LoginClaimInstructions;
        ProfessionalsLabel = Strings.MyTdProfessionalsProgramLink;
        ProfessionalsLinkText = Strings.SelectHere;
        ManageTokensLabel = Strings.ManageTokens;
    }

    /// <summary>
    /// The inProgress argument is ignored. Each call hides the link and details and disables Next,
    /// and the login handling turns them back on.
    /// </summary>
    protected override void HandleServiceCallInProgress(bool inProgress)
    {
        ProfessionalsLinkVisible = false;
        LicenseDetailsVisible = false;
        NextEnabled = false;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _getTokensCts?.Cancel();
            _getTokensCts?.Dispose();
            _getTokensCts = null;
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// A logged-in token triggers the license lookup, with CheckingLicense set for the duration of
    /// the fetch. A null or logged-out token shows the professionals link again and disables Next.
    /// </summary>
    protected override async Task HandleLoginChangedAsync(QuadaDorLoginToken loginToken)
    {
        if (loginToken != null && loginToken.IsLoggedIn)
        {
            CheckingLicense = true;
            await GetAccountTokensAsync();
            CheckingLicense = false;
        }
        else
        {
            ProfessionalsLinkVisible = true;
            LicenseDetailsVisible = false;
            NextEnabled = false;
        }
    }

    /// <summary>
    /// Builds one text block for LicenseDetailsLabel: a heading, a blank line, then one bulleted
    /// line per distinct product.
    /// </summary>
    private async Task GetAccountTokensAsync()
    {
        _getTokensCts = new CancellationTokenSource();
        var tokens = await _loginHelper.GetAccountTokensAsync(_getTokensCts.Token);
        
        ProfessionalsLinkVisible = false;
        LicenseDetailsVisible = true;

        if (tokens.Count > 0)
        {
            var licenseString = new StringBuilder();
            licenseString.Append(Strings.AccountLicenseIncludes);
            licenseString.Append($"{Environment.NewLine}{Environment.NewLine}");
                
            // Several tokens can map to the same product, so each product is listed once
            var productSet = new HashSet<SnapProduct>();
                
            // Two newlines are appended after each entry unless it came from the last token index.
            // For example, with tokens A and B, the separator follows A but not B.
            for (int i = 0; i < tokens.Count; i++)
            {
                // Each token's Feature is mapped to a product, and that product's name is looked
                // up for display.
                var snapProduct = SnapProductHelper.BritezaProductIdToSnapProduct(tokens[i].Feature);
                
                if (productSet.Contains(snapProduct))
                    continue; // Skip... product already exists
                
                productSet.Add(snapProduct);
                
                var productName = SnapProductHelper.SnapProductToProductName(snapProduct);
                
                licenseString.Append($"     ⬤  {productName}");
                    
                if (i < tokens.Count - 1)
                    licenseString.Append($"{Environment.NewLine}{Environment.NewLine}");
            }

            LicenseDetailsLabel = licenseString.ToString();
        }
        else
        {
            // An account without tokens still shows the details area, with the empty-license
            // message.
            LicenseDetailsLabel = Strings.AccountLicenseEmpty;
        }
        
        // Next is enabled whether or not any tokens were found.
        NextEnabled = true;
    }
}
