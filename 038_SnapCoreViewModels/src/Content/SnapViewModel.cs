/*
 * Acts as the root view model of the main screen. It owns the page set view model and the chrome
 * around it: top bar, editor panel, side panel and labels. It swaps in copy-to, scan group editor,
 * vocabulary planner, whiteboard editor, walkthrough and new-user wizard view models as modes and
 * tools change. One-way bindings copy values from the application, the user, the page set and the
 * page set view model into properties here, and those setters cascade into layout, editor
 * visibility and access method changes. Four readiness flags gate TryEnableAppReadyState, which
 * runs first-start checks once and re-picks the access method whenever a dialog opens or closes.
 * Most dialogs shown here drop the user to touch access while open and restore the earlier method
 * from their result callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using MvvmCross.Binding;
using MvvmCross.Binding.Extensions;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.MixPanel;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Tts;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.CopyTo;
using Snap.Core.ViewModels.Editor;
using Snap.Core.ViewModels.Editor.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using Snap.Core.ViewModels.GuidedWalkthrough;
using Snap.Core.ViewModels.ScanGroupEditor;
using Snap.Core.ViewModels.Utilities;
using Snap.Core.ViewModels.VocabPlanner;
using Snap.Core.ViewModels.Whiteboards;
using SQLite;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Briteza.AccessIt;
using Briteza.DataStructures;
using Briteza.Device;
using Briteza.LanguageModel.Core;
using Briteza.Tts;
using OperatingSystem = Briteza.Device.OperatingSystem;

namespace Snap.Core.ViewModels.Content
{
    public class SnapViewModel : SnapViewModelBase, IDisposable, ILocalizable, IAccessibilityGroup, IScanMenuDelegate, IAccessItUiDelegate, IPowerUiDelegate, IApplicationEventHandler, IKeyboardFilter, IEulaDialogHelper, IPremiumSymbolUsageHost
    {
        /// <summary>
        /// Copies the application's deprecation flag and current user into this view model. Because
        /// User is fed from here, a user switch in the application runs the User setter below,
        /// which rebuilds the per-user binding and may open the new-user wizard.
        /// </summary>
        static readonly SimpleOneWayBindingDescription<SnapViewModel, SnapApplication> SnapModelBindingDescription = new()
        {
            { vm => vm.IsPlatformDeprecated, m => m.IsPlatformDeprecated },
            { vm => vm.User, m => m.User }
        };

        /// <summary>
        /// Per-user binding, rebuilt by the User setter for every user. Feeding PageSet from the
        /// user is what drives creation of a new PageSetViewModel and the layout copy in the
        /// PageSet setter. Feeding AccessMethod attaches this view model as the scan root group.
        /// </summary>
        static readonly SimpleOneWayBindingDescription<SnapViewModel, IUser> UserBindingDescription = new()
        {
            { vm => vm.PageSet, m => m.PageSet},
            { vm => vm.AccessMethod, m => m.AccessMethod },
            { vm => vm.AccessMethodState, m => m.AccessMethodState },
        };

        /// <summary>
        /// Rebuilt by the PageSet setter for each page set, so the Mode setter here runs whenever
        /// the current page set changes mode. That setter halts speech, toggles the editor and may
        /// open the vocabulary planner.
        /// </summary>
        static readonly SimpleOneWayBindingDescription<SnapViewModel, PageSet> PageSetBindingDescription = new()
        {
            { vm => vm.Mode, m => m.Mode }
        };

        /// <summary>
        /// Rebuilt by the PageSetViewModel setter and feeds the private CopyToMode setter. That
        /// setter trades the top bar for a copy-to view model and back.
        /// </summary>
        static readonly SimpleOneWayBindingDescription<SnapViewModel, PageSetViewModel> PageSetViewModelBindingDescription = new()
        {
            { vm => vm.CopyToMode, vm => vm.CopyToMode }
        };

        readonly ILogger _logger;
        readonly IGlobalSettings _globalSettings;
        readonly IApplicationEventService _applicationEventService;

        readonly IDialogPresenter _dialogPresenter;
        readonly AppLauncherService _appLauncherService;
        readonly IApplicationVisibilityService _applicationVisibilityService;
        readonly IAppUpdateService _appUpdateService;
        readonly IResourceService _resourceService;
        readonly IApplicationService _applicationService;
        readonly IAccessibilityCueService _accessibilityCueService;
        readonly IUINotificationPublishingService _notificationPublishingService;
        readonly SnapApplication _snapApplication;
        readonly ISnapSymbolDrm _symbolDrm;
        readonly IUserService _userService;
        readonly IMainThreadDispatcher _mainThreadDispatcher;
        /// <summary>
        /// Resolved in the field initializer, which runs before the constructor body. The
        /// AppBuildProperties property calls into it again on each access rather than caching the
        /// result.
        /// </summary>
        readonly IApplicationInfo _appBuildProperties = CoreIoc.Provider.Resolve<IApplicationInfo>();

        /// <summary>
        /// Non-null only while a device picker dialog is open. A second QueryForDevice call during
        /// that time awaits this same task instead of opening another picker.
        /// </summary>
        TaskCompletionSource<IAccessItDevice> _accessDeviceQueryTcs;
        AccessItDevicePickerViewModel _accessItDevicePickerViewModel;
        IAccessMethod _accessMethod;
        AlertDialogViewModel _alphaExpiredAlertDialogViewModel;

        /// <summary>
        /// Holds the caret setting as it was when the guided walkthrough started. The walkthrough
        /// setter writes it back when the walkthrough ends.
        /// </summary>
        bool _alwaysShowCaretBackup;
        bool _appLoaded;
        AlertDialogViewModel _calibrationConfirmationViewModel;
        /// <summary>
        /// Replaced on every power confirmation request. The dialog callback completes whichever
        /// instance is current at that moment.
        /// </summary>
        TaskCompletionSource<bool> _canDoPowerOperationTcs;
        ICopyToMode _copyToMode;
        UINotification _currentNotification;
        IDisposable _currentNotificationSubscription;

        /// <summary>
        /// Pointer position at the start of an editor header drag. Each later drag point is
        /// measured against it, and the value is reset to default when the drag ends.
        /// </summary>
        BritezaPoint _editorPanelHeaderDragOrigin;
        /// <summary>
        /// Editor height captured at drag start. Each drag step computes height as this value plus
        /// the vertical distance moved, so steps do not accumulate rounding from earlier steps.
        /// </summary>
        float _editorPanelPreDragHeight;
        EditorPanelViewModel _editorPanelViewModel;
        EditorVisibilityState _editorVisibilityState;
        AlertDialogViewModel _eulaConfirmationDialogViewModel;
        WebDialogViewModel _eulaDialogViewModel;
        /// <summary>
        /// The user's configured access method from before the guided walkthrough forced touch. It
        /// is restored into the settings when the walkthrough view model is cleared.
        /// </summary>
        AccessMethodType _guidedWalkthroughAccessTypeBackup;
        GuidedWalkthroughViewModel _guidedWalkthroughViewModel;
        bool _hasShownActivationKeyDialog;
        InvalidPageDialogViewModel _invalidPageViewModel;
        bool _layoutSettled;
        Localizer.LocaleChangedWeakSubscription _localeChangedWeakSubscription;
        /// <summary>
        /// Starts at None, so the first real mode change skips halting speech. There is nothing to
        /// halt before any mode has been active.
        /// </summary>
        PageSetMode _mode = PageSetMode.None;
        readonly IOffscreenViewModel _offscreenViewModel;
        /// <summary>
        /// Non-null only during the short delay after the scan group editor closes.
        /// CanShowPageDrmProtectionMessage checks this field so no DRM dialog appears through the
        /// closing overlay.
        /// </summary>
        UITimer _onScanGroupEditorClosedTimer;
        SimpleOneWayBindingContext<SnapViewModel, PageSet> _pageSetBinding;
        PageSetProductDialogViewModel _pageSetProductViewModel;
        PageSetViewModel _pageSetViewModel;
        SimpleOneWayBindingContext<SnapViewModel, PageSetViewModel> _pageSetViewModelBinding;
        IDisposable _whiteboardEditingSubscription;
        PasscodeViewModel _passcodeViewModel;
        AlertDialogViewModel _platformDeprecatedDialogViewModel;
        AccessibleAlertDialogViewModel _powerConfirmationViewModel;
        PremiumSymbolUsageTracker _premiumSymbolUsageTracker;
        PremiumSymbolProductDialogViewModel _premiumSymbolViewModel;

        /// <summary>
        /// Editor visibility saved when the scan group editor opens. It is applied again by the
        /// close timer after the Use-to-Edit bounce.
        /// </summary>
        EditorVisibilityState _preScanGroupEditorVisibilityState;
        /// <summary>
        /// Id of the whiteboard that was open when the whiteboard editor last closed. The next
        /// editor reselects it, then this is reset to Guid.Empty, which means no whiteboard is
        /// remembered.
        /// </summary>
        Guid _previouslySelectedWhiteboardUniqueId;
        RegisteredActivationKeyDialogViewModel _registeredActivationKeyDialogViewModel;
        ScanGroupEditorViewModel _scanGroupEditorViewModel;
        public ISnapLayout SnapLayout { get; } = new SnapLayout();
        SimpleOneWayBindingContext<SnapViewModel, SnapApplication> _snapModelBinding;
        /// <summary>
        /// Set before the first metrics await, so repeated AppLoaded transitions report startup
        /// only once per instance.
        /// </summary>
        bool _startupMetricsReported;
        SnapUpdateDialogViewModel _updateDialogViewModel;
        /// <summary>
        /// Pending batch of premium symbol products that were disabled. The product list rides in
        /// the timer's Tag until the timer fires.
        /// </summary>
        UITimer _updatePremiumSymbolUsageAfterRefreshTimer;
        IUser _user;
        SimpleOneWayBindingContext<SnapViewModel, IUser> _userBinding;
        UserLoginDialogViewModel _userLoginDialogViewModel;
        VocabPlannerModeViewModel _vocabPlannerModeViewModel;
        bool _voicesReady;
        WhiteboardEditorViewModel _whiteboardEditorViewModel;
        AccessibleAlertDialogViewModel _whiteboardNotAccessibleDialogViewModel;
        /// <summary>
        /// Cancelled and then set to null on dispose. InitializeWeb treats null as meaning it was
        /// called after disposal.
        /// </summary>
        CancellationTokenSource _webInitializationCancellation = new();

        bool _isPlatformDeprecated;
        EditorSidePanelViewModel _editorSidePanelViewModel;
        EditorSidePanelLabelsViewModel _editorSidePanelLabelsViewModel;
        TopBarViewModel _topBarViewModel;
        ScanningUpLevelViewModel _scanningUpLevelViewModel;
        CopyToViewModel _copyToViewModel;
        /// <summary>
        /// Flips to true once, the first time every readiness flag holds. It guards the one-time
        /// startup work in TryEnableAppReadyState.
        /// </summary>
        bool _appReadyStateHasBeenSet;
        NotificationViewModel _notificationViewModel;
        /// <summary>
        /// Starts true and is cleared after the first upgrade dialog actually appears. Later edit
        /// mode entries therefore skip the update check.
        /// </summary>
        bool _showUpdateAvailableDialog = true;

        /// <summary>
        /// Resolves services, then creates the top bar and editor panels before assigning User.
        /// Once the user's binding runs, the PageSet setter sets PageSetViewModel on both of them
        /// with no null check. Optional services go through TryResolve and may stay null.
        /// </summary>
        public SnapViewModel(SnapApplication snapApplication, IDialogPresenter dialogPresenter)
        {
            _logger = CoreIoc.Provider.Resolve<ILogger<SnapViewModel>>();
            _snapApplication = snapApplication;
            _dialogPresenter = dialogPresenter;
            _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            _mainThreadDispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();
            _accessibilityCueService = CoreIoc.Provider.Resolve<IAccessibilityCueService>();
            _notificationPublishingService = CoreIoc.Provider.Resolve<IUINotificationPublishingService>();
            _symbolDrm = CoreIoc.Provider.Resolve<ISnapSymbolDrm>();
            // Premium symbol status changes refresh the top bar and page set, and batch disabled
            // products for usage reprocessing. Dispose unsubscribes this handler.
            _symbolDrm.PremiumSymbolsStatusChanged += OnPremiumSymbolsEnabled;

            // May stay null. AppLoaded reads CanCloseApplcation from it only when the platform is
            // flagged as deprecated.
            CoreIoc.Provider.TryResolve(out _applicationService);
            _premiumSymbolUsageTracker = new(_symbolDrm, this);

            // Subscibe to app events
            _applicationEventService = CoreIoc.Provider.Resolve<IApplicationEventService>();
            // Registering routes app activate and resign events to OnAppDidBecomeActive and
            // OnAppWillResignActive, which resume or suspend the access method.
            _applicationEventService.RegisterApplicationEventHandler(this);

            // Get app update availability 
            CoreIoc.Provider.TryResolve(out _appUpdateService);

            // Subscribe to visibility changed event.
            if (CoreIoc.Provider.TryResolve(out _applicationVisibilityService))
            {
                // Lets a hidden app become ready when it is shown. TryEnableAppReadyState removes
                // this handler again after the first successful ready pass.
                _applicationVisibilityService.ApplicationDidBecomeVisible += OnApplicationDidBecomeVisible;
            }

            // Subscribe to applicationes to launch
            _appLauncherService = CoreIoc.Provider.Resolve<AppLauncherService>();
            // Turns failed app launches into queued notifications. Only the three failure reasons
            // handled in OnAppFailedToLaunch produce text.
            _appLauncherService.AppFailedToLaunch += OnAppFailedToLaunch;

            _globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();
            // Must exist before User is assigned below, because the PageSet setter assigns
            // TopBarViewModel.PageSetViewModel without a null check.
            TopBarViewModel = new TopBarViewModel(_globalSettings, _dialogPresenter);

            // Assigning through the property wires the toggle and drag commands onto the new panel
            // in the EditorPanelViewModel setter.
            EditorPanelViewModel = new EditorPanelViewModel(SnapLayout);
            // The side panel gets a callback that opens or closes the labels overlay.
            // EditorVisibilityState also clears that overlay whenever the editor collapses.
            EditorSidePanelViewModel = new EditorSidePanelViewModel(_globalSettings, this, _dialogPresenter, EditorPanelViewModel, () => ToggleEditorSidePanelLabels());

            CoreIoc.Provider.TryResolve(out _offscreenViewModel);

            // Created before User is read from the user service, so the deprecation flag is
            // already known when the User setter chooses whether to open the new-user wizard.
            _snapModelBinding = new SimpleOneWayBindingContext<SnapViewModel, SnapApplication>(this, snapApplication, SnapModelBindingDescription, true);

            _userService = CoreIoc.Provider.Resolve<IUserService>();
            // Runs the User setter. A null current user opens the new-user wizard unless the
            // platform is deprecated, while a real user gets its binding and a readiness check.
            User = _userService.CurrentUser;

            // Weak subscription, so the localizer does not keep this view model alive. Localize
            // runs straight away as well, to apply the current locale once.
            _localeChangedWeakSubscription = new Localizer.LocaleChangedWeakSubscription(OnLocaleChanged);
            Localize();

            // Mirrors the publishing service's current notification into CurrentNotification
            // whenever that service raises a change for it.
            _currentNotificationSubscription = _notificationPublishingService.SafeWeakSubscribe<UINotification>(nameof(_notificationPublishingService.CurrentNotification), OnCurrentNotificationChanged);

            // Every dialog show and close reruns TryEnableAppReadyState. That is how access is
            // dropped to touch under an inaccessible dialog and restored after it closes.
            _dialogPresenter.OnShowDialog += OnDialogPresenterShowDialog;
            _dialogPresenter.OnCloseTopDialog += OnDialogPresenterCloseTopDialog;

            // Makes this view model the UI for device picking and notifications, power
            // confirmations and keyboard filtering. Each of these is served by an interface member
            // further down.
            CoreIoc.Provider.Resolve<AccessItService>().Delegate = this;
            CoreIoc.Provider.Resolve<IPowerService>().Delegate = this;
            CoreIoc.Provider.Resolve<IKeyboardService>().KeyboardFilter = this;

            // Runs in the background and sets VoicesReady when speech voices finish loading. Until
            // then EnableUserInteraction stays false.
            WaitForVoices().FireAndForget(_logger);
        }

        /// <summary>
        /// Does nothing when no page set is loaded.
        /// </summary>
        public void MakeGridPositionsVisible(PageLayout pageLayout, IEnumerable<GridPosition> gridPositions) =>
            PageSetViewModel?.MakeGridPositionsVisible(pageLayout, gridPositions);

        /// <summary>
        /// Asks the application info service again on each access; nothing is cached here.
        /// </summary>
        AppBuildProperties AppBuildProperties => _appBuildProperties.GetAppBuildProperties();

        /// <summary>
        /// Unhooks the old page set view model, stores the new one and hooks it up again. PageSet
        /// and AudioCueLanguage are derived from it, so their change notifications are raised as
        /// well.
        /// </summary>
        public PageSetViewModel PageSetViewModel
        {
            get => _pageSetViewModel;
            private set
            {
                if (Equals(_pageSetViewModel, value))
                {
                    return;
                }

                // Tears down everything attached to the outgoing view model so its events and
                // bindings no longer reach this instance.
                if (_pageSetViewModel != null)
                {
                    _whiteboardEditingSubscription?.Dispose();
                    _whiteboardEditingSubscription = null;
                    _pageSetViewModel.PageUiStateChanged -= OnPageUiStateChanged;
                    _pageSetViewModelBinding?.Dispose();
                    _pageSetViewModelBinding = null;
                }

                _pageSetViewModel = value;
                // PageSet and AudioCueLanguage have no fields of their own; they read through
                // PageSetViewModel, so bindings must be told they changed.
                RaisePropertyChanged(nameof(PageSet));
                RaisePropertyChanged(nameof(AudioCueLanguage));
                RaisePropertyChanged(nameof(PageSetViewModel));

                if (_pageSetViewModel != null)
                {
                    _pageSetViewModel.PageUiStateChanged += OnPageUiStateChanged;
                    _pageSetViewModelBinding = new SimpleOneWayBindingContext<SnapViewModel, PageSetViewModel>(this, _pageSetViewModel, PageSetViewModelBindingDescription, true);

                    // Keeps WhiteboardEditorViewModel in step with the page set view model's
                    // whiteboard editing flag.
                    _whiteboardEditingSubscription = _pageSetViewModel.SafeWeakSubscribe<bool>(nameof(_pageSetViewModel.WhiteboardEditing), OnWhiteboardEditingChanged);
                }
            }
        }

        /// <summary>
        /// Creates a fresh whiteboard editor when editing turns on and clears it when editing turns
        /// off. The WhiteboardEditorViewModel setter then handles the access method prompt and
        /// whiteboard reselection.
        /// </summary>
        void OnWhiteboardEditingChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PageSetViewModel.WhiteboardEditing))
            {
                WhiteboardEditorViewModel = PageSetViewModel.WhiteboardEditing ? FactoryWhiteboardEditorViewModel() : null;
            }
        }

        public bool IsPlatformDeprecated
        {
            get => _isPlatformDeprecated;

            private set
            {
                if (_isPlatformDeprecated == value)
                {
                    return;
                }

                _isPlatformDeprecated = value;
                RaisePropertyChanged(nameof(IsPlatformDeprecated));
            }
        }

        /// <summary>
        /// The setter has no equality guard. Assigning the same user again still rebuilds the
        /// binding and reruns TryEnableAppReadyState.
        /// </summary>
        [PropertyChanged.DoNotCheckEquality]
        public IUser User
        {
            get => _user;
            set
            {
                // The old binding is dropped before the swap, so the outgoing user cannot push
                // values into this view model any more.
                _userBinding?.Dispose();
                _userBinding = null;

                if (_user != null)
                {
                    // Detaches the external login callback from the outgoing user, so that user
                    // can no longer open login dialogs here.
                    _user.ExternalQuadaDorLogin = null;
                }

                _user = value;
                RaisePropertyChanged(nameof(User));

                // No user means first use or a removed user. The wizard's finish callback,
                // SetNewUserAndCloseWizard, assigns the new user through the user service.
                if (_user == null)
                {
                    // An open wizard is left in place rather than replaced. A deprecated platform
                    // gets no wizard, since the app only shows the deprecation dialog.
                    if (IsPlatformDeprecated || NewUserWizardViewModel != null)
                    {
                        // Skipping showing New User Wizard for platform deprecated
                    }
                    else
                    {
                        NewUserWizardViewModel = new NewUserWizardViewModel(true, SetNewUserAndCloseWizard);
                    }
                }
                else
                {
                    // Lets the user object request an interactive login through the dialog built
                    // in the login method below.
                    _user.ExternalQuadaDorLogin = ExternalMyTobiiPeltemexLogin;
                    _userBinding = new SimpleOneWayBindingContext<SnapViewModel, IUser>(this, _user, UserBindingDescription, true);
                    // A newly assigned user may be the last missing piece for readiness, or may
                    // need its access method chosen.
                    TryEnableAppReadyState();
                }
            }
        }

        /// <summary>
        /// Set only by WaitForVoices. Flipping it re-evaluates EnableUserInteraction and may
        /// complete the ready state.
        /// </summary>
        bool VoicesReady
        {
            get => _voicesReady;
            set
            {
                if (_voicesReady == value)
                {
                    return;
                }

                _logger.LogTrace($"{nameof(VoicesReady)}={value}");
                _voicesReady = value;
                RaisePropertyChanged(nameof(EnableUserInteraction));
                RaisePropertyChanged(nameof(VoicesReady));
                TryEnableAppReadyState();
            }
        }

        /// <summary>
        /// Set from outside once the app finishes loading. The first true value also starts web
        /// initialization and startup metrics, and shows the deprecation dialog if needed.
        /// </summary>
        public bool AppLoaded
        {
            get => _appLoaded;
            set
            {
                if (_appLoaded == value)
                {
                    return;
                }

                _logger.LogTrace($"{nameof(AppLoaded)}={value}");
                _appLoaded = value;
                RaisePropertyChanged(nameof(EnableUserInteraction));
                RaisePropertyChanged(nameof(AppLoaded));
                TryEnableAppReadyState();

                if (_appLoaded)
                {
                    InitializeWeb().FireAndForget(_logger);
                    ReportStartupMetrics().FireAndForget(_logger);

                    // The null check on the dialog field keeps a second AppLoaded true transition
                    // from stacking another deprecation dialog.
                    if (IsPlatformDeprecated && _platformDeprecatedDialogViewModel is null)
                    {
                        // When the app cannot close itself, no OK label is passed. The callback's
                        // CloseApplication call is also skipped in that case.
                        var canCloseApplication = _applicationService.CanCloseApplcation;

                        _platformDeprecatedDialogViewModel = new AlertDialogViewModel("PlatformDeprecatedTitle", "PlatformDeprecatedMessage",
                            canCloseApplication ? "GenericOK" : null, null, modalResult =>
                            {
                                if (canCloseApplication)
                                {
                                    _applicationService.CloseApplication();
                                }
                            });

                        _dialogPresenter.ShowDialog(new StandardDialogInfo(_platformDeprecatedDialogViewModel));
                    }
                }
            }
        }

        /// <summary>
        /// Expected to be reset to false while layout is redone; SetNewUserAndCloseWizard does
        /// this. User interaction waits until the view reports true again.
        /// </summary>
        public bool LayoutSettled
        {
            get => _layoutSettled;
            set
            {
                if (_layoutSettled == value)
                {
                    return;
                }

                _logger.LogTrace($"{nameof(LayoutSettled)}={value}");
                _layoutSettled = value;
                RaisePropertyChanged(nameof(EnableUserInteraction));
                RaisePropertyChanged(nameof(LayoutSettled));
                TryEnableAppReadyState();
            }
        }

        /// <summary>
        /// True when there is no visibility service, because a null service makes the comparison
        /// null != false. Only an explicit false Visible value counts as hidden.
        /// </summary>
        public bool ApplicationVisible => _applicationVisibilityService?.Visible != false;

        /// <summary>
        /// Handler kept only until the first ready pass, which unsubscribes it.
        /// </summary>
        void OnApplicationDidBecomeVisible(object sender, EventArgs args)
        {
            _logger.LogTrace("SnapViewModel.OnApplicationDidBecomeVisible");
            TryEnableAppReadyState();
        }

        /// <summary>
        /// All four flags must hold. For example, voices loaded and app loaded but layout not
        /// settled keeps every interaction disabled.
        /// </summary>
        public bool EnableUserInteraction => VoicesReady && AppLoaded && LayoutSettled && ApplicationVisible;

        public bool AppReadyStateHasBeenSet
        {
            get => _appReadyStateHasBeenSet;
            private set
            {
                if (_appReadyStateHasBeenSet == value)
                {
                    return;
                }

                _appReadyStateHasBeenSet = value;
                RaisePropertyChanged(nameof(AppReadyStateHasBeenSet));
            }
        }

        public NotificationViewModel NotificationViewModel
        {
            get => _notificationViewModel;
            private set
            {
                if (Equals(_notificationViewModel, value))
                {
                    return;
                }

                _notificationViewModel = value;
                RaisePropertyChanged(nameof(NotificationViewModel));
            }
        }

        /// <summary>
        /// Does nothing until EnableUserInteraction holds. On the first pass it runs one-time
        /// startup steps. It then re-picks the user's live access method and, when no wizard is
        /// open, allows premium symbol usage UI.
        /// </summary>
        void TryEnableAppReadyState()
        {
            if (!EnableUserInteraction)
            {
                return;
            }

            // Captured before the flag flips, so the EULA notification further down fires only on
            // the first ready pass. Dialog open and close events rerun this method many times.
            var hasBeenSet = AppReadyStateHasBeenSet;

            if (!AppReadyStateHasBeenSet)
            {
                // Runs in the background; its Task.Yield lets this method finish before the expiry
                // check itself runs.
                CheckAlphaExpirationStatus().FireAndForget(_logger);
                if (_applicationVisibilityService != null)
                {
                    _applicationVisibilityService.ApplicationDidBecomeVisible -= OnApplicationDidBecomeVisible;
                }
                AppReadyStateHasBeenSet = true;
            }

            if (User != null)
            {
                _logger.LogTrace("EnableUserInteraction is true. Starting access method.");
                bool isWhiteboardEditorActive = _whiteboardEditorViewModel != null;
                // An open dialog whose IsAccessible is false counts as a parental dialog. With no
                // dialog the null comparison is false.
                bool isParentalDialogPresent = _dialogPresenter.CurrentDialog?.IsAccessible == false;

                // Any blocking condition forces touch; otherwise the user's configured method is
                // used. An open whiteboard editor, for example, gives Touch whatever the settings
                // say.
                bool shouldStartAccessMethod = !isParentalDialogPresent && !isWhiteboardEditorActive && PageSet.ModeSupportsAccessMethod();

                User.AccessMethodType = shouldStartAccessMethod ?  User.Settings.AccessMethodType : AccessMethodType.Touch;
            }

            // While the new-user wizard is open, the EULA notification and premium symbol prompts
            // are held back. They are handed out on a later pass once the wizard is gone.
            if (NewUserWizardViewModel == null)
            {
                if (!hasBeenSet)
                {
                    MaybeShowEulaNotification();
                }
                _premiumSymbolUsageTracker.AllowPremiumSymbolUsageUi();
            }
        }

        /// <summary>
        /// Shows a login dialog for the given user and completes with the token it produced. A null
        /// user, a Cancel result or a missing token all complete with null.
        /// </summary>
        public async Task<QuadaDorLoginToken> ExternalMyTobiiPeltemexLogin(IUser user, CancellationToken ct = default)
        {
            if (user is null)
            {
                return null;
            }

            var inAppRegistration = await BritezaDeviceHelper.IsInAppRegistrationAllowed(null);
            // The dialog callback completes this source, so the awaiting caller resumes when the
            // dialog closes rather than when it opens.
            var tcs = new TaskCompletionSource<QuadaDorLoginToken>();

            _userLoginDialogViewModel = new UserLoginDialogViewModel(user, modalResult =>
            {
                // The token is read before the field is cleared, because the field is the only
                // reference the callback has to the dialog.
                var loginToken = _userLoginDialogViewModel?.LoginToken;
                if (_userLoginDialogViewModel != null)
                {
                    _dialogPresenter.CloseDialog(_userLoginDialogViewModel);
                    _userLoginDialogViewModel = null;
                }

                if (modalResult == ModalResult.Cancel || loginToken is null)
                {
                    tcs.TrySetResult(null);
                }
                else
                {
                    tcs.TrySetResult(loginToken);
                }
            }, inAppRegistration, ct);

            _dialogPresenter.ShowDialog(new StandardDialogInfo(_userLoginDialogViewModel));
            return await tcs.Task;
        }

        /// <summary>
        /// Keeps one NotificationViewModel alive across notifications and only swaps its content. A
        /// null notification removes the view model entirely.
        /// </summary>
        public UINotification CurrentNotification
        {
            get => _currentNotification;
            set
            {
                if (Equals(_currentNotification, value))
                {
                    return;
                }

                _currentNotification = value;
                RaisePropertyChanged(nameof(CurrentNotification));

                if (_currentNotification == null)
                {
                    NotificationViewModel = null;
                }
                else
                {
                    if (NotificationViewModel == null)
                    {
                        NotificationViewModel = new NotificationViewModel(_currentNotification);
                    }
                    else
                    {
                        NotificationViewModel.Notification = _currentNotification;
                    }

                    // Recolored on every new notification, because the color depends on the
                    // current mode.
                    SetNotificationColors();
                }
            }
        }

        /// <summary>
        /// Teal background in Use mode and black in every other mode, with white text in both. It
        /// does nothing if there is no notification or no page set, and the Mode setter calls it
        /// again after each change.
        /// </summary>
        void SetNotificationColors()
        {
            if (NotificationViewModel is null || PageSet is null)
            {
                return;
            }

            if (_mode == PageSetMode.Use)
            {
                NotificationViewModel.BackgroundColor = BritezaColors.Teal;
                NotificationViewModel.TextColor = BritezaColors.White;
            }
            else
            {
                NotificationViewModel.BackgroundColor = BritezaColors.Black;
                NotificationViewModel.TextColor = BritezaColors.White;
            }
        }

        void OnCurrentNotificationChanged(object sender, PropertyChangedEventArgs e) =>
            CurrentNotification = _notificationPublishingService.CurrentNotification;

        void OnDialogPresenterShowDialog(DialogInfo dialogInfo) =>
            TryEnableAppReadyState();

        void OnDialogPresenterCloseTopDialog() =>
            TryEnableAppReadyState();

        /// <summary>
        /// Each known launch failure reason queues the matching localized text from the launchable
        /// app. Any other reason shows nothing.
        /// </summary>
        void OnAppFailedToLaunch(LaunchableApplication launchable, AppLaunchFailureReason reason)
        {
            if (reason == AppLaunchFailureReason.PlatformNotSupported)
            {
                _notificationPublishingService.QueueNotification(UINotification.Create(launchable.NotAvailableString));
            }
            else if (reason == AppLaunchFailureReason.NotInstalled)
            {
                _notificationPublishingService.QueueNotification(UINotification.Create(launchable.NotInstalledString));
            }
            else if (reason == AppLaunchFailureReason.ClosedDevice)
            {
                _notificationPublishingService.QueueNotification(UINotification.Create(launchable.NotAvailableOnClosedDeviceString));
            }
        }

        public bool ShowUpdateAvailableDialog
        {
            get => _showUpdateAvailableDialog;
            set
            {
                if (_showUpdateAvailableDialog == value)
                {
                    return;
                }

                _showUpdateAvailableDialog = value;
                RaisePropertyChanged(nameof(ShowUpdateAvailableDialog));
            }
        }

        /// <summary>
        /// Wires the collapse toggle and header drag commands onto each newly assigned panel. Null,
        /// which the scan group editor and vocabulary planner assign, skips the wiring.
        /// </summary>
        public EditorPanelViewModel EditorPanelViewModel
        {
            get => _editorPanelViewModel;
            private set
            {
                if (Equals(_editorPanelViewModel, value))
                {
                    return;
                }

                _editorPanelViewModel = value;
                RaisePropertyChanged(nameof(EditorPanelViewModel));

                if (_editorPanelViewModel == null)
                {
                    return;
                }

                // Switches only between Expanded and Collapsed. Any other visibility state is left
                // as it is.
                _editorPanelViewModel.ToggleCollapsedCommand = new MvxCommand(() =>
                {
                    if (EditorVisibilityState == EditorVisibilityState.Collapsed)
                    {
                        EditorVisibilityState = EditorVisibilityState.Expanded;
                    }
                    else if (EditorVisibilityState == EditorVisibilityState.Expanded)
                    {
                        EditorVisibilityState = EditorVisibilityState.Collapsed;
                    }
                });

                _editorPanelViewModel.PanelHeaderDidStartDragging = new MvxCommand<BritezaPoint>(dragOrigin =>
                {
                    _editorPanelViewModel.IsPanelHeaderDragging = true;
                    _editorPanelHeaderDragOrigin = dragOrigin;
                    // EditorHeight may be null before any drag has happened; in that case the
                    // current laid-out height of the editor is the starting point.
                    _editorPanelPreDragHeight = SnapLayout.EditorHeight ?? SnapLayout.EditorRect.Height;
                });

                // Height grows as the pointer moves up. Example: a start height of 300 and an
                // origin Y of 500, with the pointer now at Y 460, gives 300 + 40 = 340. Steps are
                // ignored while a keyboard attached at the bottom has any height.
                _editorPanelViewModel.PanelHeaderDidContinueDragging = new MvxCommand<BritezaPoint>(refPoint =>
                {
                    if (_editorPanelViewModel.IsPanelHeaderDragging && SnapLayout.BottomAttachedKeyboardHeight <= 0.0f)
                    {
                        var deltaPoint = new BritezaPoint(_editorPanelHeaderDragOrigin.X - refPoint.X, _editorPanelHeaderDragOrigin.Y - refPoint.Y);
                        SnapLayout.EditorHeight = _editorPanelPreDragHeight + deltaPoint.Y;
                    }
                });

                _editorPanelViewModel.PanelHeaderDidEndDragging = new MvxCommand(() =>
                {
                    _editorPanelViewModel.IsPanelHeaderDragging = false;
                    _editorPanelHeaderDragOrigin = default(BritezaPoint);
                });
            }
        }

        public EditorSidePanelViewModel EditorSidePanelViewModel
        {
            get => _editorSidePanelViewModel;
            private set
            {
                if (Equals(_editorSidePanelViewModel, value))
                {
                    return;
                }

                _editorSidePanelViewModel = value;
                RaisePropertyChanged(nameof(EditorSidePanelViewModel));
            }
        }

        public EditorSidePanelLabelsViewModel EditorSidePanelLabelsViewModel
        {
            get => _editorSidePanelLabelsViewModel;
            set
            {
                if (Equals(_editorSidePanelLabelsViewModel, value))
                {
                    return;
                }

                _editorSidePanelLabelsViewModel = value;
                RaisePropertyChanged(nameof(EditorSidePanelLabelsViewModel));
            }
        }

        /// <summary>
        /// Expanded opens the editor panel and any other state collapses it. Only Collapsed also
        /// closes the side panel labels. The Mode setter drives this from the page set mode.
        /// </summary>
        public EditorVisibilityState EditorVisibilityState
        {
            get => _editorVisibilityState;
            set
            {
                if (_editorVisibilityState == value)
                {
                    return;
                }

                _editorVisibilityState = value;
                RaisePropertyChanged(nameof(EditorVisibilityState));

                if (_editorVisibilityState == EditorVisibilityState.Expanded)
                {
                    EditorPanelViewModel.Collapsed = false;
                }
                else
                {
                    EditorPanelViewModel.Collapsed = true;
                }

                if (_editorVisibilityState == EditorVisibilityState.Collapsed)
                {
                    EditorSidePanelLabelsViewModel = null;
                }
            }
        }

        /// <summary>
        /// Opening hides all editor chrome and stops scan group visualization on the current page.
        /// Closing rebuilds the chrome and bounces the page set through Use mode, then a timer
        /// returns to Edit mode with the scan panel.
        /// </summary>
        public ScanGroupEditorViewModel ScanGroupEditorViewModel
        {
            get => _scanGroupEditorViewModel;
            set
            {
                if (Equals(_scanGroupEditorViewModel, value))
                {
                    return;
                }

                if (value != null)
                {
                    // Saved so the editor can be restored exactly as it was once the editor
                    // closes.
                    _preScanGroupEditorVisibilityState = EditorVisibilityState;
                    EditorVisibilityState = EditorVisibilityState.Collapsed;
                    if (PageSetViewModel?.PagesViewModel?.CurrentPageViewModel is PageViewModel pageViewModel)
                    {
                        pageViewModel.GridViewModel.VisualizeScanGroups = false;
                    }
                    TopBarViewModel = null;
                    EditorPanelViewModel = null;
                    EditorSidePanelViewModel = null;
                    EditorSidePanelLabelsViewModel = null;
                }
                else if (_scanGroupEditorViewModel != null)
                {
                    // Fresh chrome is built because opening set these properties to null. The top
                    // bar is localized right away since it missed earlier locale changes.
                    TopBarViewModel = new TopBarViewModel(_globalSettings, _dialogPresenter) { PageSetViewModel = PageSetViewModel };
                    TopBarViewModel.Localize();

                    if (PageSetViewModel?.PagesViewModel?.CurrentPageViewModel is PageViewModel currentPageViewModel)
                    {
                        currentPageViewModel.GridViewModel.VisualizeScanGroups = true;
                    }
                    EditorPanelViewModel = new EditorPanelViewModel(SnapLayout) { PageSetViewModel = PageSetViewModel };
                    EditorSidePanelViewModel = new EditorSidePanelViewModel(_globalSettings, this, _dialogPresenter, EditorPanelViewModel, () => ToggleEditorSidePanelLabels());

                    // Cancels a close timer still pending from an earlier close, so only one
                    // return to Edit is ever scheduled.
                    _onScanGroupEditorClosedTimer?.Stop();
                    _onScanGroupEditorClosedTimer?.Dispose();
                    _onScanGroupEditorClosedTimer = new UITimer(_mainThreadDispatcher);

                    // Use mode then Edit fires the Mode setter twice, and its Edit branch expands
                    // the editor. The saved visibility is applied after that, inside the timer, so
                    // it overrides the expansion.
                    PageSet.Mode = PageSetMode.Use;
                    User.AccessMethodType = AccessMethodType.Touch;

                    // Waits 1 ms on the UI dispatcher. While the timer field is set, DRM dialogs
                    // are suppressed.
                    _onScanGroupEditorClosedTimer.Start(1, () =>
                    {
                        _onScanGroupEditorClosedTimer?.Stop();
                        _onScanGroupEditorClosedTimer?.Dispose();
                        _onScanGroupEditorClosedTimer = null;

                        PageSet.Mode = PageSetMode.Edit;
                        EditorPanelViewModel.EditorPanelMode = EditorPanelMode.Scan;
                        EditorVisibilityState = _preScanGroupEditorVisibilityState;
                        Localize();
                    });
                }

                // Assigned last in every branch, so the setter code above could still compare
                // against the previous editor.
                _scanGroupEditorViewModel = value;
                RaisePropertyChanged(nameof(ScanGroupEditorViewModel));
            }
        }

        public TopBarViewModel TopBarViewModel
        {
            get => _topBarViewModel;
            private set
            {
                if (Equals(_topBarViewModel, value))
                {
                    return;
                }

                _topBarViewModel = value;
                RaisePropertyChanged(nameof(TopBarViewModel));
            }
        }

        public ScanningUpLevelViewModel ScanningUpLevelViewModel
        {
            get => _scanningUpLevelViewModel;
            set
            {
                if (Equals(_scanningUpLevelViewModel, value))
                {
                    return;
                }

                _scanningUpLevelViewModel = value;
                RaisePropertyChanged(nameof(ScanningUpLevelViewModel));
            }
        }

        /// <summary>
        /// Builds the scan tree in this order: offscreen view model, then either the top dialog
        /// alone or the top bar, page set and copy-to view models. Offscreen items are added even
        /// when a dialog is open.
        /// </summary>
        public void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
        {
            if (_offscreenViewModel is { AccessibilityState: AccessibilityState.Active })
            {
                ((IAccessibilityGroup)_offscreenViewModel).BuildAccessibilityModel(model, grouped);
            }

            // An active dialog returns early, so nothing beneath it can be reached by scanning
            // while it is up.
            if (_dialogPresenter.CurrentDialog?.Dialog is IAccessibilityGroup topDialog &&
                    topDialog.AccessibilityState == AccessibilityState.Active)
            {
                topDialog.BuildAccessibilityModel(model, grouped);
                return;
            }

            if (TopBarViewModel is { AccessibilityState: AccessibilityState.Active })
            {
                TopBarViewModel.BuildAccessibilityModel(model, grouped);
            }

            if (PageSetViewModel.AccessibilityState == AccessibilityState.Active)
            {
                PageSetViewModel.BuildAccessibilityModel(model, grouped);
            }

            if (CopyToViewModel != null)
            {
                CopyToViewModel.BuildAccessibilityModel(model, grouped);
            }
        }

        private BritezaAccessRect _accessibilityBounds;
        public BritezaAccessRect AccessibilityBounds
        {
            get => _accessibilityBounds;

            set
            {
                if (EqualityComparer<BritezaAccessRect>.Default.Equals(_accessibilityBounds, value))
                {
                    return;
                }

                _accessibilityBounds = value;
                RaisePropertyChanged(nameof(AccessibilityBounds));
            }
        }

        /// <summary>
        /// This root group always reports itself as active.
        /// </summary>
        public AccessibilityState AccessibilityState => AccessibilityState.Active;

        /// <summary>
        /// The root group has no highlight of its own.
        /// </summary>
        public void AccessibilityHighlight(HighlightInfo highlightInfo) { }

        /// <summary>
        /// Speaks this view model's cue in the page set's language. The lambda returning false is
        /// passed through to the cue service unchanged.
        /// </summary>
        public void PlayAccessibilityCue(AccessibilityCueOptions options, Action finished) => _accessibilityCueService.PlayAccessibilityCue(options, () => false, AudioCue, AudioCueRecording as IBritezaData, AudioCueLanguage, finished);

        NewUserWizardViewModel _newUserWizardViewModel;

        public NewUserWizardViewModel NewUserWizardViewModel
        {
            get => _newUserWizardViewModel;
            set
            {
                if (Equals(_newUserWizardViewModel, value))
                {
                    return;
                }

                _newUserWizardViewModel = value;
                RaisePropertyChanged(nameof(NewUserWizardViewModel));
            }
        }

        /// <summary>
        /// Ignored while there is no user. Starting a walkthrough backs up and forces touch and a
        /// hidden caret; ending it writes the backups back into the settings. Only the null-to-set
        /// and set-to-null transitions touch settings.
        /// </summary>
        public GuidedWalkthroughViewModel GuidedWalkthroughViewModel
        {
            get => _guidedWalkthroughViewModel;
            set
            {
                if (Equals(_guidedWalkthroughViewModel, value))
                {
                    return;
                }

                // User May Not Yet Be Set (first time usage)
                if (User == null)
                {
                    return;
                }

                if (value == null && _guidedWalkthroughViewModel != null)
                {
                    // Only the settings are restored here. The live access method is picked up
                    // again by the TryStartAccessMethod call that follows in the walkthrough's
                    // finish callback.
                    User.Settings.AccessMethodType = _guidedWalkthroughAccessTypeBackup;
                    User.Settings.AlwaysShowMessageWindowCaret = _alwaysShowCaretBackup;
                }
                else if (value != null && _guidedWalkthroughViewModel == null)
                {
                    _guidedWalkthroughAccessTypeBackup = User.Settings.AccessMethodType;

                    // We don't want to save a touch access method here. This only kicks in on page set selection and should 
                    // temporariliy disable access method. 
                    User.Settings.AccessMethodType = AccessMethodType.Touch;

                    // Dont want to update the current setting just yet. It'll be there when the dude walks though.
                    User.AccessMethodType = AccessMethodType.Touch;

                    _alwaysShowCaretBackup = User.Settings.AlwaysShowMessageWindowCaret;
                    User.Settings.AlwaysShowMessageWindowCaret = false;
                }

                _guidedWalkthroughViewModel = value;
                // Raised by literal name for bindings on a HasEverStarted property that this class
                // does not declare.
                RaisePropertyChanged("HasEverStarted");
                RaisePropertyChanged(nameof(GuidedWalkthroughViewModel));
            }
        }

        /// <summary>
        /// Opening the editor forces Use mode. If the live method is not touch, a confirmation
        /// dialog decides whether to switch to touch or cancel editing. Closing restores the live
        /// method from settings and remembers the open whiteboard.
        /// </summary>
        public WhiteboardEditorViewModel WhiteboardEditorViewModel
        {
            get => _whiteboardEditorViewModel;
            set
            {
                if (Equals(_whiteboardEditorViewModel, value))
                {
                    return;
                }

                // users dont want to change the existing access method
                if (value != null && Mode != PageSetMode.Use)
                {
                    PageSet.Mode = PageSetMode.Use;
                    User.AccessMethodType = User.Settings.AccessMethodType;
                }

                // The new editor is not stored yet; the dialog callback decides whether it is
                // kept.
                if (value != null && User.AccessMethodType != AccessMethodType.Touch)
                {
                    var alertIconEmf = _resourceService.GetImage("checkmark_black_padding.emf");

                    _whiteboardNotAccessibleDialogViewModel = new AccessibleAlertDialogViewModel(PageSetViewModel, "AccessMethodWarningTitle",
                        "WhiteboardStopAccessDescription", "GenericYes", "GenericNo", result =>
                        {
                            _dialogPresenter.CloseDialog(_whiteboardNotAccessibleDialogViewModel);
                            if (result == ModalResult.Ok)
                            {
                                User.AccessMethodType = AccessMethodType.Touch;
                                // Writes the backing field directly so this setter is not entered
                                // again while the prompt result is applied.
                                _whiteboardEditorViewModel = value;
                                if (!_previouslySelectedWhiteboardUniqueId.Equals(Guid.Empty))
                                {
                                    _whiteboardEditorViewModel.SelectWhiteboard(_previouslySelectedWhiteboardUniqueId);
                                }

                                _previouslySelectedWhiteboardUniqueId = Guid.Empty;
                            }
                            else
                            {
                                // Declining turns off whiteboard editing on the page set and
                                // leaves the editor unset.
                                PageSet.WhiteboardEditing = false;
                                _whiteboardEditorViewModel = null;
                            }

                            // Raised in both branches because the field was written directly,
                            // bypassing the setter's own notification.
                            RaisePropertyChanged("WhiteboardEditorViewModel");
                        }, alertIconEmf);

                    _dialogPresenter.ShowDialog(new PositionedDialogInfo(_whiteboardNotAccessibleDialogViewModel, 
                        () => _whiteboardNotAccessibleDialogViewModel.DialogFrame.Location));
                }
                else if (_whiteboardEditorViewModel != null && value == null)
                {
                    User.AccessMethodType = User.Settings.AccessMethodType;
                    _previouslySelectedWhiteboardUniqueId = _whiteboardEditorViewModel.CurrentWhiteboard.UniqueId;
                    _whiteboardEditorViewModel = null;
                    RaisePropertyChanged(nameof(WhiteboardEditorViewModel));
                }
                else if (_whiteboardEditorViewModel == null && value != null)
                {
                    _whiteboardEditorViewModel = value;
                    RaisePropertyChanged(nameof(WhiteboardEditorViewModel));
                    if (!_previouslySelectedWhiteboardUniqueId.Equals(Guid.Empty))
                    {
                        _whiteboardEditorViewModel.SelectWhiteboard(_previouslySelectedWhiteboardUniqueId);
                    }
                    _previouslySelectedWhiteboardUniqueId = Guid.Empty;
                }
            }
        }

        /// <summary>
        /// Works like the scan group editor: opening collapses the editor and drops the chrome.
        /// Closing rebuilds the chrome and returns the page set to Use mode, with no timer and no
        /// return to Edit.
        /// </summary>
        public VocabPlannerModeViewModel VocabPlannerModeViewModel
        {
            get => _vocabPlannerModeViewModel;
            set
            {
                if (Equals(_vocabPlannerModeViewModel, value))
                {
                    return;
                }

                if (value != null)
                {
                    EditorVisibilityState = EditorVisibilityState.Collapsed;
                    TopBarViewModel = null;
                    EditorPanelViewModel = null;
                    EditorSidePanelViewModel = null;
                    EditorSidePanelLabelsViewModel = null;
                }
                else if (_vocabPlannerModeViewModel != null)
                {
                    TopBarViewModel = new TopBarViewModel(_globalSettings, _dialogPresenter) { PageSetViewModel = PageSetViewModel };
                    TopBarViewModel.Localize();
                    EditorPanelViewModel = new EditorPanelViewModel(SnapLayout) { PageSetViewModel = PageSetViewModel };
                    EditorSidePanelViewModel = new EditorSidePanelViewModel(_globalSettings, this, _dialogPresenter, EditorPanelViewModel, ToggleEditorSidePanelLabels);

                    PageSet.Mode = PageSetMode.Use;
                }


                _vocabPlannerModeViewModel = value;
                RaisePropertyChanged(nameof(VocabPlannerModeViewModel));
            }
        }

        /// <summary>
        /// Reads through PageSetViewModel and has no field of its own. Setting it copies the page
        /// set's layout values into SnapLayout before building the new PageSetViewModel, so that
        /// view model is created against an already-updated layout.
        /// </summary>
        public PageSet PageSet
        {
            get => PageSetViewModel?.PageSet;
            set
            {
                if (Equals(PageSet, value))
                {
                    return;
                }

                if (value == null)
                {
                    PageSetViewModel = null;
                }
                else
                {
                    if (_offscreenViewModel != null)
                    {
                        // The offscreen view model speaks cues in the language of the new page
                        // set.
                        _offscreenViewModel.AudioCueLanguage = value.LanguageModel.Name;
                    }

                    SnapLayout.MarginFactor = value.GridMarginFactor;
                    SnapLayout.GridPageGridDimension = value.ActivePageLayoutSetting.GridDimension;
                    SnapLayout.PageSetGridDimension = value.GridDimension;
                    SnapLayout.ToolBarGridDimension = value.ToolBarGridDimension;
                    SnapLayout.ToolbarLocation = value.ActiveToolBarLocation;
                    SnapLayout.MessageBarVisible = value.ActiveMessageBarVisible;

                    PageSetViewModel = new PageSetViewModel(value, SnapLayout, false);
                    // The top bar and editor panel are dereferenced without a check here, so both
                    // must exist whenever a page set is assigned.
                    TopBarViewModel.PageSetViewModel = PageSetViewModel;
                    EditorPanelViewModel.PageSetViewModel = PageSetViewModel;
                }

                // The old binding is disposed even when value is null, so a cleared page set stops
                // feeding Mode.
                _pageSetBinding?.Dispose();
                _pageSetBinding = null;

                if (value != null)
                {
                    _pageSetBinding = new SimpleOneWayBindingContext<SnapViewModel, PageSet>(this, value, PageSetBindingDescription, true);
                }

                RaisePropertyChanged(nameof(AudioCueLanguage));
                RaisePropertyChanged(nameof(PageSet));
            }
        }

        /// <summary>
        /// Halts speech and queued output when leaving a real mode. It then syncs the editor panel
        /// and visibility, opens the vocabulary planner for VocabPlannerEdit, recolors
        /// notifications and runs the edit-mode dialog chain.
        /// </summary>
        public PageSetMode Mode
        {
            get => _mode;
            set
            {
                if (_mode == value)
                {
                    return;
                }

                // About to change modes, so we want to tell s.a.s to clear everything it's currently put in the builder, and
                // also cancel any currently playing and queued audio
                if (_mode != PageSetMode.None && _mode != PageSetMode.VocabPlannerEdit)
                {
                    CoreIoc.Provider.Resolve<ISnapSas>().Sas.HaltAll();
                }

                _mode = value;
                RaisePropertyChanged(nameof(Mode));

                // The editor panel is dereferenced without a check, so it must exist whenever the
                // mode changes.
                EditorPanelViewModel.Mode = _mode;
                // Only Edit expands the editor; every other mode collapses it.
                EditorVisibilityState = _mode == PageSetMode.Edit ? EditorVisibilityState.Expanded : EditorVisibilityState.Collapsed;

                if (value == PageSetMode.VocabPlannerEdit)
                {
                    // The planner's close callback clears the property, and that setter rebuilds
                    // the chrome and returns to Use mode.
                    VocabPlannerModeViewModel = new VocabPlannerModeViewModel(PageSet, SnapLayout, () => VocabPlannerModeViewModel = null);
                }

                SetNotificationColors();
                // Runs in the background; it bails out until AppLoaded is true.
                MaybeShowCaregiverDialog().FireAndForget(_logger);
            }
        }

        public CopyToViewModel CopyToViewModel
        {
            get => _copyToViewModel;
            set
            {
                if (Equals(_copyToViewModel, value))
                {
                    return;
                }

                _copyToViewModel = value;
                RaisePropertyChanged(nameof(CopyToViewModel));
            }
        }

        /// <summary>
        /// Tells the access method a mode change is starting before anything else. Leaving a mode
        /// restores the top bar and drops the copy-to view model; entering one creates the copy-to
        /// view model and hides the top bar. A switch between two modes does both in turn.
        /// </summary>
        public ICopyToMode CopyToMode
        {
            get => _copyToMode;
            private set
            {
                if (Equals(_copyToMode, value))
                {
                    return;
                }

                AccessMethod?.OnScreenModelNotification(ScreenModelNotification.ModeChangeStarted, null);

                if (_copyToMode != null)
                {
                    _copyToMode = null;
                    RaisePropertyChanged(nameof(CopyToMode));

                    TopBarViewModel = new TopBarViewModel(_globalSettings, _dialogPresenter) { PageSetViewModel = PageSetViewModel };
                    TopBarViewModel.Localize();
                    CopyToViewModel = null;
                }

                if (value == null)
                {
                    return;
                }

                _copyToMode = value;
                RaisePropertyChanged(nameof(CopyToMode));

                CopyToViewModel = new CopyToViewModel(PageSetViewModel, SnapLayout);
                TopBarViewModel = null;
            }
        }

        string _audioCue;

        public string AudioCue
        {
            get => _audioCue;
            private set
            {
                if (string.Equals(_audioCue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _audioCue = value;
                RaisePropertyChanged(nameof(AudioCue));
            }
        }

        /// <summary>
        /// Dereferences PageSet, so it needs a loaded page set.
        /// </summary>
        public string AudioCueLanguage => PageSet.LanguageModel.Name;

        public IBritezaSound AudioCueRecording { get; }

        /// <summary>
        /// Moves the scan menu delegate from the outgoing scanning method to the incoming one. Only
        /// proactive methods get this view model as their root group; for other methods the setter
        /// stops after storing the value.
        /// </summary>
        public IAccessMethod AccessMethod
        {
            get => _accessMethod;
            set
            {
                if (Equals(_accessMethod, value))
                {
                    return;
                }

                if (_accessMethod is ScanningAccessMethod oldScanningAccessMethod)
                {
                    oldScanningAccessMethod.ScanMenuDelegate = null;
                }

                _accessMethod = value;
                RaisePropertyChanged(nameof(AccessMethod));

                if (_accessMethod is not IProactiveAccessMethod proactiveAccessMethod)
                {
                    return;
                }

                proactiveAccessMethod.SetRootGroup(this);

                if (proactiveAccessMethod is ScanningAccessMethod scanningAccessMethod)
                {
                    scanningAccessMethod.ScanMenuDelegate = this;
                }
            }
        }

        AccessMethodState _accessMethodState;

        public AccessMethodState AccessMethodState
        {
            get => _accessMethodState;
            set
            {
                if (_accessMethodState == value)
                {
                    return;
                }

                _accessMethodState = value;
                RaisePropertyChanged(nameof(AccessMethodState));
            }
        }

        /// <summary>
        /// Only the Up menu item has a visual here. A primary highlight shows the up-level overlay
        /// at the proposed bounds, and any other highlight state removes it.
        /// </summary>
        public void AccessibilityHighlight(ScanMenuItem menuItem, HighlightInfo highlightInfo, BritezaAccessRect proposedBounds)
        {
            if (menuItem == ScanMenuItem.Up)
            {
                ScanningUpLevelViewModel = highlightInfo.State == HighlightState.Primary ? new ScanningUpLevelViewModel(proposedBounds) : null;
            }
        }

        /// <summary>
        /// Speaks the Up cue in the current page's language. With no page, the language is null and
        /// null is passed for both culture and language name.
        /// </summary>
        public void PlayAccessibilityCue(ScanMenuItem menuItem, AccessibilityCueOptions options, Action finished)
        {
            if (menuItem == ScanMenuItem.Up)
            {
                var language = PageSet?.Navigator?.CurrentPage?.LanguageModel;
                var audioCue = Localizer.Instance.Localize("UpLevelCue", language?.CultureInfo);
                _accessibilityCueService.PlayAccessibilityCue(options, () => false, audioCue, null, language?.Name, finished);
            }
        }

        /// <summary>
        /// Plays the selection sound only when the user's settings enable it. A null user or null
        /// settings skip it.
        /// </summary>
        public void AccessibilitySelect(ScanMenuItem menuItem)
        {
            if (User?.Settings?.GetSelectionFeedbackSound() == true)
            {
                _accessibilityCueService.PlayAccessibilitySelectionSound();
            }
        }

        #region IAccessItUiDelegate
        /// <summary>
        /// Opens a device picker and completes with the chosen device, or with null when the picker
        /// is not confirmed with OK.
        /// </summary>
        async Task<IAccessItDevice> IAccessItUiDelegate.QueryForDevice(IAccessItDeviceScanner deviceScanner)
        {
            // Don't allow concurrent device picker requests
            if (_accessDeviceQueryTcs != null)
            {
                // Concurrent callers share the pending picker's result rather than opening a
                // second picker.
                return await _accessDeviceQueryTcs.Task;
            }

            _accessDeviceQueryTcs = new TaskCompletionSource<IAccessItDevice>();

            _accessItDevicePickerViewModel = new AccessItDevicePickerViewModel(deviceScanner, PageSetViewModel, result =>
            {
                IAccessItDevice selectedDevice = null;
                if (result == ModalResult.Ok)
                {
                    selectedDevice = _accessItDevicePickerViewModel.SelectedDevice;
                }

                _dialogPresenter.CloseDialog(_accessItDevicePickerViewModel);
                _accessItDevicePickerViewModel = null;

                // Completing the shared source hands the same device to every caller awaiting it.
                _accessDeviceQueryTcs.SetResult(selectedDevice);
            });

            _dialogPresenter.ShowDialog(new StandardDialogInfo(_accessItDevicePickerViewModel));
            var selectedDevice = await _accessDeviceQueryTcs.Task;
            // Cleared after the await, so the next query opens a new picker.
            _accessDeviceQueryTcs = null;
            return selectedDevice;
        }

        /// <summary>
        /// Maps the notification kind to localized text and queues it, unless the same text is
        /// already on screen.
        /// </summary>
        void IAccessItUiDelegate.Notify(AccessItNotification notification)
        {
            UINotification UiNotificationToAccessItNotification()
            {
                switch (notification)
                {
                    case AccessItNotification.DeviceConnected:
                        return UINotification.Create(Strings.AccessItConnectedMessage);
                    case AccessItNotification.DeviceDisconnected:
                        return UINotification.Create(Strings.AccessItDisconnectedMessage);
                    case AccessItNotification.FailedNotSend:
                        return UINotification.Create(Strings.AccessItFailureToSendMessage);
                    case AccessItNotification.BluetoothNotAvailable:
                        return UINotification.Create(Strings.AccessItBluetoothNotAvailableMessage);
                    default:
                        return null;
                }
            }

            var uiNotification = UiNotificationToAccessItNotification();
            // Ordinal text comparison, so a repeated connect or disconnect message is not queued a
            // second time while it is still showing.
            if (_notificationPublishingService.CurrentNotification == null || !_notificationPublishingService.CurrentNotification.MessageText.Equals(uiNotification.MessageText, StringComparison.Ordinal))
            {
                _notificationPublishingService.QueueNotification(uiNotification);
            }
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// Becoming active resumes the access method; resigning active suspends it.
        /// </summary>
        public Task OnAppDidBecomeActive()
        {
            _logger.LogTrace($"SnapViewModel.OnApplicationDidBecomeActive");
            return SuspendAccessMethod(false);
        }

        public Task OnAppWillResignActive()
        {
            _logger.LogTrace($"SnapViewModel.OnApplicationWillResignActive");
            return SuspendAccessMethod(true);
        }
        #endregion

        /// <summary>
        /// Shows a confirmation dialog on the main thread with access dropped to touch. OK opens
        /// the full EULA dialog and waits for it. The task result reports only whether the
        /// confirmation was accepted, not whether the EULA was.
        /// </summary>
        public Task<bool> ShowFeatureEulaConfirmationDialogAsync(ILocalizedTextProvider titleProvider, ILocalizedTextProvider messageProvider)
        {
            // Continuations run asynchronously, so a caller resuming on this task does not run
            // inline inside the dialog callback.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            InvokeOnMainThread(() =>
            {
                _logger.LogInformation($"Showing EULA confirmation dialog...");

                var prevAccessMethod = User.AccessMethodType;

                if (prevAccessMethod != AccessMethodType.Touch)
                {
                    User.AccessMethodType = AccessMethodType.Touch;
                }

                _eulaConfirmationDialogViewModel = new AlertDialogViewModel(titleProvider, messageProvider, "GenericOK", "GenericCancel",
                    async result =>
                    {
                        if (prevAccessMethod != AccessMethodType.Touch)
                        {
                            User.AccessMethodType = prevAccessMethod;
                        }

                        _dialogPresenter.CloseDialog(_eulaConfirmationDialogViewModel);

                        if (result == ModalResult.Ok)
                        {
                            // Completion waits until the EULA dialog closes, so callers resume
                            // only after both dialogs are gone.
                            await ShowEulaDialogAsync();    
                        }
                        else
                        {
                            _logger.LogInformation("User declined EULA confirmation");
                        }

                        tcs.SetResult(result == ModalResult.Ok);
                    });

                _dialogPresenter.ShowDialog(new StandardDialogInfo(_eulaConfirmationDialogViewModel));
            });

            return tcs.Task;
        }

        /// <summary>
        /// Injected keys always pass. Real keys are blocked while any dialog is open; otherwise the
        /// page set view model decides, and true is used when none is loaded.
        /// </summary>
        bool IKeyboardFilter.CanHandleKeyEvent(IKeyEvent args)
        {
            if (args is InjectedKey)
            {
                return true;
            }

            if (_dialogPresenter.CurrentDialog != null)
            {
                return false;
            }

            return ((IKeyboardFilter)PageSetViewModel)?.CanHandleKeyEvent(args) ?? true;
        }

        bool IKeyboardFilter.CanHandleCharacterEvent(ICharacterEvent args)
        {
            if (args is InjectedCharacter)
            {
                return true;
            }

            if (_dialogPresenter.CurrentDialog != null)
            {
                return false;
            }

            return ((IKeyboardFilter)PageSetViewModel)?.CanHandleCharacterEvent(args) ?? true;
        }

        /// <summary>
        /// Relocalizes every child view model and open dialog, the whiteboard editor and
        /// walkthrough, and the secondary display and app store services. Used at construction, on
        /// locale change and after the scan group editor returns to Edit.
        /// </summary>
        public void Localize()
        {
            EditorPanelViewModel?.Localize();
            EditorSidePanelViewModel?.Localize();
            EditorSidePanelLabelsViewModel?.Localize();
            TopBarViewModel?.Localize();
            PageSetViewModel?.Localize();
            NewUserWizardViewModel?.Localize();
            foreach (var dialogInfo in _dialogPresenter.Dialogs)
            {
                dialogInfo.Dialog.TryLocalize();
            }
            WhiteboardEditorViewModel?.TryLocalize();
            GuidedWalkthroughViewModel?.Localize();
            CoreIoc.Provider.Resolve<ISecondaryDisplayController>().TryLocalize();
            CoreIoc.Provider.Resolve<IAppStore>().TryLocalize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Shows a confirmation dialog with the image and text keys for the requested power
        /// operation and completes with true only for OK. An operation outside the three cases gets
        /// empty keys and no image.
        /// </summary>
        async Task<bool> IPowerUiDelegate.CanDoOperation(PowerOperation action)
        {
            _canDoPowerOperationTcs = new TaskCompletionSource<bool>();
            IBritezaImage image = null;
            string titleKey = "";
            string descriptionKey = "";
            string actionButtonKey = "";

            switch (action)
            {
                case PowerOperation.Restart:
                    image = _resourceService.GetImage("restart_tophat.emf");
                    titleKey = "SystemOperationRestartDialogTitleKey";
                    descriptionKey = "SystemOperationRestartDialogDescKey";
                    actionButtonKey = "RestartDeviceBtnLabel";
                    break;
                case PowerOperation.Shutdown:
                    image = _resourceService.GetImage("power_tophat.emf");
                    titleKey = "SystemOperationShutdownDialogTitleKey";
                    descriptionKey = "SystemOperationShutdownDialogDescKey";
                    actionButtonKey = "ShutdownDeviceBtnLabel";
                    break;
                case PowerOperation.Sleep:
                    image = _resourceService.GetImage("sleep_tophat.emf");
                    titleKey = "SystemOperationSleepDialogTitleKey";
                    descriptionKey = "SystemOperationSleepDialogDescKey";
                    actionButtonKey = "SleepDeviceBtnLabel";
                    break;
            }

            _powerConfirmationViewModel = new AccessibleAlertDialogViewModel(PageSetViewModel, titleKey, descriptionKey, actionButtonKey, "GenericCancel", result =>
                {
                    _dialogPresenter.CloseDialog(_powerConfirmationViewModel);
                    _canDoPowerOperationTcs.SetResult(result == ModalResult.Ok);
                }, image);

            _dialogPresenter.ShowDialog(new PositionedDialogInfo(_powerConfirmationViewModel, () => _powerConfirmationViewModel.DialogFrame.Location));

            return await _canDoPowerOperationTcs.Task;
        }

        /// <summary>
        /// The close callback clears the property, so its setter rebuilds the chrome and schedules
        /// the return to Edit mode.
        /// </summary>
        public ScanGroupEditorViewModel FactoryScanGroupEditorViewModel() => new ScanGroupEditorViewModel(PageSetViewModel, SnapLayout, () => ScanGroupEditorViewModel = null);

        /// <summary>
        /// Unhooks every service event and subscription taken in the constructor and setters,
        /// disposes the bindings and timers, and cancels web initialization.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancelled first so a pending InitializeWeb stops at its next await. The source
                // is disposed and nulled at the end, which InitializeWeb also checks.
                _webInitializationCancellation?.Cancel();
                _symbolDrm.PremiumSymbolsStatusChanged -= OnPremiumSymbolsEnabled;
                _applicationEventService.UnRegisterApplicationEventHandler(this);

                if (_applicationVisibilityService != null)
                {
                    _applicationVisibilityService.ApplicationDidBecomeVisible -= OnApplicationDidBecomeVisible;
                }

                _appLauncherService.AppFailedToLaunch -= OnAppFailedToLaunch;

                _snapModelBinding?.Dispose();
                _snapModelBinding = null;

                _userBinding?.Dispose();
                _userBinding = null;

                _pageSetBinding?.Dispose();
                _pageSetBinding = null;

                _pageSetViewModelBinding?.Dispose();
                _pageSetViewModelBinding = null;

                _whiteboardEditingSubscription?.Dispose();
                _whiteboardEditingSubscription = null;

                _localeChangedWeakSubscription?.Dispose();
                _localeChangedWeakSubscription = null;

                _currentNotificationSubscription?.Dispose();
                _currentNotificationSubscription = null;

                _dialogPresenter.OnShowDialog -= OnDialogPresenterShowDialog;
                _dialogPresenter.OnCloseTopDialog -= OnDialogPresenterCloseTopDialog;

                _updatePremiumSymbolUsageAfterRefreshTimer?.Stop();
                _updatePremiumSymbolUsageAfterRefreshTimer?.Dispose();
                _updatePremiumSymbolUsageAfterRefreshTimer = null;

                _onScanGroupEditorClosedTimer?.Stop();
                _onScanGroupEditorClosedTimer?.Dispose();
                _onScanGroupEditorClosedTimer = null;

                _webInitializationCancellation?.Dispose();
                _webInitializationCancellation = null;
            }
        }

        /// <summary>
        /// Runs on the main thread. It makes the chosen descriptor the current user in Use mode,
        /// starts symbol set downloads and closes the wizard. A brand-new user then gets the guided
        /// walkthrough, while others get their access method straight away.
        /// </summary>
        public void SetNewUserAndCloseWizard(IUserDescriptor newUserDescriptor, bool isRestore)
        {
            InvokeOnMainThread(() =>
            {
                // Interaction stays disabled until the view lays out the new user's page set and
                // reports layout settled again.
                LayoutSettled = false;
                // Computed before SetCurrentUser replaces the user. A restore, or an existing
                // user, does not count as initial.
                var isInitialUser = _user == null && isRestore == false;

                _userService.SetCurrentUser(newUserDescriptor, PageSetMode.Use, isRestore);
                SymbolSetHelper.DownloadRelevantSymbolSetsAsync(_userService.CurrentUser.PageSet.GetDescriptor()).FireAndForget(_logger);
                NewUserWizardViewModel = null;

                // Do not start hardware scan if we're just hopping around in the new user wizard. 
                var isEyeGazeEnabledDeviceTask = isInitialUser && _userService.CurrentUser.Settings.AccessMethodType == AccessMethodType.GazeSelection
                    ? BritezaDeviceHelper.IsEyeGazeEnabledDeviceAsync() 
                    : Task.FromResult(false);

                // Initial user in the case of the New User Wizard. 
                if (isInitialUser)
                {
                    // When the walkthrough finishes, it may offer eye gaze calibration before
                    // starting access. It then shows a DRM or premium symbol message for the
                    // visible page.
                    GuidedWalkthroughViewModel = new GuidedWalkthroughViewModel(this, true, async () =>
                    {
                        GuidedWalkthroughViewModel = null;

                        if (await isEyeGazeEnabledDeviceTask)
                        {
                            _calibrationConfirmationViewModel = new AlertDialogViewModel("CalibrateTitle", "CalibrationConfirmationPrompt", "CalibrateTitle", "NotNow", result =>
                            {
                                _dialogPresenter.CloseDialog(_calibrationConfirmationViewModel);
                                _calibrationConfirmationViewModel = null;
                                // Access starts before the calibration applet is launched,
                                // whichever choice was made.
                                TryStartAccessMethod();

                                if (result == ModalResult.Ok)
                                {
                                    _appLauncherService.LaunchApp(new CalibrateApplet()).FireAndForget(_logger);
                                }
                            });

                            _dialogPresenter.ShowDialog(new StandardDialogInfo(_calibrationConfirmationViewModel));
                        }
                        else
                        {
                            TryStartAccessMethod();
                        }

                        if (await MaybeShowPageDrmMessage(PageUiState.Visible))
                        {
                            return;
                        }

                        _premiumSymbolUsageTracker.MaybeShowPremiumSymbolUsageMessage(PageUiState.Visible, PageType.Grid);
                    });
                }
                else
                {
                    // Existing or restored users skip the walkthrough and start their access
                    // method at once.
                    TryStartAccessMethod();
                }
            });
        }

        /// <summary>
        /// Closes the sync panel and enters edit mode with the page set downloader open. A passcode
        /// is asked first only when not in edit mode and editing is passcode-protected while sync
        /// is not.
        /// </summary>
        public void NavigateSyncShortcutToPageSetDownload()
        {
            TopBarViewModel.CloseSync();

            if (PageSet.Mode != PageSetMode.Edit && _globalSettings.PasscodeForEditing && !_globalSettings.PasscodeForSync)
            {
                // Captured from the live access method, with touch used when none is set. A
                // cancelled passcode entry restores it.
                var prevAccessMethod = _accessMethod?.Type ?? AccessMethodType.Touch;
                PageSet.User.AccessMethodType = AccessMethodType.Touch;

                void OnPasscodeViewModelModalResult(ModalResult result)
                {
                    _dialogPresenter.CloseDialog(_passcodeViewModel);
                    _passcodeViewModel = null; 

                    if (result == ModalResult.Ok)
                    {
                        EnterEditModeAndOpenPageSetForDownloadAsync().FireAndForget(_logger);
                    }
                    else
                    {
                        PageSet.User.AccessMethodType = prevAccessMethod;
                    }
                }

                _passcodeViewModel = new PasscodeViewModel(OnPasscodeViewModelModalResult, PasscodeMode.Entry);
                _dialogPresenter.ShowDialog(new StandardDialogInfo(_passcodeViewModel));
            }
            else
            {
                EnterEditModeAndOpenPageSetForDownloadAsync().FireAndForget(_logger);
            }
        }

        /// <summary>
        /// Without an update service, it opens the store page for the app, falling back to the
        /// developer's store page. If neither URL parses as an absolute URI, nothing happens. With
        /// the service, the in-app update dialog path is used.
        /// </summary>
        public Task HandleAppUpdateRequestAsync()
        {
            if (_appUpdateService == null)
            {
                var appIdentities = CoreIoc.Provider.Resolve<ISnapAppIdentitiesDelegate>();

                if (!Uri.TryCreate(appIdentities.AppStoreAppUrl, UriKind.Absolute, out var appStoreUri) &&
                    !Uri.TryCreate(appIdentities.AppStoreDeveloperUrl, UriKind.Absolute, out appStoreUri))
                {
                    return Task.CompletedTask;
                }

                return _appLauncherService.LaunchApp(appStoreUri, false);
            }

            return ShowUpgradeDialogAsync();
        }

        /// <summary>
        /// After any pending EULA dialog, walks the editor step by step: Edit mode, expanded panel,
        /// page set settings, the PageSet category, then the page set picker. It finally runs its
        /// download command, stopping early if a panel is not the expected type.
        /// </summary>
        async Task EnterEditModeAndOpenPageSetForDownloadAsync()
        {
            await MaybeShowEulaDialogAsync();

            if (PageSet.Mode != PageSetMode.Edit)
            {
                PageSet.Mode = PageSetMode.Edit;
            }

            if (EditorVisibilityState != EditorVisibilityState.Expanded)
            {
                EditorVisibilityState = EditorVisibilityState.Expanded;
            }

            if (EditorPanelViewModel.EditorPanelMode != EditorPanelMode.PageSetSettings)
            {
                EditorPanelViewModel.EditorPanelMode = EditorPanelMode.PageSetSettings;
            }

            if (EditorPanelViewModel.EditorViewModel is not PageSetSettingsPanelViewModel settingsPanelViewModel)
            {
                return;
            }

            if (settingsPanelViewModel.SelectedCategory.Value != PageSetSettingsCategory.PageSet)
            {
                // Category list is expected to contain a PageSet entry; First throws if it does
                // not.
                settingsPanelViewModel.SelectedCategory = settingsPanelViewModel.Categories.First(category => category.Value == PageSetSettingsCategory.PageSet);
            }

            if (settingsPanelViewModel.EditorViewModel is not PageSetSettingsViewModel settingsViewModel)
            {
                return;
            }

            if (settingsViewModel.SubEditorViewModel is not PageSetPickerViewModel)
            {
                settingsViewModel.ShowSubEditor(PageSetSettingsSubEditorType.PageSet);
            }

            (settingsViewModel.SubEditorViewModel as PageSetPickerViewModel)?.DownloadPageSetCommand.Execute();
        }


        #region EULA

        /// <summary>
        /// Queues the EULA toast unless the startup EULA flag is already set.
        /// </summary>
        void MaybeShowEulaNotification()
        {
            // We check the flags here as opposed in the start of startup because we don't require internet to accept it 
            if (_globalSettings.Breadcrumbs.Flags.HasFlag(BreadcrumbFlags.EulaShownAtStartup))
            {
                return;
            }

            _notificationPublishingService.QueueNotification(UINotification.Create(Strings.EulaStartupToastMessage));
        }

        /// <summary>
        /// Shows the EULA full screen with access dropped to touch, and records acceptance only on
        /// OK. The task result is true however the dialog closes, so callers read it as meaning a
        /// dialog was shown.
        /// </summary>
        async Task<bool> ShowEulaDialogAsync()
        {
            _logger.LogInformation($"Showing EULA dialog...");
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            var prevAccessMethod = PageSet.User.AccessMethodType;
            if (prevAccessMethod != AccessMethodType.Touch)
            {
                PageSet.User.AccessMethodType = AccessMethodType.Touch;
            }

            // Get the URI
            var uri = await _snapApplication.GetStaticUri(SnapStaticUri.Eula, CancellationToken.None).ConfigureAwait(false);
            // The URI comes from an await with ConfigureAwait(false). The dialog may therefore be
            // created and shown off the original context.
            _eulaDialogViewModel = new WebDialogViewModel("EndUserLicenceAgreement", uri.Uri, result =>
            {
                if (result == ModalResult.Ok)
                {
                    _logger.LogInformation($"User has accepted EULA");
                    _globalSettings.AcceptEula();
                }
                else
                {
                    _logger.LogInformation($"User has not accepted EULA");
                }

                _dialogPresenter.CloseDialog(_eulaDialogViewModel);

                _eulaDialogViewModel = null;
                if (prevAccessMethod != AccessMethodType.Touch)
                {
                    PageSet.User.AccessMethodType = prevAccessMethod;
                }

                tcs.TrySetResult(true);
            });

            _dialogPresenter.ShowDialog(new FullScreenDialogInfo(_eulaDialogViewModel));

            return await tcs.Task.ConfigureAwait(false);
        }

        #endregion

        void OnLocaleChanged(object sender, Localizer.LocaleChangedEventArgs localeChangedEventArgs) => Localize();

        /// <summary>
        /// At most one activation key dialog per instance. It returns false without starting work
        /// when the dialog was already shown or no migration is needed.
        /// </summary>
        Task<bool> MaybeRegisterSideloadMigrationPurchases()
        {
            if (_hasShownActivationKeyDialog)
            {
                return Task.FromResult(false);
            }

            var SnapSideloadMigrationProductSource = CoreIoc.Provider.Resolve<SnapSideloadMigrationProductSource>();
            if (!SnapSideloadMigrationProductSource.SideloadPurchaseMigrationNeeded())
            {
                return Task.FromResult(false);
            }

            return MaybeRegisterSideloadMigrationPurchasesAsync(SnapSideloadMigrationProductSource);
        }

        /// <summary>
        /// Generates a license from the migration receipt, then reads the activation key from the
        /// store. It returns false if any step fails or the store does not hand out activation
        /// keys.
        /// </summary>
        async Task<bool> MaybeRegisterSideloadMigrationPurchasesAsync(SnapSideloadMigrationProductSource sideloadMigrationProductSource)
        {
            if (await sideloadMigrationProductSource.GenerateLicenseKeyAndUpdateAttachmentFromMigrationReceipt() == false)
            {
                return false;
            }

            if (CoreIoc.Provider.Resolve<IAppStore>() is not IActivationKeyAppStore activationKeyAppStore)
            {
                return false;
            }

            var activationKey = await activationKeyAppStore.GetActivationKeyAsync();

            if (string.IsNullOrEmpty(activationKey))
            {
                return false;
            }

            // The dialog is posted to the main thread, and true is returned without waiting for it
            // to appear. The once-only flag is set only once the dialog is shown.
            InvokeOnMainThread(() =>
            {
                _registeredActivationKeyDialogViewModel = new RegisteredActivationKeyDialogViewModel(modalResult =>
                {
                    _dialogPresenter.CloseDialog(_registeredActivationKeyDialogViewModel);
                    _registeredActivationKeyDialogViewModel = null;
                }, activationKey);

                _dialogPresenter.ShowDialog(new StandardDialogInfo(_registeredActivationKeyDialogViewModel));
                _hasShownActivationKeyDialog = true;
            });

            return true;
        }

        /// <summary>
        /// Runs after each mode change once the app is loaded. A DRM message can stop it in any
        /// mode. Only in Edit mode does it continue to the EULA, sideload migration and upgrade
        /// prompts, and the first of these to show a dialog ends the chain.
        /// </summary>
        async Task MaybeShowCaregiverDialog()
        {
            if (!AppLoaded)
            {
                return;
            }

            if (await MaybeShowPageDrmMessage(PageUiState.Visible))
            {
                return;
            }

            if (_mode != PageSetMode.Edit)
            {
                return;
            }

            if (await MaybeShowEulaDialogAsync())
            {
                return;
            }

            if (await MaybeRegisterSideloadMigrationPurchases())
            {
                return;
            }

            await MaybeShowUpgradeMessage();
        }

        /// <summary>
        /// Returns false without a dialog once the startup EULA flag is set.
        /// </summary>
        Task<bool> MaybeShowEulaDialogAsync()
        {
            if (_globalSettings.Breadcrumbs.Flags.HasFlag(BreadcrumbFlags.EulaShownAtStartup))
            {
                return Task.FromResult(false);
            }

            return ShowEulaDialogAsync();
        }

        /// <summary>
        /// Shows the upgrade dialog at most once per instance, clearing the flag only if a dialog
        /// actually appeared.
        /// </summary>
        async Task<bool> MaybeShowUpgradeMessage()
        {
            if (!ShowUpdateAvailableDialog)
            {
                return false;
            }

            var dialogShown = await ShowUpgradeDialogAsync();

            if (dialogShown)
            {
                ShowUpdateAvailableDialog = false;
            }

            return dialogShown;
        }

        /// <summary>
        /// Returns true only when the update service exists and reports an update, after queuing
        /// the dialog.
        /// </summary>
        async Task<bool> ShowUpgradeDialogAsync()
        {
            if (_appUpdateService == null)
            {
                return false;
            }

            if (!await _appUpdateService.IsUpdateAvailableAsync())
            {
                return false;
            }

            _updateDialogViewModel = new SnapUpdateDialogViewModel(modalResult =>
            {
                _dialogPresenter.CloseDialog(_updateDialogViewModel);
                _updateDialogViewModel = null;
            });

            _dialogPresenter.ShowDialog(new StandardDialogInfo(_updateDialogViewModel));
            return true;
        }

        /// <summary>
        /// Returns true when it showed a dialog for the current page's DRM status. Returns false
        /// with no current page, when messages are not allowed, or for any status not handled
        /// below.
        /// </summary>
        async Task<bool> MaybeShowPageDrmMessage(PageUiState state)
        {
            if (PageSet?.Navigator?.CurrentPage is not Page page)
            {
                return false;
            }

            if (CanShowPageDrmProtectionMessage(state))
            {
                var productInfo = await page.GetProductInfo();

                // Tampered pages are always blocked. Pre-release pages are blocked only when
                // IsPreReleaseContentRestricted holds. Unlicensed pages offer the matching page
                // set product instead.
                if (productInfo.DrmStatus == PageDrmStatus.Tampered ||
                    (productInfo.DrmStatus == PageDrmStatus.PreRelease && IsPreReleaseContentRestricted()))
                {
                    ShowInvalidPageDialog(productInfo.DrmStatus);
                    return true;
                }

                if (productInfo.DrmStatus == PageDrmStatus.NotLicensed)
                {
                    ShowPageSetProductDialog(productInfo.Product.GetValueOrDefault());
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Messages are suppressed during the walkthrough or wizard, for non-visible pages, in Edit
        /// or None mode, and while the scan group editor close timer is pending.
        /// </summary>
        bool CanShowPageDrmProtectionMessage(PageUiState state)
        {
            if (GuidedWalkthroughViewModel != null)
            {
                return false;
            }

            if (NewUserWizardViewModel != null)
            {
                return false;
            }

            if (state != PageUiState.Visible)
            {
                return false;
            }

            if (Mode == PageSetMode.Edit || Mode == PageSetMode.None)
            {
                return false;
            }

            // Scangroup editor relies on timing to delay setting the page visibility so that the overlay can be properly animated
            // Without this check, it's possible to see a page drm locked message through the scan group editor
            if (_onScanGroupEditorClosedTimer != null)
            {
                return false;
            }

            return true;
        }

        void ShowPageSetProductDialog(SnapProduct product)
        {
            // Only the two page set products have a store entry; any other product is ignored.
            var productType = PageSetLicensingHelper.PageSetAppStoreProductFromSnapProduct(product);

            if (productType == SnapAppStoreProductType.Unknown)
            {
                return;
            }

            // Skips when the user has no page set or a product dialog is already open, so repeated
            // page visits do not stack dialogs.
            if (((IPageSetManagement)User)?.PageSet == null || _pageSetProductViewModel != null)
            {
                return;
            }

            // Restored after the dialog closes. It comes from the user's settings, not from the
            // live method.
            var prevAccessMethod = User.Settings.AccessMethodType;

            if (PageSet.ModeSupportsAccessMethod())
            {
                User.AccessMethodType = AccessMethodType.Touch;
            }

            // Purchased state is read before the dialog reference is cleared. Without a purchase,
            // the user goes back a page, or into Edit mode if there is no page to go back to.
            void ModalResultCallback(ModalResult result)
            {
                var productPurchased = _pageSetProductViewModel.StoreProductViewModel.ProductState == StoreProductState.Purchased;
                _dialogPresenter.CloseDialog(_pageSetProductViewModel);
                _pageSetProductViewModel = null;
                User.AccessMethodType = prevAccessMethod;

                if (!productPurchased)
                {
                    if (PageSet.Navigator.CanNavigateBack())
                    {
                        PageSet.Navigator.GoBack();
                    }
                    else
                    {
                        PageSet.Mode = PageSetMode.Edit;
                    }
                }
            }

            _pageSetProductViewModel = new PageSetProductDialogViewModel(ModalResultCallback, productType, PageSet.Navigator.CanNavigateBack());
            _dialogPresenter.ShowDialog(new StandardDialogInfo(_pageSetProductViewModel));
        }

        /// <summary>
        /// Shows one invalid-page dialog at a time, for pre-release or tampered pages, naming the
        /// page. Closing restores the configured access method and goes back a page, or enters Edit
        /// mode if it cannot.
        /// </summary>
        void ShowInvalidPageDialog(PageDrmStatus pageDrmStatus)
        {
            // Don't want to flood the dialog view stack
            if (User == null || PageSet == null || _invalidPageViewModel != null)
            {
                return;
            }

            switch (pageDrmStatus)
            {
                // Handle Upgrade Required & Unauthorized

                case PageDrmStatus.PreRelease:
                case PageDrmStatus.Tampered:
                    var prevAccessMethod = User.Settings.AccessMethodType;

                    if (PageSet.ModeSupportsAccessMethod())
                    {
                        User.AccessMethodType = AccessMethodType.Touch;
                    }

                    var currentPage = PageSet.Navigator.CurrentPage;
                    // Finds the page name by matching the current page's unique id in the page
                    // set's page list.
                    var pageDescription = PageSetQueries.GetPageInfo(PageSet).FirstOrDefault(pageInfo => pageInfo.PageUniqueId == currentPage.UniqueId);

                    _invalidPageViewModel = new InvalidPageDialogViewModel(modalResult =>
                    {
                        _dialogPresenter.CloseDialog(_invalidPageViewModel);
                        _invalidPageViewModel = null;
                        User.AccessMethodType = prevAccessMethod;

                        if (PageSet.Navigator.CanNavigateBack())
                        {
                            PageSet.Navigator.GoBack();
                        }
                        else
                        {
                            PageSet.Mode = PageSetMode.Edit;
                        }
                    }, pageDescription.PageName, PageSet.Navigator.CanNavigateBack(), pageDrmStatus);

                    _dialogPresenter.ShowDialog(new StandardDialogInfo(_invalidPageViewModel));

                    return;
            }
        }

        /// <summary>
        /// Restricted only in non-production builds where power user mode is on and its
        /// allow-pre-release override is off.
        /// </summary>
        bool IsPreReleaseContentRestricted() =>
            AppBuildProperties.ReleasePhase != ReleasePhase.Production &&
            _globalSettings.PowerUser.IsEnabled &&
            !_globalSettings.PowerUser.OverrideAllowPreReleaseContent;

        /// <summary>
        /// Logs the request, then forwards it to the application, which suspends or resumes the
        /// access method.
        /// </summary>
        public Task SuspendAccessMethod(bool suspend)
        {
            _logger.LogTrace($"SuspendAccessMethod: Suspend: {suspend}, Visible: {ApplicationVisible}, Access Method: {User?.AccessMethodType}");

            return _snapApplication.SuspendAccessMethod(suspend);
        }

        /// <summary>
        /// Yields first so the caller in TryEnableAppReadyState can finish. Only alpha builds run
        /// the check. A build date of DateTime.MaxValue is skipped before AddDays is reached, since
        /// adding 90 days to it would overflow. Otherwise the dialog appears from day 90 after the
        /// build date.
        /// </summary>
        async Task CheckAlphaExpirationStatus()
        {
            await Task.Yield();

            if (AppBuildProperties.AppType != AppType.Alpha || AppBuildProperties.BuildDate == DateTime.MaxValue || DateTime.Now < AppBuildProperties.BuildDate.AddDays(90))
            {
                return;
            }

            // Dismissing the dialog clears the field and then throws from the result callback.
            _alphaExpiredAlertDialogViewModel = new AlertDialogViewModel("ReviewAppExpiredTitle", "ReviewAppExpiredDescription", "GenericOK", null, result =>
            {
                _alphaExpiredAlertDialogViewModel = null;
                throw new Exception("Review app expired");
            });

            _dialogPresenter.ShowDialog(new StandardDialogInfo(_alphaExpiredAlertDialogViewModel));
        }

        /// <summary>
        /// Toggles the labels overlay: creates it over the current side panel when absent, removes
        /// it when present.
        /// </summary>
        void ToggleEditorSidePanelLabels()
        {
            if (EditorSidePanelLabelsViewModel == null)
            {
                EditorSidePanelLabelsViewModel = new EditorSidePanelLabelsViewModel(EditorSidePanelViewModel);
            }
            else
            {
                EditorSidePanelLabelsViewModel = null;
            }
        }

        /// <summary>
        /// The close callback clears whiteboard editing on the page set itself, not on the property
        /// here.
        /// </summary>
        WhiteboardEditorViewModel FactoryWhiteboardEditorViewModel() => new WhiteboardEditorViewModel(PageSet, PageSetViewModel, () => PageSet.WhiteboardEditing = false);

        /// <summary>
        /// Marks voices ready once speech reports its voices loaded, completing one of the four
        /// readiness conditions.
        /// </summary>
        async Task WaitForVoices()
        {
            await CoreIoc.Provider.Resolve<ISnapSas>().VoicesLoaded();
            VoicesReady = true;
        }

        /// <summary>
        /// Waits one second after load, then caches URIs and refreshes purchases in sequence.
        /// Cancellation ends it silently, and other errors are only logged.
        /// </summary>
        async Task InitializeWeb()
        {
            if (_webInitializationCancellation == null)
            {
                _logger.LogWarning($"InitializeWeb called after view model is disposed.");
                return;
            }

            var cancellationToken = _webInitializationCancellation.Token;
            
            try
            {
                // Honours the dispose token, so a view model disposed during the delay stops
                // without touching the network.
                await Task.Delay(1000, cancellationToken);
            
                // Done between initializations to reduce race condition issues
                await _snapApplication.MaybeCacheUris(cancellationToken);
                await _snapApplication.UpdateQuadaDorPurchases(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // We don't need to bother the user with any info logging in this circumstance. 
            }
            catch (Exception e)
            {
                _logger.LogWarning("InitializeWeb Error - " + e.Message);
            }
        }

        /// <summary>
        /// Sends one profile update and one started event, built from the current user's access
        /// method, page set details and voice engine. With no user, both are sent with an empty
        /// data set.
        /// </summary>
        async Task ReportStartupMetrics()
        {
            // Try to update profile and track app started event only once.
            if (_startupMetricsReported)
            {
                return;
            }

            // Set before any await, so a second call made while the first is still awaiting
            // returns at once.
            _startupMetricsReported = true;

            var data = new Dictionary<string, object>();

            if (User is not null)
            {
                var ttsMgr = CoreIoc.Provider.Resolve<ITtsMngr>();
                data["access_method"] = User.Settings.AccessMethodType.ToString();
                // Missing page set values are reported as the literal Unknown rather than left
                // out.
                data["pageset_id"] = User.PageSet?.ContentIdentifier ?? "Unknown";
                data["pageset_version"] = User.PageSet?.ContentVersion ?? "Unknown";
                data["pageset_friendly_name"] = User.PageSet?.FriendlyName ?? "Unknown";
                data["pageset_language"] = User.PageSet?.Language ?? "Unknown";
                // Voice is looked up by the page set's language, or by an empty key when there is
                // no page set.
                data["voice_vendor"] = ttsMgr.GetEngine(User.SpeechVoices[User.PageSet?.Language ?? string.Empty].Info?.EngineUid)?.Info?.DisplayName;
            }

            var mixPanelService = CoreIoc.Provider.Resolve<IMixPanelService>();
            await mixPanelService.UpdateProfileAsync(data).ConfigureAwait(false);
            await mixPanelService.TrackEventAsync(MixPanelEvents.ApplicationStarted, data).ConfigureAwait(false); // Send when app has loaded and dependencies are initialized.
        }

        /// <summary>
        /// Uses the configured method when the page set mode supports access methods, touch
        /// otherwise, then reruns the readiness check.
        /// </summary>
        void TryStartAccessMethod()
        {
            User.AccessMethodType = PageSet.ModeSupportsAccessMethod() ? User.Settings.AccessMethodType : AccessMethodType.Touch;
            TryEnableAppReadyState();
        }

        bool IPremiumSymbolUsageHost.IsGuidedWalkthroughActive => GuidedWalkthroughViewModel != null;

        bool IPremiumSymbolUsageHost.CanShowPurchaseDialogForProduct(SnapAppStoreProductType product) =>
            PremiumSymbolProductDialogViewModel.CanShowPurchaseDialogForProduct(product);

        void IPremiumSymbolUsageHost.ForceShowPurchaseDialogForProduct(SnapAppStoreProductType product) =>
            PremiumSymbolProductDialogViewModel.ForceShowPurchaseDialogForProduct(product);

        void IPremiumSymbolUsageHost.ShowPremiumSymbolPurchaseMenu(SnapAppStoreProductType product) =>
            ShowPremiumSymbolPurchaseMenu(product);

        /// <summary>
        /// Shows one premium symbol purchase dialog at a time, with access dropped to touch while
        /// open. The one product handled uses activation key wording on Windows and purchase
        /// wording elsewhere; other products return early.
        /// </summary>
        void ShowPremiumSymbolPurchaseMenu(SnapAppStoreProductType product)
        {
            if (_premiumSymbolViewModel != null || User == null || PageSet == null)
            {
                return;
            }

            var prevAccessMethod = User.AccessMethodType;

            if (PageSet.ModeSupportsAccessMethod())
            {
                User.AccessMethodType = AccessMethodType.Touch;
            }

            StoreProductViewModel storeProductViewModel = null;

            if (product == SnapAppStoreProductType.MetacomPerpetual)
            {
                var deviceOS = CoreIoc.Provider.Resolve<IDevice>().GetInfo().OperatingSystem;
                var metacomPurchaseNeeded = false;
                var showGenericPremiumSymbolMessage = true;
                var utilizedMetacomKey = "MetacomPurchaseNotificationText";
                // On Windows the dialog asks for an activation key, marks a purchase as needed and
                // hides the generic premium symbol message.
                if (deviceOS == OperatingSystem.Windows)
                {
                    metacomPurchaseNeeded = true;
                    showGenericPremiumSymbolMessage = false;
                    utilizedMetacomKey = "MetacomActivationKeyNotificationText";
                }

                storeProductViewModel = new StoreProductViewModel(SnapAppStoreProductType.MetacomPerpetual,
                    _resourceService.GetImage("Metacom_Icon_White.png"), "MetacomSymbolsName", utilizedMetacomKey,
                    metacomPurchaseNeeded, showGenericPremiumSymbolMessage);
            }
            else
            {
                return;
            }

            // Closing the dialog restores the live access method captured before it opened.
            void ModalResultCallback(ModalResult result)
            {
                _dialogPresenter.CloseDialog(_premiumSymbolViewModel);
                _premiumSymbolViewModel = null;
                User.AccessMethodType = prevAccessMethod;
            }

            _premiumSymbolViewModel = new PremiumSymbolProductDialogViewModel(storeProductViewModel, PageSet.Mode != PageSetMode.Edit,true,ModalResultCallback);

            _dialogPresenter.ShowDialog(new StandardDialogInfo(_premiumSymbolViewModel));
        }

        /// <summary>
        /// Refreshes premium symbol status in the top bar and page set. Disabled products are
        /// batched for 500 ms into a single usage reprocessing call, so a run of notifications
        /// triggers one refresh.
        /// </summary>
        void OnPremiumSymbolsEnabled(SnapProduct associatedProduct, bool enabled)
        {
            TopBarViewModel?.RefreshPremiumSymbolStatus(associatedProduct, enabled);
            PageSetViewModel?.RefreshPremiumSymbolStatus(associatedProduct, enabled);

            // Several premium symbol products can be enabled at once if restoring purchases
            if (!enabled)
            {
                // While a batch timer is pending, later disabled products are appended to its list
                // rather than starting another timer.
                if (_updatePremiumSymbolUsageAfterRefreshTimer?.Tag is List<SnapProduct> productsBeingUpdated)
                {
                    productsBeingUpdated.Add(associatedProduct);
                }
                else
                {
                    _updatePremiumSymbolUsageAfterRefreshTimer = new UITimer(_mainThreadDispatcher)
                    {
                        Tag = new List<SnapProduct> { associatedProduct }
                    };

                    // 500 ms is a somewhat arbitrarily chosen artificial delay to account for async updating.
                    // The async queries involved in refreshing generally are on the order of 200 ms when not in edit mode,
                    // and might be much faster with optimization. In the time since triggering the refresh, it's possible
                    // that premium symbols were enabled again (as each enabled product gets a notification, not individual symbols).
                    // For optimization purposes, if we want to, we could track the system time after triggering a refresh and check the time
                    // instead of this artificial delay.
                    _updatePremiumSymbolUsageAfterRefreshTimer.Start(500, () =>
                    {
                        // The list is taken from the timer before it is disposed and cleared, so a
                        // product that arrives later starts a new batch.
                        var productsBeingUpdated = _updatePremiumSymbolUsageAfterRefreshTimer?.Tag as List<SnapProduct>;
                        _updatePremiumSymbolUsageAfterRefreshTimer?.Stop();
                        _updatePremiumSymbolUsageAfterRefreshTimer?.Dispose();
                        _updatePremiumSymbolUsageAfterRefreshTimer = null;

                        _premiumSymbolUsageTracker.ProcessPremiumSymbolUsageRefresh(productsBeingUpdated);
                    });
                }
            }
        }

        /// <summary>
        /// Async void page state handler. Exceptions are caught and logged here, because no caller
        /// can observe them. A DRM dialog takes priority over the premium symbol usage message.
        /// </summary>
        async void OnPageUiStateChanged(PageUiState state, PageType pageType)
        {
            try
            {
                if (await MaybeShowPageDrmMessage(state))
                {
                    return;
                }

                _premiumSymbolUsageTracker.MaybeShowPremiumSymbolUsageMessage(state, pageType);
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Error occurred in {nameof(SnapViewModel)}.{nameof(OnPageUiStateChanged)}()");
            }
        }
    }
}
