/*
 * Runs a multi-page wizard that creates a new user or restores one from a package, choosing each
 * next page from the current page and the choices made so far. The constructor picks a first page:
 * an initialize page on a first run under Windows, otherwise a splash page. It then starts
 * background tasks that set the registration, speech and access-method state. When the user
 * advances, the base class asks NewPageRequired whether the following page must be rebuilt and
 * FactoryNextPage which page to build; most steps follow IndicatorPages, which
 * UpdateIndicatorPages derives from the standard or restore sequence minus pages that do not
 * apply. Choices go into a content engine, page instances live in fields that OnViewModelDisposed
 * clears, and the finalize page reports through OnFinalizeFinished to the SetUserAndClose
 * callback.
 */
namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Logging;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Briteza.Access;
using Briteza.Device;
using Microsoft.Extensions.Logging;
using OperatingSystem = Briteza.Device.OperatingSystem;

public class NewUserWizardViewModel : WizardViewModelBase
{
    /// <summary>
    /// Full progress sequence for a new user. UpdateIndicatorPages removes the entries that do not
    /// apply, so the live list can be shorter than this.
    /// </summary>
    private static readonly IReadOnlyList<NewUserWizardPageType> StandardIndicatorPages = new List<NewUserWizardPageType>
    {
        NewUserWizardPageType.Profile,
        NewUserWizardPageType.Login,
        NewUserWizardPageType.CommunicationType,
        NewUserWizardPageType.AccessMethod,
        NewUserWizardPageType.PageSetCategory,
        NewUserWizardPageType.PageSet,
        NewUserWizardPageType.Voice,
        NewUserWizardPageType.GridSize,
        NewUserWizardPageType.Finalize,
    };

    /// <summary>
    /// Progress sequence used once the splash page has RestorePackage set. It starts at Restore and
    /// has no communication type, category, page set or grid size steps.
    /// </summary>
    private static readonly IReadOnlyList<NewUserWizardPageType> RestoreIndicatorPages = new List<NewUserWizardPageType>
    {
        NewUserWizardPageType.Restore,
        NewUserWizardPageType.Download,
        NewUserWizardPageType.Profile,
        NewUserWizardPageType.Login,
        NewUserWizardPageType.AccessMethod,
        NewUserWizardPageType.Voice,
        NewUserWizardPageType.Finalize,
    };

    /// <summary>
    /// Binds the wizard's ShowPageProgress and ShowExitButton one-way onto the same properties of
    /// the current page. OnPageChanged builds a new context from this for each page.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<NewUserWizardViewModel, INewUserWizardPage>
        PageBindingDescription = new()
    {
        { vm => vm.ShowPageProgress, p => p.ShowPageProgress },
        { vm => vm.ShowExitButton, p => p.ShowExitButton },
    };

    /// <summary>
    /// Holds the language, communication type, access method, category and page set selections.
    /// NewPageRequired treats a true result from its Set methods as a reason to rebuild the page
    /// that follows.
    /// </summary>
    private readonly NewUserWizardContentEngine _contentEngine;
    private readonly IDevice _device;
    private readonly IEyeControlWrapper _eyeTracker;
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<NewUserWizardViewModel>>();
    private readonly IGlobalSettings _globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();
    /// <summary>
    /// Fixed at construction. While true, ShowExitButton reads false whatever value was assigned to
    /// it.
    /// </summary>
    private readonly bool _isFirstTimeRun;
    private readonly OperatingSystem _os;
    private readonly IResourceService _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
    private readonly SetUserAndClose _setUserAndClose;

    /// <summary>
    /// Copied from the initialize page when leaving it. It decides whether purchase options come
    /// before the splash page.
    /// </summary>
    private bool _activationRequired;
    /// <summary>
    /// Starts true and is overwritten by InitializeInAppRegistrationAsync. Login, claim and restore
    /// pages built before that task completes receive the initial value.
    /// </summary>
    private bool _allowInAppRegistration = true;
    private bool _canSpeak;
    /// <summary>
    /// Set only by a successful finalize, and passed to the callback when the wizard closes with
    /// Ok.
    /// </summary>
    private bool _isRestore;
    private IUserDescriptor _newUserDescriptor;
    private SimpleOneWayBindingContext<NewUserWizardViewModel, INewUserWizardPage> _pageBindingContext;
    /// <summary>
    /// Set to false in restore mode and true otherwise by UpdateIndicatorPages. It is passed to new
    /// profile pages and gates the language check in NewPageRequired.
    /// </summary>
    private bool _profilePageShowLanguageOption = true;
    /// <summary>
    /// Last chosen page set, coming from the content engine callback, the page set page or a
    /// validated package. Its Descriptor decides whether GridSize stays in the indicators and seeds
    /// the voice and grid size pages.
    /// </summary>
    private PageSetInfo _selectedPageSet;
    private bool _showExitButton;

    #region Pages
    /// <summary>
    /// Each field holds the latest instance of that page, or null after the base disposes it.
    /// Navigation finds its place by comparing CurrentPage.ViewModel against these fields.
    /// </summary>
    private NewUserWizardAccessMethodViewModel _accessMethodVm;
    private NewUserWizardActivationKeyViewModel _activationKeyVm;
    private NewUserWizardClaimLoginViewModel _claimLoginVm;
    private NewUserWizardCommunicationTypeViewModel _communicationTypeVm;
    private NewUserWizardDownloadInProgressViewModel _downloadVm;
    private NewUserWizardEulaViewModel _eulaVm;
    private NewUserWizardFinalizeViewModel _finalizeVm;
    private NewUserWizardGridSizeViewModel _gridSizeVm;
    private NewUserWizardInitializeViewModel _initializeVm;
    private NewUserWizardLoginViewModel _loginVm;
    private NewUserWizardPageSetCategoryViewModel _pageSetCategoryVm;
    private NewUserWizardPageSetViewModel _pageSetVm;
    private NewUserWizardUserProfileViewModel _profileVm;
    private NewUserWizardPurchaseOptionsViewModel _purchaseOptionsVm;
    private NewUserWizardRestoreViewModel _restoreVm;
    private NewUserWizardSplashViewModel _splashVm;
    private NewUserWizardVoiceViewModel _voiceVm;
    #endregion

    /// <summary>
    /// The order matters here: LoginHelper and ProductManager are created before the content engine
    /// and the async tasks use them, and _os is read before GetFirstPage checks it.
    /// </summary>
    public NewUserWizardViewModel(bool isFirstTimeRun, SetUserAndClose setUserAndClose)
        : base(null, null)
    {
        _isFirstTimeRun = isFirstTimeRun;

        ExitImage = _resourceService.GetImage("x_dark.emf");
        var isRTL = SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft;
        // In right-to-left layouts the two arrow images swap, so Back still points toward the
        // start of the wizard.
        BackButtonImage = isRTL
            ? _resourceService.GetImage("next_arrow_green.emf")
            : _resourceService.GetImage("back_arrow_green.emf");
        NextButtonImage = isRTL
            ? _resourceService.GetImage("back_arrow_green.emf")
            : _resourceService.GetImage("next_arrow_green.emf");

        _setUserAndClose = setUserAndClose;

        ShowExitButton = !isFirstTimeRun;
        IndicatorPages = StandardIndicatorPages;
        ExitCommand = new MvxCommand(OnExitCommand);
        LoginHelper = new NewUserWizardQuadaDorLoginHelper();
        ProductManager = new NewUserWizardProductManager(LoginHelper);
        // Keeps CanSpeak in step with product state changes. Dispose removes this subscription.
        ProductManager.ProductStateChanged += OnSnapProductStateChanged;

        _contentEngine = new NewUserWizardContentEngine(ProductManager, OnSelectedPageSetChanged);
        // Not awaited. If a user is current, their token is handed to LoginHelper, which can later
        // let UpdateIndicatorPages drop the Login page.
        InitializeQuadaDorLoginAsync().FireAndForget(_logger);

        _device = CoreIoc.Provider.Resolve<IDevice>();
        _os = _device.GetInfo().OperatingSystem;
        _eyeTracker = CoreIoc.Provider.Resolve<IEyeControlWrapper>();
        // Re-checks the gaze default whenever the eye tracker connection changes.
        _eyeTracker.OnEyeTrackerConnectionStateChanged += OnConnectionStateChanged;

        var firstPage = GetFirstPage(isFirstTimeRun);
        // Registers OnViewModelDisposed, so a page field returns to null when the base disposes
        // that page.
        Initialize(firstPage, OnViewModelDisposed);
        Localize();
        // These tasks can complete after the first page is shown. Their results only affect pages
        // built later and the indicator list.
        InitializeInAppRegistrationAsync().FireAndForget(_logger);
        InitializeSpeechStateAsync().FireAndForget(_logger);
        InitializeAccessMethodAsync().FireAndForget(_logger);
    }

    public event OnSelectionChanged SelectionChanged;

    public event OnPageDisappeared PageDisappeared;

    public void RaisePageDisappeared(NewUserWizardPageType pageType)
    {
        PageDisappeared?.Invoke(pageType);
    }

    /// <summary>
    /// Skips pages whose work has already run. For example, going back from the page after a
    /// download lands on the restore page, not the download page. Going back from finalize, unless
    /// finalize came straight after restore, returns to the splash page.
    /// </summary>
    protected override void GoBack()
    {
        var prevPage = _navigationStack.PeekPreviousPage();

        if (prevPage == _downloadVm)
        {
            _navigationStack.NavigateBackTo(_restoreVm);
            OnPageChanged();
            return;
        }

        if (CurrentPage.ViewModel == _finalizeVm && prevPage != _restoreVm)
        {
            _navigationStack.NavigateBackTo(_splashVm);
            OnPageChanged();
            return;
        }

        // Dropping the local stream makes the restore page behave as if a source has not been
        // chosen yet. Until a new local stream is set, FactoryNextPage and UpdateIndicatorPages
        // treat the package as remote.
        if (prevPage == _restoreVm)
        {
            _restoreVm.LocalRestoreStreamProvider = null;
        }

        base.GoBack();
    }

    /// <summary>
    /// Returns true when the page after the current one must be newly built instead of reused from
    /// the navigation stack, usually because a choice here changes later pages. Otherwise the
    /// decision is left to the base class.
    /// </summary>
    protected override bool NewPageRequired()
    {
        var nextPage = _navigationStack.PeekNextPage() as INewUserWizardPage;

        if (CurrentPage.ViewModel == _splashVm)
        {
            // The splash page chooses between the standard and restore sequences, so the
            // indicators are refreshed before the comparison below.
            UpdateIndicatorPages();

            // A restore always rebuilds the next page. Otherwise a rebuild is needed when the
            // stacked page no longer matches the first indicator; for example, a stacked Restore
            // page after switching back to the standard flow, whose first indicator is Profile.
            if (_splashVm.RestorePackage || (nextPage != null && nextPage.PageType != IndicatorPages[0]))
            {
                return true;
            }
        }
        else if (_profileVm is not null
            && CurrentPage.ViewModel == _profileVm)
        {
            // Only checked while the language option is shown. A true result from SetLanguageKey
            // makes the next page be rebuilt against the new language.
            if (_profilePageShowLanguageOption && _contentEngine.SetLanguageKey(_profileVm.SelectedLanguageKey))
            {
                UpdateIndicatorPages();
                return true;
            }

            // When no rebuild is needed the later pages are kept, so the profile name is pushed
            // into each one that exists.
            if (_communicationTypeVm is not null)
            {
                _communicationTypeVm.UserName = _profileVm.Name;
            }

            if (_accessMethodVm is not null)
            {
                _accessMethodVm.UserName = _profileVm.Name;
            }

            if (_pageSetVm is not null)
            {
                _pageSetVm.UserName = _profileVm.Name;
            }
        }
        else if (_communicationTypeVm is not null
            && CurrentPage.ViewModel == _communicationTypeVm)
        {
            if (_contentEngine.SetCommunicationType(_communicationTypeVm.SelectedCommunicationType))
            {
                UpdateIndicatorPages();
                return true;
            }
        }
        else if (_accessMethodVm is not null
            && CurrentPage.ViewModel == _accessMethodVm)
        {
            if (_contentEngine.SetAccessMethod(_accessMethodVm.SelectedAccessMethodType))
            {
                // The existing page set page is pointed at whatever page set the engine now holds
                // for the new access method.
                _pageSetVm?.SelectPageSet(_contentEngine.SelectedPageSet);
                return true;
            }
        }
        else if (_pageSetCategoryVm is not null
            && CurrentPage.ViewModel == _pageSetCategoryVm)
        {
            if (_contentEngine.SetCategory(_pageSetCategoryVm.SelectedCategory.Category))
            {
                UpdateIndicatorPages();
                return true;
            }
        }
        else
        {
            // Download and finalize pages start their work when created, so they are always built
            // fresh instead of reused.
            if ((_downloadVm is not null && nextPage == _downloadVm)
                || (_finalizeVm is not null && nextPage == _finalizeVm))
            {
                return true;
            }

            if (CurrentPage.ViewModel == _restoreVm)
            {
                UpdateIndicatorPages();
                return true;
            }

            if (CurrentPage.ViewModel == _purchaseOptionsVm)
            {
                return true;
            }

            // Example: on indicator index 2 of 9, if the stacked page's type differs from
            // IndicatorPages[3] because the list changed, a new page is built. The bounds check
            // skips this test on the last indicator.
            if (IndicatorPageIndex < IndicatorPages.Count - 1
                && nextPage != null && nextPage.PageType != IndicatorPages[IndicatorPageIndex + 1])
            {
                return true;
            }
        }

        return base.NewPageRequired();
    }

    /// <summary>
    /// Builds the page that follows the current one and stores it in its field. The entry flow runs
    /// initialize, then EULA unless the first-run breadcrumb is set, then purchase options or
    /// splash. Purchase options lead to activation, claim or splash, and restores go through
    /// download or package validation. Every other page takes the next indicator page.
    /// </summary>
    protected override WizardPageViewModelBase FactoryNextPage()
    {
        WizardPageViewModelBase result = null;

        if (CurrentPage.ViewModel == _initializeVm)
        {
            _activationRequired = _initializeVm.ActivationRequired;

            // When the first-run breadcrumb is already set, the EULA page is skipped.
            if (_globalSettings.Breadcrumbs.Flags.HasFlag(BreadcrumbFlags.IsFirstTimeRun))
            {
                result = _activationRequired
                    ? _purchaseOptionsVm = new NewUserWizardPurchaseOptionsViewModel(this, NextCommand)
                    : _splashVm = new NewUserWizardSplashViewModel(this, NextCommand, true, false);
            }
            else
            {
                result = _eulaVm = new NewUserWizardEulaViewModel(this, NextCommand);
            }
        }
        else if (CurrentPage.ViewModel == _eulaVm)
        {
            result = _activationRequired
                ? _purchaseOptionsVm = new NewUserWizardPurchaseOptionsViewModel(this, NextCommand)
                : _splashVm = new NewUserWizardSplashViewModel(this, NextCommand, true, false);
        }
        else if (CurrentPage.ViewModel == _purchaseOptionsVm)
        {
            // Any option other than Activate or Claim goes straight to the splash page.
            switch (_purchaseOptionsVm.SelectedPurchaseOption)
            {
                case NewUserWizardPurchaseOption.Activate:
                    result = _activationKeyVm = new NewUserWizardActivationKeyViewModel(this, BackCommand);
                    break;
                case NewUserWizardPurchaseOption.Claim:
                    result = _claimLoginVm =
                        new NewUserWizardClaimLoginViewModel(this, _allowInAppRegistration);
                    break;
                default:
                    result = _splashVm = new NewUserWizardSplashViewModel(this, NextCommand, false, true);
                    break;
            }
        }
        else if (CurrentPage.ViewModel == _activationKeyVm || CurrentPage.ViewModel == _claimLoginVm)
        {
            result = _splashVm = new NewUserWizardSplashViewModel(this, NextCommand, false, true);
        }
        else if (CurrentPage.ViewModel == _splashVm && _splashVm.RestorePackage)
        {
            result = _restoreVm = new NewUserWizardRestoreViewModel(this, RaiseSelectionChanged,
                NextCommand, _allowInAppRegistration);
        }
        else if (CurrentPage.ViewModel == _restoreVm)
        {
            // Remote package needs to be downloaded first
            if (_restoreVm.LocalRestoreStreamProvider == null
                && _restoreVm.PackagePickerViewModel?.SelectedPackage != null)
            {
                result = CreateDownloadViewModel();
            }

            // Restore from local package
            if (_restoreVm.LocalRestoreStreamProvider != null)
            {
                // A user package goes straight to finalize, while a page set package must pass
                // version validation first.
                if (_restoreVm.PackageType == ImportExportType.User)
                {
                    result = CreateFinalizeViewModel();
                }
                else if (_restoreVm.PackageType == ImportExportType.PageSet)
                {
                    // Validation yields a descriptor. On a Valid result, the bundled page set with
                    // the same content identifier supplies the metadata for the selection.
                    var downloadResult = PageSetUtilities.ValidatePageSetVersion(_restoreVm.LocalRestoreStreamProvider,
                        out var descriptor);

                    if (downloadResult == PageSetUtilities.PageSetVersionValidationResult.Valid)
                    {
                        var bundledPageSetService = CoreIoc.Provider.Resolve<IBundledPageSetService>();
                        // ReSharper disable once PossibleNullReferenceException
                        var originalPageSet = bundledPageSetService.GetBundledPageSet(descriptor.ContentIdentifier);
                        SetSelectedPageSet(new PageSetInfo(originalPageSet.Metadata, descriptor));

                        // Selecting the page set has refreshed the indicators. For a local page
                        // set restore, Download has been removed, so the index of Restore (0)
                        // leads to the next entry, Profile.
                        result = GetNextIndicatorPage();
                    }
                    else
                    {
                        // Any result other than Valid shows an error page carrying that result
                        // instead of continuing.
                        result = new NewUserWizardRestorePageSetErrorViewModel(this, downloadResult);
                    }
                }
            }
        }
        else if (CurrentPage.ViewModel == _downloadVm)
        {
            // Downloaded package
            if (_restoreVm.PackageType == ImportExportType.User)
            {
                result = CreateFinalizeViewModel();
            }
            else if (_restoreVm.PackageType == ImportExportType.PageSet)
            {
                var downloadResult =
                    PageSetUtilities.ValidatePageSetVersion(_downloadVm.DownloadFilePath, out var descriptor);

                if (downloadResult == PageSetUtilities.PageSetVersionValidationResult.Valid)
                {
                    var bundledPageSetService = CoreIoc.Provider.Resolve<IBundledPageSetService>();
                    var originalPageSet = bundledPageSetService.GetBundledPageSet(descriptor!.ContentIdentifier);
                    SetSelectedPageSet(new PageSetInfo(originalPageSet.Metadata, descriptor));

                    result = GetNextIndicatorPage();
                }
                else
                {
                    result = new NewUserWizardRestorePageSetErrorViewModel(this, downloadResult);
                }
            }
        }
        else
        {
            result = GetNextIndicatorPage();
        }

        return result;
    }

    /// <summary>
    /// Rebinds the progress and exit flags to the new page and refreshes the derived progress
    /// values. The cast requires every page to implement INewUserWizardPage, or an
    /// InvalidCastException is thrown.
    /// </summary>
    protected override void OnPageChanged()
    {
        base.OnPageChanged();

        _pageBindingContext?.Dispose();
        _pageBindingContext = null;

        _pageBindingContext = new SimpleOneWayBindingContext<NewUserWizardViewModel, INewUserWizardPage>(this,
            (INewUserWizardPage)CurrentPage.ViewModel, PageBindingDescription, true);

        RaisePropertyChanged(nameof(IndicatorPageIndex));
        RaisePropertyChanged(nameof(PageProgressPercentage));
        RaisePropertyChanged(nameof(NextEnabled));
    }

    protected override string GetDefaultNextButtonLabel()
    {
        // Example: with 6 indicators ending in Finalize, the page at index 4 shows Done because
        // the next step finalizes. Returning null leaves the base label in place.
        if (IndicatorPages[IndicatorPages.Count - 1] == NewUserWizardPageType.Finalize
            && IndicatorPageIndex == IndicatorPages.Count - 2)
        {
            return Strings.GenericDone;
        }

        return null;
    }

    protected override void OnClosing(ModalResult result)
    {
        // Ok hands over the descriptor and restore flag stored by OnFinalizeFinished. Any other
        // result reports no user.
        if (result == ModalResult.Ok)
        {
            _setUserAndClose.Invoke(_newUserDescriptor, _isRestore);
        }
        else
        {
            _setUserAndClose.Invoke(null, false);
        }
    }

    /// <summary>
    /// Removes the product manager and eye tracker subscriptions so neither can call into a
    /// disposed wizard, then disposes the helpers this wizard created.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (disposing)
        {
            _pageBindingContext?.Dispose();
            _pageBindingContext = null;

            ProductManager.ProductStateChanged -= OnSnapProductStateChanged;
            ProductManager?.Dispose();
            ProductManager = null;

            LoginHelper?.Dispose();
            LoginHelper = null;

            _eyeTracker.OnEyeTrackerConnectionStateChanged -= OnConnectionStateChanged;
        }
    }

    #region Bindable Properties

    private bool _showPageProgress;
    /// <summary>
    /// Reaches each page through PageBindingDescription, so assigning it updates the current page
    /// as well.
    /// </summary>
    public bool ShowPageProgress
    {
        get => _showPageProgress;
        set
        {
            if (_showPageProgress == value)
            {
                return;
            }

            _showPageProgress = value;
            RaisePropertyChanged(nameof(ShowPageProgress));
        }
    }

    public bool ShowExitButton
    {
        get => _showExitButton && !_isFirstTimeRun;
        set
        {
            if (_showExitButton == value)
            {
                return;
            }

            _showExitButton = value;
            RaisePropertyChanged(nameof(ShowExitButton));
        }
    }

    /// <summary>
    /// Every assignment raises the change and rebuilds the indicator list, even when the value is
    /// unchanged. A false value drops the Voice page.
    /// </summary>
    [PropertyChanged.DoNotCheckEquality]
    public bool CanSpeak
    {
        get => _canSpeak;
        private set
        {
            _canSpeak = value;
            RaisePropertyChanged(nameof(CanSpeak));
            UpdateIndicatorPages();
        }
    }

    public IBritezaImage BackButtonImage { get; }

    public IBritezaImage NextButtonImage { get; }

    public IBritezaImage ExitImage { get; }

    public IMvxCommand ExitCommand { get; }

    private IReadOnlyList<NewUserWizardPageType> _indicatorPages;
    /// <summary>
    /// The index and the progress percentage are derived from this list, so both are raised when it
    /// is replaced.
    /// </summary>
    public IReadOnlyList<NewUserWizardPageType> IndicatorPages
    {
        get => _indicatorPages;
        private set
        {
            if (Equals(_indicatorPages, value))
            {
                return;
            }

            _indicatorPages = value;
            RaisePropertyChanged(nameof(IndicatorPageIndex));
            RaisePropertyChanged(nameof(PageProgressPercentage));
            RaisePropertyChanged(nameof(IndicatorPages));
        }
    }

    /// <summary>
    /// Gets the current index of the page currently being viewed.
    /// </summary>
    public int IndicatorPageIndex
    {
        get
        {
            // Compares the current page's type against each indicator in order. A page whose type
            // is not in the list yields -1.
            for (var idx = 0; idx < IndicatorPages.Count; idx++)
            {
                if (((INewUserWizardPage)CurrentPage.ViewModel).PageType == IndicatorPages[idx])
                {
                    return idx;
                }
            }

            return -1;
        }
    }

    /// <summary>
    /// Example: the third of 9 indicators gives (2 + 1) / 9 * 100, about 33.3. A page not in the
    /// list gives (−1 + 1), which is 0.
    /// </summary>
    public float PageProgressPercentage => ((IndicatorPageIndex + 1) / (float)IndicatorPages.Count) * 100;

    private NewUserWizardQuadaDorLoginHelper _loginHelper;
    public NewUserWizardQuadaDorLoginHelper LoginHelper
    {
        get => _loginHelper;
        private set
        {
            if (Equals(_loginHelper, value))
            {
                return;
            }

            _loginHelper = value;
            RaisePropertyChanged(nameof(LoginHelper));
        }
    }

    private NewUserWizardProductManager _productManager;
    public NewUserWizardProductManager ProductManager
    {
        get => _productManager;
        private set
        {
            if (Equals(_productManager, value))
            {
                return;
            }

            _productManager = value;
            RaisePropertyChanged(nameof(ProductManager));
        }
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// On a first run under Windows the initialize page comes first. On other systems the first-run
    /// breadcrumb is set and saved at once, and the splash page is shown.
    /// </summary>
    private WizardPageViewModelBase GetFirstPage(bool isFirstTimeRun)
    {
        if (isFirstTimeRun)
        {
            if (_os == OperatingSystem.Windows)
            {
                return _initializeVm = new NewUserWizardInitializeViewModel(NextCommand);
            }

            _globalSettings.Breadcrumbs.Flags |= BreadcrumbFlags.IsFirstTimeRun;
            _globalSettings.Save(true);
        }

        return _splashVm = new NewUserWizardSplashViewModel(this, NextCommand, true, false);
    }

    private WizardPageViewModelBase GetNextIndicatorPage()
    {
        // On the last indicator the same type is built again; otherwise the following one is
        // built. An index of -1 selects IndicatorPages[0], so a page outside the list leads to the
        // first indicator.
        var pageType = IndicatorPageIndex == IndicatorPages.Count - 1
            ? IndicatorPages[IndicatorPageIndex]
            : IndicatorPages[IndicatorPageIndex + 1];

        return GetIndicatorPage(pageType);
    }

    /// <summary>
    /// Builds a fresh page for the type and stores it in its field; unknown types give null. The
    /// communication type, access method and page set pages read _profileVm.Name, and the voice
    /// page reads _selectedPageSet.Descriptor, so those values must exist before these pages are
    /// built.
    /// </summary>
    private WizardPageViewModelBase GetIndicatorPage(NewUserWizardPageType pageType) => pageType switch
    {
        NewUserWizardPageType.Login => _loginVm =
            new NewUserWizardLoginViewModel(this, NextCommand, _allowInAppRegistration),
        NewUserWizardPageType.Profile => _profileVm =
            new NewUserWizardUserProfileViewModel(this, _profilePageShowLanguageOption, NextCommand,
                RaiseSelectionChanged),
        NewUserWizardPageType.CommunicationType => _communicationTypeVm =
            new NewUserWizardCommunicationTypeViewModel(this, _contentEngine.ApplicableCommunicationTypes,
                _profileVm.Name, RaiseSelectionChanged),
        NewUserWizardPageType.AccessMethod => _accessMethodVm =
            new NewUserWizardAccessMethodViewModel(this, _contentEngine.SelectedAccessMethod, _profileVm.Name,
                RaiseSelectionChanged),
        NewUserWizardPageType.PageSetCategory => _pageSetCategoryVm =
            new NewUserWizardPageSetCategoryViewModel(this, _contentEngine.ApplicablePageSetCategories,
                _contentEngine.SelectedCategory, _contentEngine.SelectedLanguage,
                _contentEngine.SelectedCommunicationType),
        NewUserWizardPageType.PageSet =>
            _pageSetVm = new NewUserWizardPageSetViewModel(this, _contentEngine.SelectedCategory, _selectedPageSet,
                _contentEngine.SelectedLanguage, _contentEngine.SelectedAccessMethod,
                _profileVm.Name, OnSelectedPageSetChanged),
        NewUserWizardPageType.Voice =>
            _voiceVm = new NewUserWizardVoiceViewModel(this, _selectedPageSet.Descriptor, RaiseSelectionChanged),
        NewUserWizardPageType.GridSize =>
            _gridSizeVm = new NewUserWizardGridSizeViewModel(this, RaiseSelectionChanged, _selectedPageSet),
        NewUserWizardPageType.Finalize => _finalizeVm =
            CreateFinalizeViewModel(),
        _ => null,
    };

    /// <summary>
    /// The download starts as soon as the page is created, and success advances with GoNext. The
    /// other callback goes back only while the download page is still current, so a late call does
    /// not navigate away from some other page.
    /// </summary>
    private NewUserWizardDownloadInProgressViewModel CreateDownloadViewModel()
    {
        _downloadVm = new NewUserWizardDownloadInProgressViewModel(this);
        _downloadVm.DownloadRestorePackage(_restoreVm.PackagePickerViewModel?.SelectedPackage,
            GoNext,
            () =>
            {
                if (CurrentPage.ViewModel == _downloadVm)
                {
                    GoBack();
                }
            },
            LoginHelper.PackageImportService);

        return _downloadVm;
    }

    /// <summary>
    /// Restore info is used for a user package and new-user info otherwise. Processing starts
    /// immediately, and the outcome arrives through OnFinalizeFinished.
    /// </summary>
    private NewUserWizardFinalizeViewModel CreateFinalizeViewModel()
    {
        var userInfo = _restoreVm != null && _restoreVm.PackageType == ImportExportType.User
            ? GetRestoreUserInfo()
            : GetNewUserInfo();

        _finalizeVm = new NewUserWizardFinalizeViewModel(this, OnFinalizeFinished, userInfo,
            LoginHelper.QuadaDorLoginToken);
        _finalizeVm.BeginProcessing();

        return _finalizeVm;
    }

    private NewUserWizardInfo GetNewUserInfo()
    {
        // Sync applies only to a page set package, and only when a remote package is selected with
        // SyncEnabled. A local package with no selection gives false.
        var isSyncPackage = _restoreVm != null && _restoreVm.PackageType == ImportExportType.PageSet;
        var syncEnabled = isSyncPackage && (_restoreVm?.PackagePickerViewModel?.SelectedPackage?.SyncEnabled ?? false);
        // Falls back to the page set descriptor's grid dimension when no grid size page exists,
        // for example when GridSize was removed from the indicators.
        var gridDimension = _gridSizeVm?.SelectedGridDimension.GridDimensionInfo.GridDimension ??
                            _selectedPageSet.Descriptor.GridDimension;

        return new NewUserWizardInfo(
            _profileVm?.Name,
            LoginHelper.QuadaDorLoginToken,
            _voiceVm?.SelectedVoice,
            _selectedPageSet,
            isSyncPackage,
            syncEnabled,
            gridDimension,
            _accessMethodVm?.SelectedAccessMethodType ?? AccessMethodType.Touch,
            _voiceVm?.VoiceSelectionViewModel.GetDownloadableVoices());
    }

    private NewUserWizardInfo GetRestoreUserInfo()
    {
        // Prefers the local stream from the restore page, and otherwise uses the stream from the
        // completed download.
        var streamProvider = _restoreVm?.LocalRestoreStreamProvider ?? _downloadVm.RestoreReadStreamProvider;

        return new NewUserWizardInfo(streamProvider, LoginHelper.QuadaDorLoginToken, true);
    }

    private void RaiseSelectionChanged()
    {
        SelectionChanged?.Invoke();
    }

    private void SetSelectedPageSet(PageSetInfo pageSet)
    {
        // The indicators are refreshed before the pages are told. A null descriptor stops here, so
        // the voice and grid size pages keep their previous page set.
        _selectedPageSet = pageSet;
        UpdateIndicatorPages();

        if (_selectedPageSet.Descriptor == null)
        {
            return;
        }

        if (_voiceVm != null)
        {
            _voiceVm.PageSetDescriptor = _selectedPageSet.Descriptor;
        }

        if (_gridSizeVm != null)
        {
            _gridSizeVm.OnPageSetChanged(_selectedPageSet);
        }
    }

    /// <summary>
    /// Reuses the token of an already signed-in user. Any failure leaves LoginHelper unchanged, and
    /// the wizard carries on.
    /// </summary>
    private async Task InitializeQuadaDorLoginAsync()
    {
        var user = CoreIoc.Provider.Resolve<IUserService>().CurrentUser;

        if (user != null)
        {
            try
            {
                var token = await user.GetQuadaDorTokenAsync();
                LoginHelper.SetLoginToken(token, false);
            }
            catch (Exception)
            {
                // Do nothing...
            }
        }
    }

    private async Task InitializeSpeechStateAsync()
    {
        // Assigning CanSpeak also rebuilds the indicator list, which can add or drop Voice.
        CanSpeak = await ProductManager.IsEnabledAsync(SnapProduct.AlanVoice);
    }

    private async Task InitializeAccessMethodAsync()
    {
        // Makes gaze the default only for an eye-gaze device and only before the access method
        // page exists, so a page already built is not overridden.
        if (await BritezaDeviceHelper.IsEyeGazeEnabledDeviceAsync(_device, null, _eyeTracker) && _accessMethodVm is null)
        {
            _contentEngine.SetAccessMethod(AccessMethodType.GazeSelection);
        }
    }

    private async Task InitializeInAppRegistrationAsync()
    {
        _allowInAppRegistration = await BritezaDeviceHelper.IsInAppRegistrationAllowed();
    }

    /// <summary>
    /// Rebuilds the indicator list as the base sequence minus pages that do not apply. Example: the
    /// standard flow with CanSpeak false, one preferred grid dimension and AAC selected gives
    /// Profile, Login, CommunicationType, PageSetCategory, PageSet, Finalize. It also sets the
    /// profile language option as a side effect.
    /// </summary>
    private void UpdateIndicatorPages()
    {
        var pageTypesToRemove = new List<NewUserWizardPageType>();
        var isRestore = _splashVm is not null && _splashVm.RestorePackage;
        var indicatorPages = isRestore ? RestoreIndicatorPages : StandardIndicatorPages;

        if (!CanSpeak)
        {
            pageTypesToRemove.Add(NewUserWizardPageType.Voice);
        }

        // With one or no preferred grid dimension there is nothing to choose, so GridSize is
        // dropped.
        if (_selectedPageSet.Descriptor != null
            && _selectedPageSet.Descriptor.PreferredGridDimensions.Count() <= 1)
        {
            pageTypesToRemove.Add(NewUserWizardPageType.GridSize);
        }

        if (isRestore && _restoreVm is not null)
        {
            // In restore mode the profile page hides the language option.
            _profilePageShowLanguageOption = false;

            // If restoring a package, determine if we need to show any other non-essential pages (only those not asked in the package)
            if (_restoreVm.PackageType == ImportExportType.User)
            {
                pageTypesToRemove.AddRange(new[]
                {
                    NewUserWizardPageType.Profile,
                    NewUserWizardPageType.Login,
                    NewUserWizardPageType.AccessMethod,
                    NewUserWizardPageType.Voice,
                });
            }

            // Remove download page if restoring from a local package
            if (_restoreVm.LocalRestoreStreamProvider != null && _restoreVm.PackagePickerViewModel?.SelectedPackage == null)
            {
                pageTypesToRemove.Add(NewUserWizardPageType.Download);
            }
        }
        else
        {
            _profilePageShowLanguageOption = true;
        }

        // If login can be skipped, remove it
        if (!LoginHelper.LoggedInFromLoginPage
            && LoginHelper.IsLoggedIn)
        {
            pageTypesToRemove.Add(NewUserWizardPageType.Login);
        }

        // If there is only one applicable communication type, remove the page
        if (_contentEngine.ApplicableCommunicationTypes != null
            && _contentEngine.ApplicableCommunicationTypes.Count <= 1)
        {
            pageTypesToRemove.Add(NewUserWizardPageType.CommunicationType);
        }

        if (_contentEngine.SelectedCommunicationType == UserCommunicationType.AAC)
        {
            pageTypesToRemove.Add(NewUserWizardPageType.AccessMethod);
        }

        // If there is only one applicable page set, remove the page
        if (_contentEngine.ApplicablePageSets != null && _contentEngine.ApplicablePageSets.Count <= 1)
        {
            pageTypesToRemove.Add(NewUserWizardPageType.PageSet);
        }

        // Except keeps the base order and also removes duplicates, so Login or Voice being added
        // to the removal list twice is harmless.
        var newIndicatorPages = indicatorPages.Except(pageTypesToRemove).ToList();

        // A new list is built on every call and the setter only checks reference equality, so the
        // contents are compared here to avoid needless notifications.
        if (!newIndicatorPages.SequenceEqual(IndicatorPages))
        {
            IndicatorPages = newIndicatorPages;
        }
    }

    /// <summary>
    /// Called by the content engine and the page set page. SelectionChanged is raised only when the
    /// new page set has a descriptor.
    /// </summary>
    private void OnSelectedPageSetChanged(PageSetInfo pageSet)
    {
        SetSelectedPageSet(pageSet);
        if (pageSet.Descriptor != null)
        {
            RaiseSelectionChanged();
        }
    }

    private void OnSnapProductStateChanged(object sender, EventArgs e)
    {
        // Recomputed synchronously here, while InitializeSpeechStateAsync supplies the first value
        // asynchronously.
        CanSpeak = ProductManager.IsEnabled(SnapProduct.AlanVoice);
    }

    private void OnFinalizeFinished(FinalizeResult result, IUserDescriptor newUserDescriptor, bool isRestore)
    {
        // On success the descriptor and flag are stored for a later Ok close, and the callback
        // runs at once. On failure the wizard returns to the splash page and rebinds it.
        if (result == FinalizeResult.Success)
        {
            _newUserDescriptor = newUserDescriptor;
            _isRestore = isRestore;
            _setUserAndClose.Invoke(newUserDescriptor, isRestore);
        }
        else
        {
            _navigationStack.NavigateBackTo(_splashVm);
            OnPageChanged();
        }
    }

    /// <summary>
    /// Clears the field of a disposed page so navigation identity checks no longer match a dead
    /// instance. Each branch clears only the first field that matches.
    /// </summary>
    private void OnViewModelDisposed(WizardPageViewModelBase page)
    {
        if (page == _initializeVm)
        {
            _initializeVm = null;
        }
        else if (page == _eulaVm)
        {
            _eulaVm = null;
        }
        else if (page == _purchaseOptionsVm)
        {
            _purchaseOptionsVm = null;
        }
        else if (page == _activationKeyVm)
        {
            _activationKeyVm = null;
        }
        else if (page == _claimLoginVm)
        {
            _claimLoginVm = null;
        }
        else if (page == _splashVm)
        {
            _splashVm = null;
        }
        else if (page == _pageSetCategoryVm)
        {
            _pageSetCategoryVm = null;
        }
        else if (page == _pageSetVm)
        {
            _pageSetVm = null;
        }
        else if (page == _restoreVm)
        {
            _restoreVm = null;
        }
        else if (page == _loginVm)
        {
            _loginVm = null;
        }
        else if (page == _profileVm)
        {
            _profileVm = null;
        }
        else if (page == _voiceVm)
        {
            _voiceVm = null;
        }
        else if (page == _gridSizeVm)
        {
            _gridSizeVm = null;
        }
        else if (page == _accessMethodVm)
        {
            _accessMethodVm = null;
        }
        else if (page == _communicationTypeVm)
        {
            _communicationTypeVm = null;
        }
        else if (page == _finalizeVm)
        {
            _finalizeVm = null;
        }
    }

    private void OnExitCommand()
    {
        // Exiting reports no user, the same as a close that is not Ok.
        _setUserAndClose.Invoke(null, false);
    }

    private void OnConnectionStateChanged(object sender, bool e)
    {
        // Runs unawaited. A connection change can switch the default to gaze only while no access
        // method page exists.
        InitializeAccessMethodAsync().FireAndForget(_logger);
    }
    #endregion

    #region Event Handler Delegates
    /// <summary>
    /// Receives the created or restored user, or null with false when the wizard ends without one.
    /// </summary>
    public delegate void SetUserAndClose(IUserDescriptor user, bool isRestore);
    public delegate void OnPageDisappeared(NewUserWizardPageType pageType);
    public delegate void OnPageSetChanged(PageSetInfo pageSet);
    public delegate void OnSelectionChanged();
    #endregion
}
