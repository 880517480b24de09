/*
 * Runs the activation-key step of the new-user wizard: the user types or pastes a key, submits it
 * to the app store's restore call, and the page shows progress, success with the licensed
 * products, or an error. The constructor subscribes to the store's RestoreCompleted and
 * RestoreFailed events, builds the commands, localizes the labels and starts a background check
 * for a key the store already holds. Activation is fire-and-forget, so its outcome reaches the
 * page only through those two event handlers. Every visual change goes through SetUiState, which
 * sets all bindable flags at once for one of four states. Disposing with disposing true removes
 * the event subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ProductManagement;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Utilities;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

public class NewUserWizardActivationKeyViewModel : NewUserWizardPageViewModelBase
{
    /// <summary>
    /// The four display states that SetUiState maps onto the bindable flags; None is the editable
    /// state where a key can be entered and submitted.
    /// </summary>
    private enum UIState
    {
        None,
        Activating,
        FailedActivation,
        SuccessfulActivation
    }

    /// <summary>
    /// Static caches shared by every instance, filled on first access through the SnapAppStore and
    /// SnapProductHelper properties.
    /// </summary>
    private static SnapAppStore _snapAppStore;
    private static SnapProductHelper _SnapProductHelper;

    /// <summary>
    /// The registered IAppStore must also implement IActivationKeyAppStore: the `as` cast otherwise
    /// yields null and the event subscriptions in the constructor throw.
    /// </summary>
    private readonly IActivationKeyAppStore _appStore;
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<NewUserWizardActivationKeyViewModel>>();
    private string _activationKey;
    /// <summary>
    /// The state last passed to SetUiState. It starts as None; the ActivationKey setter reads it to
    /// decide whether editing the key must reset the page.
    /// </summary>
    private UIState _state;
    /// <summary>
    /// Resource key of the current state label, stored so Localize can translate StateLabel again
    /// after a culture change. It stays null until the first SetUiState call.
    /// </summary>
    private string _stateLabelKey;

    public ObservableCollection<string> LicenseDetailsStrings { get; } = new ObservableCollection<string>();
    
    public NewUserWizardActivationKeyViewModel(NewUserWizardViewModel parentWizard, IMvxCommand goBack) : base(parentWizard, null, null)
    {
        var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
        SnapImage = resourceService.GetImage("TDSnapIconAndText.png");
        CheckmarkImage = resourceService.GetImage("checkmark_green.emf");

        ShowBackButton = false;
        ShowNextButton = true;
        // Next remains disabled until the page reaches SuccessfulActivation.
        NextEnabled = false;

        _appStore = CoreIoc.Provider.Resolve<IAppStore>() as IActivationKeyAppStore;
        _appStore.RestoreCompleted += _appStore_RestoreCompleted;
        _appStore.RestoreFailed += _appStore_RestoreFailed;

        CancelCommand = goBack;

        // Switches to Activating before starting the restore, so the text box, paste and cancel
        // controls are locked while it runs. The task is not awaited; the result arrives through
        // _appStore_RestoreCompleted or _appStore_RestoreFailed. The command can execute only when
        // the key contains a non-whitespace character.
        ActivateCommand = new MvxCommand(
            () =>
            {
                SetUiState(UIState.Activating);
                _appStore.RestorePurchasesAsync(ActivationKey).FireAndForget(_logger);
            },
            () => !string.IsNullOrWhiteSpace(ActivationKey)
        );

        // Empty clipboard text leaves the current key unchanged. Assigning through the
        // ActivationKey setter also returns a finished success or failure display to None.
        PasteActivationKeyCommand = new MvxCommand(
            async () =>
            {
                try
                {
                    var key = await CoreIoc.Provider.Resolve<IClipboard>().GetTextAsync();
                    if (!string.IsNullOrEmpty(key))
                    {
                        ActivationKey = key;
                    }
                }
                catch (Exception)
                {
                    // Ignore clipboard failures
                }
            }
        );

        // At this point _stateLabelKey is still null, so StateLabel is not set here; it is filled
        // once InitializeUiState calls SetUiState.
        Localize();
        
        // Kick off a task to initialize the control to proper UIState
        InitializeUiState().FireAndForget(_logger);
    }

    /// <summary>
    /// Resolved from the container on first use and then reused by all instances through the static
    /// fields.
    /// </summary>
    private static SnapAppStore SnapAppStore => _snapAppStore ?? (_snapAppStore = CoreIoc.Provider.Resolve<SnapAppStore>());
    private static SnapProductHelper SnapProductHelper => _SnapProductHelper ?? (_SnapProductHelper = CoreIoc.Provider.Resolve<SnapProductHelper>());

    public string ActivationKey
    {
        get => _activationKey;

        set
        {
            // An unchanged value returns early, so no notification is raised and the current state
            // is kept.
            if (value == _activationKey)
                return;

            _activationKey = value;
            RaisePropertyChanged(() => ActivationKey);
            // Editing the key after a success or failure puts the page back into None. This hides
            // the error and license details and disables Next.
            if (_state != UIState.None)
                SetUiState(UIState.None);

            // Keeps the Activate button's enabled state in step with the whitespace check in the
            // command's can-execute delegate.
            ActivateCommand.RaiseCanExecuteChanged();
        }
    }

    public IMvxCommand ActivateCommand { get; }
    public IMvxCommand CancelCommand { get; }
    public IMvxCommand PasteActivationKeyCommand { get; }
    public IBritezaImage SnapImage { get; }
    public IBritezaImage CheckmarkImage { get; }

    #region BindableVariables

    /// <summary>
    /// Each bindable property below raises PropertyChanged only when the value actually changes.
    /// String properties compare ordinally, so a change in case alone still counts as a change.
    /// </summary>
    private bool _activationKeyTextBoxEnabled;

    public bool ActivationKeyTextBoxEnabled
    {
        get => _activationKeyTextBoxEnabled;

        private set
        {
            if (_activationKeyTextBoxEnabled == value)
                return;
            _activationKeyTextBoxEnabled = value;
            RaisePropertyChanged(() => ActivationKeyTextBoxEnabled);
        }
    }


    private bool _activationButtonVisible;

    public bool ActivationButtonVisible
    {
        get => _activationButtonVisible;

        private set
        {
            if (_activationButtonVisible == value)
                return;
            _activationButtonVisible = value;
            RaisePropertyChanged(() => ActivationButtonVisible);
        }
    }

    private bool _activationSuccessCheckVisible;

    public bool ActivationSuccessCheckVisible
    {
        get => _activationSuccessCheckVisible;

        private set
        {
            if (_activationSuccessCheckVisible == value)
                return;
            _activationSuccessCheckVisible = value;
            RaisePropertyChanged(() => ActivationSuccessCheckVisible);
        }
    }

    private bool _cancelButtonVisible;

    public bool CancelButtonVisible
    {
        get => _cancelButtonVisible;

        private set
        {
            if (_cancelButtonVisible == value)
                return;
            _cancelButtonVisible = value;
            RaisePropertyChanged(() => CancelButtonVisible);
        }
    }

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

    private bool _errorVisible;

    public bool ErrorVisible
    {
        get => _errorVisible;

        private set
        {
            if (_errorVisible == value)
                return;
            _errorVisible = value;
            RaisePropertyChanged(() => ErrorVisible);
        }
    }

    private bool _pasteButtonVisible;

    public bool PasteButtonVisible
    {
        get => _pasteButtonVisible;

        private set
        {
            if (_pasteButtonVisible == value)
                return;
            _pasteButtonVisible = value;
            RaisePropertyChanged(() => PasteButtonVisible);
        }
    }

    private bool _isActivating;

    public bool IsActivating
    {
        get => _isActivating;

        private set
        {
            if (_isActivating == value)
                return;
            _isActivating = value;
            RaisePropertyChanged(() => IsActivating);
        }
    }

    private string _cancelLabel;

    public string CancelLabel
    {
        get => _cancelLabel;

        private set
        {
            if (string.Equals(_cancelLabel, value, StringComparison.Ordinal))
                return;
            _cancelLabel = value;
            RaisePropertyChanged(() => CancelLabel);
        }
    }

    private string _stateLabel;

    public string StateLabel
    {
        get => _stateLabel;

        private set
        {
            if (string.Equals(_stateLabel, value, StringComparison.Ordinal))
                return;
            _stateLabel = value;
            RaisePropertyChanged(() => StateLabel);
        }
    }

    private string _activationKeyLabel;

    public string ActivationKeyLabel
    {
        get => _activationKeyLabel;

        private set
        {
            if (string.Equals(_activationKeyLabel, value, StringComparison.Ordinal))
                return;
            _activationKeyLabel = value;
            RaisePropertyChanged(() => ActivationKeyLabel);
        }
    }

    private string _submitLabel;

    public string SubmitLabel
    {
        get => _submitLabel;

        private set
        {
            if (string.Equals(_submitLabel, value, StringComparison.Ordinal))
                return;
            _submitLabel = value;
            RaisePropertyChanged(() => SubmitLabel);
        }
    }

    private string _errorLabel;

    public string ErrorLabel
    {
        get => _errorLabel;

        private set
        {
            if (string.Equals(_errorLabel, value, StringComparison.Ordinal))
                return;
            _errorLabel = value;
            RaisePropertyChanged(() => ErrorLabel);
        }
    }

    private string _licenseIncludesLabel;

    public string LicenseIncludesLabel
    {
        get => _licenseIncludesLabel;

        private set
        {
            if (string.Equals(_licenseIncludesLabel, value, StringComparison.Ordinal))
                return;
            _licenseIncludesLabel = value;
            RaisePropertyChanged(() => LicenseIncludesLabel);
        }
    }

    #endregion

    public override NewUserWizardPageType PageType => NewUserWizardPageType.ActivationKey;

    public override bool ShowPageProgress => false;


    /// <summary>
    /// Reapplies the fixed labels. StateLabel is translated again from _stateLabelKey only after a
    /// state has been set.
    /// </summary>
    public override void Localize()
    {
        base.Localize();
        CancelLabel = Strings.GenericCancel;
        ActivationKeyLabel = Strings.ActivationKeyTitle;
        SubmitLabel = Strings.SubmitTitle;
        if (_stateLabelKey != null)
        {
            StateLabel = Localizer.Instance.Localize(_stateLabelKey, Strings.Culture);
        }
        
        LicenseIncludesLabel = Strings.LicenseIncludes;
    }

    /// <summary>
    /// Removes the handlers so the store no longer holds a reference to this view model or calls
    /// into it after it is disposed.
    /// </summary>
    protected override void UnconventionalDispose(bool disposing)
    {
        if (disposing)
        {
            _appStore.RestoreCompleted -= _appStore_RestoreCompleted;
            _appStore.RestoreFailed -= _appStore_RestoreFailed;
        }

        base.UnconventionalDispose(disposing);
    }

    /// <summary>
    /// A key already held by the store opens the page in SuccessfulActivation with that key filled
    /// in; otherwise the page starts in None. This path does not fill LicenseDetailsStrings, which
    /// only _appStore_RestoreCompleted does.
    /// </summary>
    private async Task InitializeUiState()
    {
        var activationKey = await _appStore.GetActivationKeyAsync();

        if (string.IsNullOrWhiteSpace(activationKey))
        {
            // _state is still None here unless the user acted first, so the setter itself makes no
            // state change; the explicit SetUiState call that follows applies the flags.
            ActivationKey = null;
            SetUiState(UIState.None);
        }
        else
        {
            ActivationKey = activationKey;
            SetUiState(UIState.SuccessfulActivation);
        }
    }

    /// <summary>
    /// Each case sets every flag, so the result never depends on the previous state. For example,
    /// FailedActivation matches None except that ErrorVisible is true and the label key differs.
    /// _state is assigned after the switch even for an unmatched value, which leaves all flags as
    /// they were.
    /// </summary>
    private void SetUiState(UIState state)
    {
        switch (state)
        {
            case UIState.None:
                ActivationKeyTextBoxEnabled = true;
                ActivationButtonVisible = true;
                ActivationSuccessCheckVisible = false;
                CancelButtonVisible = true;
                LicenseDetailsVisible = false;
                ErrorVisible = false;
                PasteButtonVisible = true;
                IsActivating = false;
                NextEnabled = false;
                _stateLabelKey = "ActivateTitle";
                StateLabel = Localizer.Instance.Localize(_stateLabelKey, Strings.Culture);
                break;
            case UIState.Activating:
                ActivationKeyTextBoxEnabled = false;
                ActivationButtonVisible = false;
                ActivationSuccessCheckVisible = false;
                CancelButtonVisible = false;
                LicenseDetailsVisible = false;
                ErrorVisible = false;
                PasteButtonVisible = false;
                IsActivating = true;
                NextEnabled = false;
                _stateLabelKey = "ActivatingTitle";
                StateLabel = Localizer.Instance.Localize(_stateLabelKey, Strings.Culture);
                break;
            case UIState.SuccessfulActivation:
                ActivationKeyTextBoxEnabled = false;
                ActivationButtonVisible = false;
                ActivationSuccessCheckVisible = true;
                CancelButtonVisible = false;
                LicenseDetailsVisible = true;
                PasteButtonVisible = false;
                ErrorVisible = false;
                IsActivating = false;
                NextEnabled = true;
                _stateLabelKey = "ActivationSuccessTitle";
                StateLabel = Localizer.Instance.Localize(_stateLabelKey, Strings.Culture);
                break;
            case UIState.FailedActivation:
                ActivationKeyTextBoxEnabled = true;
                ActivationButtonVisible = true;
                ActivationSuccessCheckVisible = false;
                CancelButtonVisible = true;
                LicenseDetailsVisible = false;
                PasteButtonVisible = true;
                ErrorVisible = true;
                IsActivating = false;
                NextEnabled = false;
                _stateLabelKey = "ActivationErrorTitle";
                StateLabel = Localizer.Instance.Localize(_stateLabelKey, Strings.Culture);
                break;
            default:
                break;
        }

        _state = state;
    }

    /// <summary>
    /// Event handler for a successful restore. If GetPurchasedProductsAsync throws, the error is
    /// logged and the empty list is kept, so the page still reaches SuccessfulActivation but with
    /// no product lines. When no purchases are returned, LicenseDetailsStrings is left unchanged.
    /// </summary>
    private async void _appStore_RestoreCompleted()
    {
        // Clears any error text left over from an earlier failed attempt.
        ErrorLabel = null;
        var purchasedProducts = new System.Collections.Generic.List<SnapAppStoreProductType>();

        try
        {
            purchasedProducts = await SnapAppStore.GetPurchasedProductsAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception thrown in _appStore_RestoreCompleted.");
        }

        if (purchasedProducts.Count > 0)
        {
            LicenseDetailsStrings.Clear();
            // Several purchases can map to the same product, so the set removes duplicates. If
            // purchases A and B both map to product X, X appears in the list once. Display order
            // follows the set's enumeration, not the order of the purchases.
            var snapProductsSet = new System.Collections.Generic.HashSet<SnapProduct>();
            
            foreach (var purchase in purchasedProducts)
            {
                var snapProducts = SnapAppStoreProductSource.GetAssoicatedSnapProducts(purchase);
                foreach (var sp in snapProducts)
                {
                    snapProductsSet.Add(sp);
                }
            }
            
            foreach (var snapProduct in snapProductsSet)
            {
                LicenseDetailsStrings.Add("⬤  " + SnapProductHelper.SnapProductToProductName(snapProduct));
            }
        }

        SetUiState(UIState.SuccessfulActivation);
    }

    /// <summary>
    /// Shows the store's already-localized message and returns the inputs to an editable state. The
    /// errorHandled flag is not used.
    /// </summary>
    private void _appStore_RestoreFailed(string localizedError, bool errorHandled)
    {
        ErrorLabel = localizedError;
        SetUiState(UIState.FailedActivation);
    }
}
