/*
 * Drives the top bar shown above a page set. It owns one view model per top-bar button, works out
 * which buttons are hidden from the current mode, page, visual timer and user settings, and keeps
 * the bar's colours, title and page image current. Assigning PageSetViewModel sets the private
 * PageSet, whose one-way binding fills Mode, Navigator, SearchEngine, User and
 * VocabPlannerEnabled; their setters in turn bind CurrentPage, AccessMethod, UserSettings and the
 * per-access-method flags, and each setter raises notifications for the derived properties that
 * read it. Most buttons that open a dialog first record the user's access method in
 * _prevAccessMethod, switch the user to Touch, may demand a passcode governed by its own global
 * setting, and restore the recorded method on most exit paths. Sync state is refreshed on page-set
 * change, login change, sync dialog reports and an hourly UI timer, all sharing _syncCts, and
 * Dispose unhooks every binding, subscription and external event handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.DataModel.SearchEngine;
using Snap.Core.DataModel.SearchEngine.Impl;
using Snap.Core.EntityModel;
using Snap.Core.EntityModel.Atlas;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Sync;
using Snap.Core.Sync.Impl;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Atlas;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.DataTracking;
using Snap.Core.ViewModels.Search;
using Snap.Core.ViewModels.Sync;
using Snap.Core.ViewModels.Utilities;
using Briteza.Access;

namespace Snap.Core.ViewModels.Content
{
    /// <summary>
    /// Besides its view-model role it is an accessibility group whose BuildAccessibilityModel
    /// contributes the navigation and timer-cancel buttons. It is also an application event handler
    /// that stops and restarts the sync status timer with the app's active state, and an
    /// ILocalizable whose Localize refreshes the audio cue language and the Done label. Instances
    /// subscribe to long-lived services such as the product manager, the network icon service and
    /// the application event service, so Dispose must be called to release those handlers.
    /// </summary>
    public class TopBarViewModel : SnapViewModelBase, IAccessibilityGroup, IAccessibilityItem, IDisposable, ILocalizable, IApplicationEventHandler
    {
        private readonly IApplicationEventService _appEventService;
        private readonly IBritezaImage _bananaNoNetworkImage;
        private readonly IBritezaImage _bananaSpeechDisabledImage;
        private readonly IBritezaImage _dataTrackingImg;
        private readonly IBritezaImage _dataTrackingModelingImg;
        private readonly IDialogPresenter _dialogPresenter;
        private readonly IGlobalSettings _globalSettings;
        private readonly LightbulbContentPresenter _lightbulbContentPresenter;
        private readonly OnlineVoiceConnectionNotification _onlineVoiceConnectionNotification;
        private readonly IBritezaImage _pauseAccessMethodImg;
        private readonly IBritezaImage _playAccessMethodImg;
        private readonly IMainThreadDispatcher _mainThreadDispatcher;
        private readonly ISyncServer _syncServer;
        private readonly IBritezaImage _syncSharedImage;
        private readonly IBritezaImage _syncUnsharedImage;
        private readonly IBritezaImage _vocabPlannerOffImage;
        private readonly IBritezaImage _vocabPlannerOnImage;
        private readonly IBritezaImage _whiteNoNetworkImage;
        private readonly IBritezaImage _whiteSpeechDisabledImage;
        /// <summary>
        /// These four services are resolved in field initialisers, which run before the constructor
        /// body, so they can already be used when the constructor hooks product and network events
        /// and starts the first sync check.
        /// </summary>
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<TopBarViewModel>>();
        private readonly IWebConnectionStatusService _connectionService = CoreIoc.Provider.Resolve<IWebConnectionStatusService>();
        private readonly INetworkIconService _networkIconService = CoreIoc.Provider.Resolve<INetworkIconService>();
        private readonly ISnapProductManager _productManager = CoreIoc.Provider.Resolve<ISnapProductManager>();
        /// <summary>
        /// Backing field of AccessMethod. The pause button command and every passcode flow read it
        /// directly to learn the current access method type before switching the user to Touch.
        /// </summary>
        private IAccessMethod _accessMethod;
        private AccessMethodState _accessMethodState;
        private AtlasLibraryActivityManagerViewModel _atlasLibraryActivityManagerViewModel;
        private DataTrackingFlyoutViewModel _dataTrackingFlyoutViewModel;
        /// <summary>
        /// Each SimpleOneWayBindingContext field holds the live binding from one source object into
        /// this view model. A setter disposes the old context before building one for the new
        /// source, and Dispose releases all of them.
        /// </summary>
        private SimpleOneWayBindingContext<TopBarViewModel, LightbulbContentPresenter> _lightbulbBinding;
        private NavigationTypeConflictDialogViewModel _navigationTypeConflictDialogViewModel;
        /// <summary>
        /// Weak subscriptions on the current page's Image and Title and on the visual timer's
        /// State. Each one is disposed and replaced whenever the subscribed object changes.
        /// </summary>
        private IDisposable _pageImageSubscription;
        private SimpleOneWayBindingContext<TopBarViewModel, PageSet> _pageSetBinding;
        private SimpleOneWayBindingContext<TopBarViewModel, IPageSetNavigator> _pageSetNavigatorBinding;
        private SimpleOneWayBindingContext<TopBarViewModel, PageSetSearchEngine> _pageSetSearchEngineBinding;
        private IDisposable _pageTitleSubscription;
        /// <summary>
        /// Only one passcode dialog is tracked at a time. Each passcode callback closes the dialog
        /// held here and clears the field before acting on the result.
        /// </summary>
        private PasscodeViewModel _passcodeViewModel;
        private AlertDialogViewModel _preReleaseContentAlertDialogViewModel;
        /// <summary>
        /// The access method type remembered before a dialog switches the user to Touch. It is one
        /// slot shared by every dialog flow in this class: each flow writes it before opening its
        /// dialog and reads it back when it restores the user's method.
        /// </summary>
        private AccessMethodType _prevAccessMethod;
        private SimpleOneWayBindingContext<TopBarViewModel, ISecondaryDisplayController> _secondaryDisplayBinding;
        private ISecondaryDisplayController _secondaryDisplayController;
        private SpeechProductDialogViewModel _speechPurchaseViewModel;
        private SimpleOneWayBindingContext<TopBarViewModel, SyncControlViewModel> _syncControlBinding;
        private SyncControlViewModel _syncControlViewModel;
        /// <summary>
        /// One cancellation source for all sync status checks and for sync token acquisition.
        /// Dispose cancels it so that network work started by the timer or by events can observe
        /// the cancellation.
        /// </summary>
        private CancellationTokenSource _syncCts;
        private SimpleOneWayBindingContext<TopBarViewModel, IUser> _userBinding;
        private SimpleOneWayBindingContext<TopBarViewModel, UserSettings> _userSettingsBinding;
        private IDisposable _visualTimerStateSubscription;
        private bool _vocabPlannerEnabled;

        /// <summary>
        /// Builds every button view model with its command and CanExecute predicate, then wires the
        /// services. The order matters: _mainThreadDispatcher and _syncCts must be set before
        /// StartSyncTimer, because the lazily created SyncStatusTimer is built on the dispatcher
        /// and its callback reads _syncCts.Token. Localize runs only after all buttons exist
        /// because it writes their audio cue language and the Done label.
        /// </summary>
        public TopBarViewModel(IGlobalSettings globalSettings, IDialogPresenter dialogPresenter)
        {
            _globalSettings = globalSettings;
            _dialogPresenter = dialogPresenter;
            TitleColor = BritezaColors.White;
            // Initial colours are those of Use mode. No page is set yet, so OnAtlasLibraryPage
            // is false and the bar is Charcoal.
            UpdateBackgroundColors(PageSetMode.Use);

            // Images are loaded once here and later swapped into button view models by state
            // changes, such as the pause and play pair and the white and banana variants used for
            // the short alert flashes.
            var res = CoreIoc.Provider.Resolve<IResourceService>();

            _pauseAccessMethodImg = res.GetImage("AccessMethodPause.emf");

            _playAccessMethodImg = res.GetImage("AccessMethodPlay.emf");

            _whiteSpeechDisabledImage = res.GetImage("no_speech.emf");
            _bananaSpeechDisabledImage = res.GetImage("no_speech_banana.emf");

            _whiteNoNetworkImage = res.GetImage("no_network_voice.emf");
            _bananaNoNetworkImage = res.GetImage("no_network_voice_banana.emf");

            _syncUnsharedImage = res.GetImage("sync_white.emf");
            _syncSharedImage = res.GetImage("sync_share_white.emf");

            _dataTrackingImg = res.GetImage("datatracking.emf");
            _dataTrackingModelingImg = res.GetImage("datatracking_modeling.emf");

            _vocabPlannerOnImage = res.GetImage("vocab_planner_on.emf");
            _vocabPlannerOffImage = res.GetImage("vocab_planner_off.emf");

            // In a right-to-left layout the back button shows the Forward image, so the arrow is
            // mirrored to match the reading direction.
            BackButtonData = new SearchableViewModel
            {
                Image =
                    SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft
                        ? res.GetImage("Forward.emf")
                        : res.GetImage("Back.emf"),
                SingleTappedCommand = new BritezaCommand(() =>
                {
                    // Back uses button id 0, while home and dashboard pass the PageSetSearchEngine
                    // top-bar ids. The same ids reach the search engine when the tap happens in
                    // Search mode.
                    TryTopBarNavigationButton(0);
                },
                () => PageSet?.Navigator != null && PageSet.Navigator.CanNavigateBack()),
                AudioCueKey = "BackCue",
            };

            HomeButtonData = new SearchableViewModel
            {
                Image = res.GetImage("Home.emf"),
                Id = PageSetSearchEngine.TopBarGoHomeButtonId,
                SingleTappedCommand = new BritezaCommand(() =>
                {
                    TryTopBarNavigationButton(PageSetSearchEngine.TopBarGoHomeButtonId);
                },
                () => PageSet?.Navigator != null && PageSet.Navigator.CanNavigateHome()),
                AudioCueKey = "HomeCue",
            };

            // Enabled only while the navigator is not already on the dashboard. Like back and
            // home, the predicate is re-evaluated through UpdateNavigationButtonsCanExecute
            // whenever the navigation stack changes or the page set is replaced.
            DashboardButtonData = new SearchableViewModel
            {
                Image = res.GetImage("Dashboard.emf"),
                Id = PageSetSearchEngine.TopBarDashboardButtonId,
                SingleTappedCommand = new BritezaCommand(() =>
                {
                    TryTopBarNavigationButton(PageSetSearchEngine.TopBarDashboardButtonId);
                },
                () => PageSet?.Navigator != null && !PageSet.Navigator.IsOnDashboard()),
                AudioCueKey = "DashboardCue",
            };

            // CanExecute is false while SearchViewModel is set, so a second search popover cannot
            // be opened until OnSearchModalEnded clears it.
            SearchButtonData = new AccessibilitySelectableViewModel
            {
                CaregiverAccessible = true,
                PlaySelectionFeedbackSound = false,
                Image = res.GetImage("Search.emf"),
                SingleTappedCommand = new BritezaCommand(TryStartSearch,
                    () => PageSet != null && SearchViewModel == null),
                AudioCueKey = "SearchCue",
            };

            // Enabled only when the page set reports vocab planner capability. Its image is
            // switched between the on and off variants by the VocabPlannerEnabled setter.
            VocabPlannerButtonData = new AccessibilitySelectableViewModel
            {
                CaregiverAccessible = true,
                PlaySelectionFeedbackSound = false,
                Image = _vocabPlannerOffImage,
                SingleTappedCommand = new BritezaCommand(TryEnterVocabPlannerEditMode,
                    () => CanVocabPlan),
                AudioCueKey = "VocabularyFilter",
            };

            // Opens the speech purchase dialog. The predicate on _speechPurchaseViewModel keeps
            // that dialog from being opened twice. The button is visible only while speech is
            // disabled and the visual timer is idle.
            SpeechDisabledButtonData = new AccessibilitySelectableViewModel
            {
                CaregiverAccessible = true,
                Image = _whiteSpeechDisabledImage,
                PlaySelectionFeedbackSound = false,
                SingleTappedCommand = new BritezaCommand(() => TryShowPurchaseMenu(SnapProduct.SpeakingApp),
                    () => PageSet != null && _speechPurchaseViewModel == null),
            };

            // Settings enters Edit mode through TryEnterEditMode, which may first ask for a
            // passcode.
            SettingsButtonData = new AccessibilitySelectableViewModel
            {
                CaregiverAccessible = true,
                Image = res.GetImage("Settings.emf"),
                PlaySelectionFeedbackSound = false,
                SingleTappedCommand = new BritezaCommand(TryEnterEditMode,
                    () => PageSet != null),
                AudioCueKey = "SettingsCue",
            };

            DoneButtonData = new AccessibilitySelectableViewModel
            {
                Image = res.GetImage("Done.emf"),
                PlaySelectionFeedbackSound = false,
                SingleTappedCommand = new BritezaCommand(() =>
            {
                // Any mode other than Use goes to Use, and Use goes to Edit.
                // DoneButtonHidden keeps the button visible only in Edit mode.
                Mode = Mode != PageSetMode.Use ? PageSetMode.Use : PageSetMode.Edit;
            },
                () => PageSet != null),
            };

            // Leaves Search mode by sending button id 0 through OnNavigatingTopBarButtonSelected.
            // In Search mode that method hands the id to the search engine's
            // PostProcessButtonCommands instead of navigating.
            CancelSearchButtonData = new AccessibilitySelectableViewModel
            {
                CaregiverAccessible = true,
                Image = res.GetImage("SearchExit.emf"),
                PlaySelectionFeedbackSound = false,
                SingleTappedCommand = new BritezaCommand(() => OnNavigatingTopBarButtonSelected(0),
                    () => Mode == PageSetMode.Search)
            };

            // Toggles the user's access method: a Started method is paused, and any other state
            // calls Start. The image is not changed here; the AccessMethodState setter swaps it
            // when the bound state reports the change.
            PauseAccessMethodButtonData = new AccessibilitySelectableViewModel
            {
                CaregiverAccessible = true,
                Image = _pauseAccessMethodImg,
                PlaySelectionFeedbackSound = false,
                SingleTappedCommand = new BritezaCommand(() =>
            {
                if (_accessMethod != null)
                {
                    if (_accessMethod.State == AccessMethodState.Started)
                    {
                        _accessMethod.Pause();
                    }
                    else
                    {
                        _accessMethod.Start();
                    }
                }
            })
            };

            // Sync is blocked while a sync control dialog is open. The image starts as the
            // unshared icon and is later replaced by UpdateSyncStatus and
            // UpdateStatusFromCacheAsync.
            SyncButtonData = new AccessibilitySelectableViewModel
            {
                CaregiverAccessible = true,
                PlaySelectionFeedbackSound = false,
                Image = _syncUnsharedImage,
                SingleTappedCommand = new BritezaCommand(TryStartSync,
                    () => _syncControlViewModel == null),
                AudioCueKey = "SyncPageSet",
            };

            // Opens the data tracking flyout, one at a time. The IsModeling setter swaps its image
            // for the modeling variant.
            DataTrackingButtonData = new AccessibilitySelectableViewModel
            {
                CaregiverAccessible = true,
                PlaySelectionFeedbackSound = false,
                Image = _dataTrackingImg,
                SingleTappedCommand = new BritezaCommand(TryShowDataTrackingFlyout,
                    () => _dataTrackingFlyoutViewModel == null)
            };

            // Enabled only while the visual timer is not Idle. The VisualTimerState setter
            // re-raises this CanExecute on every state change.
            VisualTimerCancelButtonData = new AccessibilitySelectableViewModel
            {
                AudioCueKey = "CancelTimerCue",
                PlaySelectionFeedbackSound = true,
                Image = res.GetImage("white_x.emf"),
                SingleTappedCommand = new BritezaCommand(StopVisualTimer,
                    () => VisualTimerState != VisualTimerState.Idle)
            };

            // No image is set here. LightbulbImage writes the image onto this view model when the
            // lightbulb presenter binding reports one.
            LightbulbButtonData = new AccessibilitySelectableViewModel
            {
                PlaySelectionFeedbackSound = false,
                CaregiverAccessible = true,
                SingleTappedCommand = new BritezaCommand(TryShowLightbulb),
                WillChangeScreen = true,
            };

            // The network button's image and visibility are both decided by
            // UpdateNetworkButtonVisibility.
            NetworkButtonData = new AccessibilitySelectableViewModel
            {
                PlaySelectionFeedbackSound = false,
                CaregiverAccessible = true,
                SingleTappedCommand = new BritezaCommand(ShowNetworkInfo),
                WillChangeScreen = true
            };

            // The Atlas activity manager flyout can be open only once at a time.
            // ShowBoardmakerActivityManagerFlyout picks its content from the current Atlas page
            // type.
            BoardmakerActivityManagerButtonData = new AccessibilitySelectableViewModel
            {
                CaregiverAccessible = true,
                PlaySelectionFeedbackSound = false,
                Image = res.GetImage("boardmaker_download.emf"),
                SingleTappedCommand = new BritezaCommand(TryShowBoardmakerActivityManagerFlyout,
                    () => _atlasLibraryActivityManagerViewModel == null)
            };

            BoardmakerOnlineButtonData = new AccessibilitySelectableViewModel
            {
                CaregiverAccessible = true,
                PlaySelectionFeedbackSound = false,
                Image = res.GetImage("boardmaker_online.emf"),
                SingleTappedCommand = new BritezaCommand(TryLaunchBoardmakerOnline)
            };

            // Shows the pre-release alert. The stored alert view model acts as the guard, so only
            // one alert can be open.
            PreReleaseContentWarningButtonData = new AccessibilitySelectableViewModel
            {
                CaregiverAccessible = true,
                PlaySelectionFeedbackSound = false,
                Image = res.GetImage("conflict_white.emf"),
                SingleTappedCommand = new BritezaCommand(TryShowPreReleaseContentWarning,
                    () => _preReleaseContentAlertDialogViewModel == null),
            };

            // ToggleModelingCommand flips the user's ButtonUsageModelingMode. The change returns
            // through the user binding into IsModeling.
            ToggleModelingCommand = new MvxCommand(ToggleModelingMode);

            _syncServer = CoreIoc.Provider.Resolve<ISyncServer>();
            _mainThreadDispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();
            _syncCts = new CancellationTokenSource();

            // Starts the periodic sync status check. _syncControlViewModel is still null and the
            // new timer is not running, so the timer always starts during construction.
            StartSyncTimer();

            // These product events keep SpeechEnabled current after the initial asynchronous query
            // below, and they trigger the speech-disabled flash. Dispose removes all three
            // handlers.
            _productManager.SnapProductEnabled += OnProductEnabled;
            _productManager.SnapProductDisabled += OnProductDisabled;
            _productManager.DisabledSnapProductTried += OnDisabledProductTried;

            _networkIconService.PropertyChanged += OnNetworkIconServicePropertyChanged;
            // Sets the initial network button state before the service raises any property change.
            UpdateNetworkButtonVisibility();

            _appEventService = CoreIoc.Provider.Resolve<IApplicationEventService>();
            // Registration lets OnAppDidBecomeActive and OnAppWillResignActive start and stop the
            // sync timer. Dispose unregisters the handler.
            _appEventService.RegisterApplicationEventHandler(this);

            // Setting the controller creates the binding that mirrors its Enabled flag into
            // PartnerWindowEnabled. That flag in turn creates or drops SecondaryDisplayViewModel.
            SecondaryDisplayController = CoreIoc.Provider.Resolve<ISecondaryDisplayController>();

            _lightbulbContentPresenter = new LightbulbContentPresenter(globalSettings, dialogPresenter);
            // LightbulbContentPresenter owns the lightbulb content. This binding copies its
            // LightbulbImage onto the lightbulb button.
            _lightbulbBinding = new SimpleOneWayBindingContext<TopBarViewModel, LightbulbContentPresenter>(this, _lightbulbContentPresenter, LightbulbBindingDescription);

            _onlineVoiceConnectionNotification =
                new OnlineVoiceConnectionNotification(dialogPresenter);

            Localize();

            // Due to MAUI's asynchronous calls and asynchronous caching the speech enablement,
            // must get the product purchase status in async manner.
            _productManager.IsProductEnabledAsync(SnapProduct.SpeakingApp).ContinueWith(
                task =>
                {
                    // Until this continuation runs, _speechEnabled keeps its initial value of
                    // true, so the speech-disabled button stays hidden. The continuation is
                    // scheduled on the constructing thread's synchronization context, so the
                    // property change is raised there.
                    SpeechEnabled = task.Result;
                },
                TaskScheduler.FromCurrentSynchronizationContext()
            );
        }

        public SearchableViewModel BackButtonData { get; }

        public SearchableViewModel HomeButtonData { get; }
        private bool _isOnPageSetHome;
        /// <summary>
        /// Bound from the navigator's IsOnPageSetHome. A change re-raises the home command's
        /// CanExecute, although the predicate itself asks the navigator through CanNavigateHome.
        /// </summary>
        public bool IsOnPageSetHome
        {
            get => _isOnPageSetHome;
            set
            {
                if (_isOnPageSetHome == value)
                {
                    return;
                }
                _isOnPageSetHome = value;
                RaisePropertyChanged(() => IsOnPageSetHome);
                HomeButtonData.SingleTappedCommand.TryRaiseCanExecuteChanged();
            }
        }

        public SearchableViewModel DashboardButtonData { get; }

        public AccessibilitySelectableViewModel SearchButtonData { get; }

        public AccessibilitySelectableViewModel SpeechDisabledButtonData { get; }

        public AccessibilitySelectableViewModel SettingsButtonData { get; }

        public AccessibilitySelectableViewModel DoneButtonData { get; }

        public AccessibilitySelectableViewModel CancelSearchButtonData { get; }

        public AccessibilitySelectableViewModel PauseAccessMethodButtonData { get; }

        public AccessibilitySelectableViewModel SyncButtonData { get; }

        public AccessibilitySelectableViewModel DataTrackingButtonData { get; }

        public AccessibilitySelectableViewModel VisualTimerCancelButtonData { get; }

        public AccessibilitySelectableViewModel LightbulbButtonData { get; }

        public AccessibilitySelectableViewModel NetworkButtonData { get; }

        public AccessibilitySelectableViewModel BoardmakerActivityManagerButtonData { get; }

        public AccessibilitySelectableViewModel BoardmakerOnlineButtonData { get; }

        public AccessibilitySelectableViewModel PreReleaseContentWarningButtonData { get; }

        public AccessibilitySelectableViewModel VocabPlannerButtonData { get; }

        private Action<PageSetMode> _modeWillChangeDelegate;
        /// <summary>
        /// Invoked by the Mode setter with the new mode before the field changes, so a handler
        /// still reads the old Mode from this view model.
        /// </summary>
        public Action<PageSetMode> ModeWillChangeDelegate
        {
            get => _modeWillChangeDelegate;
            set
            {
                if (Equals(_modeWillChangeDelegate, value))
                {
                    return;
                }

                _modeWillChangeDelegate = value;
                RaisePropertyChanged(() => ModeWillChangeDelegate);
            }
        }

        private Action<PageSetMode> _modeDidChangeDelegate;
        /// <summary>
        /// Invoked at the end of the Mode setter, after the page set has received the new mode and
        /// all dependent notifications have been raised.
        /// </summary>
        public Action<PageSetMode> ModeDidChangeDelegate
        {
            get => _modeDidChangeDelegate;
            set
            {
                if (Equals(_modeDidChangeDelegate, value))
                {
                    return;
                }

                _modeDidChangeDelegate = value;
                RaisePropertyChanged(() => ModeDidChangeDelegate);
            }
        }

        /// <summary>
        /// Stored on LightbulbButtonData rather than in a field, so the button's image and this
        /// property always agree. The private setter is driven by the lightbulb presenter binding.
        /// </summary>
        public IBritezaImage LightbulbImage
        {
            get => LightbulbButtonData.Image;
            
            private set
            {
                if (Equals(LightbulbImage, value))
                {
                    return;
                }
                
                LightbulbButtonData.Image = value;
                RaisePropertyChanged(() => LightbulbImage);
            }
        }

        public IMvxCommand ToggleModelingCommand { get; }

        private string _title;
        /// <summary>
        /// Copied from the current page and refreshed by the Title subscription. The ordinal
        /// comparison means that a change of letter case alone still raises a notification.
        /// </summary>
        public string Title
        {
            get => _title;
            private set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public BritezaColor TitleColor { get; }

        private BritezaColor _backgroundColor;
        /// <summary>
        /// Assigned only by UpdateBackgroundColors, which chooses the colour from the mode and the
        /// page type.
        /// </summary>
        public BritezaColor BackgroundColor
        {
            get => _backgroundColor;
            private set
            {
                if (Equals(_backgroundColor, value))
                {
                    return;
                }

                _backgroundColor = value;
                RaisePropertyChanged(() => BackgroundColor);
            }
        }

        private IBritezaImage _pageImage;
        /// <summary>
        /// Copied from the current page and refreshed by the Image subscription.
        /// RefreshPremiumSymbolStatus sets it to null and then back, which forces a notification
        /// even when the image object is unchanged.
        /// </summary>
        public IBritezaImage PageImage
        {
            get => _pageImage;
            private set
            {
                if (Equals(_pageImage, value))
                {
                    return;
                }

                _pageImage = value;
                RaisePropertyChanged(() => PageImage);
            }
        }

        private PageSetViewModel _pageSetViewModel;
        /// <summary>
        /// Entry point from the owning view. Assigning a view model forwards its PageSet, or null,
        /// to the private PageSet setter, which does all the wiring.
        /// </summary>
        public PageSetViewModel PageSetViewModel
        {
            get => _pageSetViewModel;

            set
            {
                if (Equals(_pageSetViewModel, value))
                {
                    return;
                }

                _pageSetViewModel = value;
                RaisePropertyChanged(() => PageSetViewModel);
                PageSet = _pageSetViewModel?.PageSet;
            }
        }

        private SearchViewModel _searchViewModel;
        /// <summary>
        /// Non-null only while the search popover is open, from StartSearch until
        /// OnSearchModalEnded. The search command's CanExecute tests it.
        /// </summary>
        public SearchViewModel SearchViewModel
        {
            get => _searchViewModel;
            private set
            {
                if (Equals(_searchViewModel, value))
                {
                    return;
                }

                _searchViewModel = value;
                RaisePropertyChanged(() => SearchViewModel);
            }
        }

        private PageSet _pageSet;
        /// <summary>
        /// Swaps the page set in a fixed order. It detaches the old page set's handlers, disposes
        /// the old binding, assigns the new value, raises notifications for derived properties,
        /// hands the page set to four button view models and re-raises command CanExecute. It then
        /// attaches handlers to the new page set and finally creates the binding that fills Mode,
        /// Navigator, SearchEngine, User and VocabPlannerEnabled. Handlers are removed through
        /// _pageSet, so this must happen before the field changes.
        /// </summary>
        private PageSet PageSet
        {
            get => _pageSet;
            set
            {
                if (Equals(_pageSet, value))
                {
                    return;
                }

                if (_pageSet != null)
                {
                    _pageSet.PageSetChangedEvent -= OnSyncStatusChanged;
                    if (_pageSet.User.SyncPermissionsCache != null)
                    {
                        _pageSet.User.SyncPermissionsCache.PermissionsUpdated -= OnSyncPermissionsUpdated;
                    }

                    _pageSet.User.LoginStateChanged -= OnUserLoginStateChanged;
                    if (_pageSet.Navigator?.NavigationStack != null)
                    {
                        _pageSet.Navigator.NavigationStack.CollectionChanged -= NavigationStackOnCollectionChanged;
                    }
                }

                // The old binding is disposed before the field changes, so no further updates from
                // the previous page set reach this view model.
                _pageSetBinding?.Dispose();
                _pageSetBinding = null;

                _pageSet = value;
                RaisePropertyChanged(() => PauseAccessMethodButtonHidden);
                RaisePropertyChanged(() => VocabPlannerListName);
                RaisePropertyChanged(() => CanVocabPlan);
                RaisePropertyChanged(() => VocabPlannerButtonHidden);
                RaisePropertyChanged(() => AccessibilityState);
                RaisePropertyChanged(() => PageSet);

                // These four button view models read the page set themselves, so they receive the
                // same instance.
                BackButtonData.PageSet = value;
                HomeButtonData.PageSet = value;
                DashboardButtonData.PageSet = value;
                VisualTimerCancelButtonData.PageSet = value;

                // The CanExecute predicates of these commands test PageSet, so they are
                // re-evaluated now that it has changed.
                SearchButtonData.SingleTappedCommand.TryRaiseCanExecuteChanged();
                SpeechDisabledButtonData.SingleTappedCommand.TryRaiseCanExecuteChanged();
                VocabPlannerButtonData.SingleTappedCommand.TryRaiseCanExecuteChanged();
                SettingsButtonData.SingleTappedCommand.TryRaiseCanExecuteChanged();
                DoneButtonData.SingleTappedCommand.TryRaiseCanExecuteChanged();

                if (_pageSet != null)
                {
                    _pageSet.PageSetChangedEvent += OnSyncStatusChanged;
                    _pageSet.User.SyncPermissionsCache.PermissionsUpdated += OnSyncPermissionsUpdated;

                    _pageSet.User.LoginStateChanged += OnUserLoginStateChanged;
                    if (_pageSet.Navigator?.NavigationStack != null)
                    {
                        _pageSet.Navigator.NavigationStack.CollectionChanged += NavigationStackOnCollectionChanged;
                    }
                }

                // Back, home and dashboard depend on the new navigator. Their CanExecute is
                // re-raised whether or not a page set was given.
                UpdateNavigationButtonsCanExecute();

                if (value != null)
                {
                    // The binding is created after the handlers are attached. A sync status check
                    // then runs in the background, and the early return skips the reset below.
                    _pageSetBinding = new SimpleOneWayBindingContext<TopBarViewModel, PageSet>(this, _pageSet, PageSetBindingDescription);
                    UpdateSyncStatus(_syncCts.Token).FireAndForget(_logger);
                    return;
                }

                // Without a page set the current page is cleared and the mode falls back to
                // Use.
                CurrentPage = null;
                // Resetting Mode runs the full Mode setter, including both mode delegates. Because
                // PageSet is now null, the mode is not pushed back to any page set.
                Mode = PageSetMode.Use;
            }
        }

        /// <summary>
        /// Each Add pairs a TopBarViewModel property with a PageSet property. The Navigator,
        /// SearchEngine and User entries start the next level of bindings through their own
        /// setters.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<TopBarViewModel, PageSet> PageSetBindingDescription = new SimpleOneWayBindingDescription<TopBarViewModel, PageSet>()
            .Add(vm => vm.Mode, m => m.Mode)
            .Add(vm => vm.Navigator, m => m.Navigator)
            .Add(vm => vm.SearchEngine, m => m.SearchEngine)
            .Add(vm => vm.User, m => m.User)
            .Add(vm => vm.VocabPlannerEnabled, m => m.VocabPlannerEnabled);

        private IPageSetNavigator _navigator;
        /// <summary>
        /// Replacing the navigator rebuilds the binding that supplies CurrentPage and
        /// IsOnPageSetHome. The new context is built even when the navigator is null.
        /// </summary>
        public IPageSetNavigator Navigator
        {
            get => _navigator;
            set
            {
                if (Equals(_navigator, value))
                {
                    return;
                }

                _pageSetNavigatorBinding?.Dispose();
                _pageSetNavigatorBinding = null;

                _navigator = value;
                RaisePropertyChanged(() => Navigator);

                _pageSetNavigatorBinding = new SimpleOneWayBindingContext<TopBarViewModel, IPageSetNavigator>(this, _navigator, PageSetNavigatorBindingDescription);
            }
        }

        private static readonly SimpleOneWayBindingDescription<TopBarViewModel, IPageSetNavigator> PageSetNavigatorBindingDescription = new SimpleOneWayBindingDescription<TopBarViewModel, IPageSetNavigator>()
            .Add(vm => vm.CurrentPage, m => m.CurrentPage)
            .Add(vm => vm.IsOnPageSetHome, m => m.IsOnPageSetHome);

        private PageSetSearchEngine _searchEngine;
        /// <summary>
        /// Replacing the search engine rebuilds the binding that supplies SearchResult and
        /// SearchHighlightButtonId.
        /// </summary>
        public PageSetSearchEngine SearchEngine
        {
            get => _searchEngine;
            set
            {
                if (Equals(_searchEngine, value))
                {
                    return;
                }

                _pageSetSearchEngineBinding?.Dispose();
                _pageSetSearchEngineBinding = null;

                _searchEngine = value;
                RaisePropertyChanged(() => SearchEngine);

                _pageSetSearchEngineBinding = new SimpleOneWayBindingContext<TopBarViewModel, PageSetSearchEngine>(this, _searchEngine, PageSetSearchEngineBindingDescription);
            }
        }

        private static readonly SimpleOneWayBindingDescription<TopBarViewModel, PageSetSearchEngine> PageSetSearchEngineBindingDescription = new SimpleOneWayBindingDescription<TopBarViewModel, PageSetSearchEngine>()
            .Add(vm => vm.SearchResult, m => m.SearchResult)
            .Add(vm => vm.SearchHighlightButtonId, m => m.CurrentButtonHighlightId);

        private IUser _user;
        /// <summary>
        /// Replacing the user rebuilds the binding that supplies UserSettings, AccessMethod,
        /// AccessMethodState, IsModeling and VisualTimer.
        /// </summary>
        public IUser User
        {
            get => _user;
            set
            {
                if (Equals(_user, value))
                {
                    return;
                }

                _userBinding?.Dispose();
                _userBinding = null;

                _user = value;
                RaisePropertyChanged(() => User);

                _userBinding = new SimpleOneWayBindingContext<TopBarViewModel, IUser>(this, _user, UserBindingDescription);
            }
        }

        /// <summary>
        /// The user's ButtonUsageModelingMode appears here as IsModeling, so a change made by
        /// ToggleModelingMode comes back in through this entry.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<TopBarViewModel, IUser> UserBindingDescription = new SimpleOneWayBindingDescription<TopBarViewModel, IUser>()
            .Add(vm => vm.UserSettings, m => m.Settings)
            .Add(vm => vm.AccessMethod, m => m.AccessMethod)
            .Add(vm => vm.AccessMethodState, m => m.AccessMethodState)
            .Add(vm => vm.IsModeling, m => m.ButtonUsageModelingMode)
            .Add(vm => vm.VisualTimer, m => m.VisualTimer);

        private UserSettings _userSettings;
        /// <summary>
        /// Replacing the settings rebuilds the binding that supplies the sync, data tracking and
        /// lightbulb switches and the six per-access-method top-bar accessibility flags.
        /// </summary>
        public UserSettings UserSettings
        {
            get => _userSettings;
            set
            {
                if (Equals(_userSettings, value))
                {
                    return;
                }

                _userSettingsBinding?.Dispose();
                _userSettingsBinding = null;

                _userSettings = value;
                RaisePropertyChanged(() => UserSettings);

                _userSettingsBinding = new SimpleOneWayBindingContext<TopBarViewModel, UserSettings>(this, _userSettings, UserSettingsBindingDescription);
            }
        }

        /// <summary>
        /// ScanningTopBarNavButtonsAccessible is fed from ScanningScanTopBar, the same setting that
        /// AccessibilityState reads for Scanning.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<TopBarViewModel, UserSettings> UserSettingsBindingDescription = new SimpleOneWayBindingDescription<TopBarViewModel, UserSettings>()
            .Add(vm => vm.EnableSyncInUseMode, m => m.SyncEnabledInUseMode)
            .Add(vm => vm.EnableTopBarDataTrackingButton, m => m.ShowTopBarDataTrackingButton)
            .Add(vm => vm.EnableLightbulbInUseMode, m => m.LightbulbButtonEnabledInUseMode)
            .Add(vm => vm.TouchEnterTopBarNavButtonsAccessible, m => m.TouchEnterTopBarNavButtonsAccessible)
            .Add(vm => vm.TouchExitTopBarNavButtonsAccessible, m => m.TouchExitTopBarNavButtonsAccessible)
            .Add(vm => vm.AuditoryTouchTopBarNavButtonsAccessible, m => m.AuditoryTouchTopBarNavButtonsAccessible)
            .Add(vm => vm.MouseDwellTopBarNavButtonsAccessible, m => m.MouseDwellTopBarNavButtonsAccessible)
            .Add(vm => vm.GazeSelectionTopBarNavButtonsAccessible, m => m.GazeSelectionTopBarNavButtonsAccessible)
            .Add(vm => vm.ScanningTopBarNavButtonsAccessible, m => m.ScanningScanTopBar);

        private PageSetMode _mode;
        /// <summary>
        /// A mode change fans out in a fixed order. First comes the will-change delegate, then the
        /// field, then notifications for every visibility property that reads Mode. After that come
        /// the colours, the cancel-search CanExecute and the page set's mode, and last the
        /// did-change delegate.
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

                ModeWillChangeDelegate?.Invoke(value);

                _mode = value;
                RaisePropertyChanged(() => SyncButtonHidden);
                RaisePropertyChanged(() => SyncAlertVisible);
                RaisePropertyChanged(() => SyncViewHidden);
                RaisePropertyChanged(() => DataTrackingButtonHidden);
                RaisePropertyChanged(() => LightbulbButtonHidden);
                RaisePropertyChanged(() => SettingsButtonHidden);
                RaisePropertyChanged(() => DoneButtonHidden);
                RaisePropertyChanged(() => SearchBarHidden);
                RaisePropertyChanged(() => PreReleaseContentWarningButtonHidden);
                RaisePropertyChanged(() => VocabPlannerButtonHidden);
                RaisePropertyChanged(() => Mode);
                UpdateBackgroundColors(_mode);

                CancelSearchButtonData.SingleTappedCommand.TryRaiseCanExecuteChanged();

                // The page set is written only when its mode differs, so the PageSet binding that
                // feeds Mode cannot bounce the same value back and forth. Example: when a binding
                // update brings Search from PageSet.Mode, PageSet.Mode is already Search and the
                // write is skipped.
                if (PageSet != null && PageSet.Mode != _mode)
                {
                    PageSet.Mode = _mode;
                }

                // PauseAccessMethodButtonHidden is raised only after the page set has received the
                // new mode, because its getter consults PageSet.ModeSupportsAccessMethod.
                RaisePropertyChanged(nameof(PauseAccessMethodButtonHidden));

                ModeDidChangeDelegate?.Invoke(_mode);
            }
        }

        private Page _currentPage;
        /// <summary>
        /// Bound from the navigator. Every visibility property that depends on OnAtlasLibraryPage
        /// is re-raised first. For a non-null page the title and image are copied, the weak
        /// subscriptions move to the new page, and the audio cue language and colours are
        /// refreshed. A null page returns right after the notifications, so Title, PageImage and
        /// the old subscriptions keep their previous values.
        /// </summary>
        public Page CurrentPage
        {
            get => _currentPage;
            set
            {
                if (Equals(_currentPage, value))
                {
                    return;
                }

                _currentPage = value;

                RaisePropertyChanged(() => PreReleaseContentWarningButtonHidden);
                RaisePropertyChanged(() => OnAtlasLibraryPage);
                RaisePropertyChanged(() => SyncButtonHidden);
                RaisePropertyChanged(() => SyncAlertVisible);
                RaisePropertyChanged(() => SyncViewHidden);
                RaisePropertyChanged(() => DataTrackingButtonHidden);
                RaisePropertyChanged(() => PartnerWindowHidden);
                RaisePropertyChanged(() => LightbulbButtonHidden);
                RaisePropertyChanged(() => SearchButtonHidden);
                RaisePropertyChanged(() => SettingsButtonHidden);
                RaisePropertyChanged(() => DoneButtonHidden);
                RaisePropertyChanged(() => SearchBarHidden);
                RaisePropertyChanged(() => BoardmakerButtonsHidden);
                RaisePropertyChanged(() => VocabPlannerListName);
                RaisePropertyChanged(() => BoardmakerActivityManagerHidden);
                RaisePropertyChanged(() => VocabPlannerButtonHidden);
                RaisePropertyChanged(() => CurrentPage);

                if (_currentPage == null)
                {
                    return;
                }

                Title = _currentPage.Title;
                PageImage = _currentPage.Image;

                // The previous page's subscriptions are disposed before subscribing to the new
                // page, so changes on a page that is no longer shown cannot overwrite Title or
                // PageImage.
                _pageImageSubscription?.Dispose();
                _pageImageSubscription = _currentPage.SafeWeakSubscribe<IBritezaImage>(nameof(_currentPage.Image), OnCurrentPageImageChanged);

                _pageTitleSubscription?.Dispose();
                _pageTitleSubscription = _currentPage.SafeWeakSubscribe<string>(nameof(_currentPage.Title), OnCurrentPageTitleChanged);

                UpdateAudioCueLanguage();
                // Colours are recomputed because in Use mode an Atlas page turns the bar
                // AtlasGreen and the timer fill black.
                UpdateBackgroundColors(Mode);
            }
        }

        /// <summary>
        /// Assigned in the constructor from the container. A null controller leaves no binding, so
        /// PartnerWindowEnabled keeps its last value.
        /// </summary>
        private ISecondaryDisplayController SecondaryDisplayController
        {
            get => _secondaryDisplayController;
            set
            {
                if (Equals(_secondaryDisplayController, value))
                {
                    return;
                }

                _secondaryDisplayBinding?.Dispose();
                _secondaryDisplayBinding = null;

                _secondaryDisplayController = value;
                RaisePropertyChanged(() => SecondaryDisplayController);

                if (_secondaryDisplayController == null)
                {
                    return;
                }

                _secondaryDisplayBinding = new SimpleOneWayBindingContext<TopBarViewModel, ISecondaryDisplayController>(this, _secondaryDisplayController, SecondaryDisplayBindingDescription);
            }
        }

        private static readonly SimpleOneWayBindingDescription<TopBarViewModel, ISecondaryDisplayController>
            SecondaryDisplayBindingDescription = new SimpleOneWayBindingDescription<TopBarViewModel, ISecondaryDisplayController>()
                .Add(tbvm => tbvm.PartnerWindowEnabled, sdc => sdc.Enabled);

        private static readonly SimpleOneWayBindingDescription<TopBarViewModel, LightbulbContentPresenter>
            LightbulbBindingDescription = new SimpleOneWayBindingDescription<TopBarViewModel, LightbulbContentPresenter>()
                .Add(tbvm => tbvm.LightbulbImage, lcm => lcm.LightbulbImage);

        private bool _partnerWindowEnabled;

        /// <summary>
        /// Mirrors the secondary display controller's Enabled flag. Turning it on creates a new
        /// SecondaryDisplayViewModel each time. Turning it off drops that view model, which raises
        /// PartnerWindowHidden.
        /// </summary>
        private bool PartnerWindowEnabled
        {
            get => _partnerWindowEnabled;
            set
            {
                if (_partnerWindowEnabled == value)
                {
                    return;
                }

                _partnerWindowEnabled = value;
                RaisePropertyChanged(() => PartnerWindowEnabled);

                SecondaryDisplayViewModel = _partnerWindowEnabled ?
                    new SecondaryDisplayViewModel(_secondaryDisplayController) : null;
            }
        }

        private SecondaryDisplayViewModel _secondaryDisplayViewModel;
        public SecondaryDisplayViewModel SecondaryDisplayViewModel
        {
            get => _secondaryDisplayViewModel;
            private set
            {
                if (Equals(_secondaryDisplayViewModel, value))
                {
                    return;
                }

                _secondaryDisplayViewModel = value;

                RaisePropertyChanged(() => PartnerWindowHidden);
                RaisePropertyChanged(() => SecondaryDisplayViewModel);
            }
        }

        /// <summary>
        /// The badge appears only when some alert is set and the sync button itself is shown. For
        /// this reason every setter that feeds SyncButtonHidden also re-raises this property.
        /// </summary>
        public bool SyncAlertVisible => SyncAlertStatus != BadgeAlertStatus.None
            && !SyncButtonHidden;

        private BadgeAlertStatus _syncAlertStatus;
        /// <summary>
        /// A flags value that the sync checks build with |=. Example: changes available on the
        /// server combined with a user who is no longer authorised gives SyncChangesAvailable |
        /// SyncErrorPresent.
        /// </summary>
        public BadgeAlertStatus SyncAlertStatus
        {
            get => _syncAlertStatus;
            private set
            {
                if (_syncAlertStatus == value)
                {
                    return;
                }

                _syncAlertStatus = value;

                RaisePropertyChanged(() => SyncAlertVisible);
                RaisePropertyChanged(() => SyncAlertStatus);
            }
        }
        private bool _syncRequestSent;
        /// <summary>
        /// True while AcquireSyncToken waits for the login. It hides the sync button but leaves
        /// SyncViewHidden false, so the sync view stays visible in the button's place during the
        /// fetch.
        /// </summary>
        public bool SyncFetchingToken
        {
            get => _syncRequestSent;
            private set
            {
                if (_syncRequestSent == value)
                {
                    return;
                }

                _syncRequestSent = value;

                RaisePropertyChanged(() => SyncButtonHidden);
                RaisePropertyChanged(() => SyncAlertVisible);
                RaisePropertyChanged(() => SyncViewHidden);
                RaisePropertyChanged(() => SyncFetchingToken);
            }
        }

        private bool _enableSyncInUseMode;
        /// <summary>
        /// In Use mode the sync button is shown only when this user setting is on. Edit and other
        /// modes ignore the setting.
        /// </summary>
        public bool EnableSyncInUseMode
        {
            get => _enableSyncInUseMode;
            set
            {
                if (_enableSyncInUseMode == value)
                {
                    return;
                }

                _enableSyncInUseMode = value;
                RaisePropertyChanged(() => SyncButtonHidden);
                RaisePropertyChanged(() => SyncAlertVisible);
                RaisePropertyChanged(() => SyncViewHidden);
                RaisePropertyChanged(() => EnableSyncInUseMode);
            }
        }

        private bool _enableLightbulbInUseMode;
        /// <summary>
        /// Follows the same rule as sync: in Use mode the lightbulb appears only when this user
        /// setting is on.
        /// </summary>
        public bool EnableLightbulbInUseMode
        {
            get => _enableLightbulbInUseMode;
            set
            {
                if (_enableLightbulbInUseMode == value)
                {
                    return;
                }

                _enableLightbulbInUseMode = value;

                RaisePropertyChanged(() => LightbulbButtonHidden);
                RaisePropertyChanged(() => EnableLightbulbInUseMode);
            }
        }

        private bool _touchEnterTopBarNavButtonsAccessible;
        /// <summary>
        /// Each of the six per-access-method flags re-raises TopBarNavigationButtonsAccessible and
        /// recomputes the navigation buttons' CaregiverAccessible. Only the flag that matches the
        /// current access method type is actually read.
        /// </summary>
        public bool TouchEnterTopBarNavButtonsAccessible
        {
            get => _touchEnterTopBarNavButtonsAccessible;
            set
            {
                if (_touchEnterTopBarNavButtonsAccessible == value)
                {
                    return;
                }

                _touchEnterTopBarNavButtonsAccessible = value;

                RaisePropertyChanged(() => TopBarNavigationButtonsAccessible);
                RaisePropertyChanged(() => TouchEnterTopBarNavButtonsAccessible);
                UpdateTopBarNavigationButtonAccessibility();
            }
        }

        private bool _touchExitTopBarNavButtonsAccessible;
        public bool TouchExitTopBarNavButtonsAccessible
        {
            get => _touchExitTopBarNavButtonsAccessible;
            set
            {
                if (_touchExitTopBarNavButtonsAccessible == value)
                {
                    return;
                }

                _touchExitTopBarNavButtonsAccessible = value;

                RaisePropertyChanged(() => TopBarNavigationButtonsAccessible);
                RaisePropertyChanged(() => TouchExitTopBarNavButtonsAccessible);
                UpdateTopBarNavigationButtonAccessibility();
            }
        }

        private bool _auditoryTouchTopBarNavButtonsAccessible;
        public bool AuditoryTouchTopBarNavButtonsAccessible
        {
            get => _auditoryTouchTopBarNavButtonsAccessible;
            set
            {
                if (_auditoryTouchTopBarNavButtonsAccessible == value)
                {
                    return;
                }

                _auditoryTouchTopBarNavButtonsAccessible = value;

                RaisePropertyChanged(() => TopBarNavigationButtonsAccessible);
                RaisePropertyChanged(() => AuditoryTouchTopBarNavButtonsAccessible);
                UpdateTopBarNavigationButtonAccessibility();
            }
        }

        private bool _mouseDwellTopBarNavButtonsAccessible;
        public bool MouseDwellTopBarNavButtonsAccessible
        {
            get => _mouseDwellTopBarNavButtonsAccessible;
            set
            {
                if (_mouseDwellTopBarNavButtonsAccessible == value)
                {
                    return;
                }

                _mouseDwellTopBarNavButtonsAccessible = value;

                RaisePropertyChanged(() => TopBarNavigationButtonsAccessible);
                RaisePropertyChanged(() => MouseDwellTopBarNavButtonsAccessible);
                UpdateTopBarNavigationButtonAccessibility();
            }
        }

        private bool _gazeSelectionTopBarNavButtonsAccessible;
        public bool GazeSelectionTopBarNavButtonsAccessible
        {
            get => _gazeSelectionTopBarNavButtonsAccessible;
            set
            {
                if (_gazeSelectionTopBarNavButtonsAccessible == value)
                {
                    return;
                }

                _gazeSelectionTopBarNavButtonsAccessible = value;

                RaisePropertyChanged(() => TopBarNavigationButtonsAccessible);
                RaisePropertyChanged(() => GazeSelectionTopBarNavButtonsAccessible);
                UpdateTopBarNavigationButtonAccessibility();
            }
        }

        private bool _scanningTopBarNavButtonsAccessible;
        public bool ScanningTopBarNavButtonsAccessible
        {
            get => _scanningTopBarNavButtonsAccessible;
            set
            {
                if (_scanningTopBarNavButtonsAccessible == value)
                {
                    return;
                }

                _scanningTopBarNavButtonsAccessible = value;

                RaisePropertyChanged(() => TopBarNavigationButtonsAccessible);
                RaisePropertyChanged(() => ScanningTopBarNavButtonsAccessible);
                UpdateTopBarNavigationButtonAccessibility();
            }
        }

        /// <summary>
        /// Picks the flag for the current access method type. Example: with GazeSelection active,
        /// only GazeSelectionTopBarNavButtonsAccessible counts. With no access method, or with a
        /// type outside the six listed here such as Touch, the result is false.
        /// </summary>
        public bool TopBarNavigationButtonsAccessible
        {
            get
            {
                if (AccessMethod == null)
                {
                    return false;
                }

                if (AccessMethod.Type == AccessMethodType.TouchEnter)
                {
                    return TouchEnterTopBarNavButtonsAccessible;
                }
                if (AccessMethod.Type == AccessMethodType.TouchExit)
                {
                    return TouchExitTopBarNavButtonsAccessible;
                }
                if (AccessMethod.Type == AccessMethodType.AuditoryTouch)
                {
                    return AuditoryTouchTopBarNavButtonsAccessible;
                }
                if (AccessMethod.Type == AccessMethodType.MouseDwell)
                {
                    return MouseDwellTopBarNavButtonsAccessible;
                }
                if (AccessMethod.Type == AccessMethodType.GazeSelection)
                {
                    return GazeSelectionTopBarNavButtonsAccessible;
                }
                if (AccessMethod.Type == AccessMethodType.Scanning)
                {
                    return ScanningTopBarNavButtonsAccessible;
                }
                return false;
            }
        }

        private SyncChangeStatus _syncChangeStatus;
        /// <summary>
        /// The setter has no equality check, matching the DoNotCheckEquality attribute. Every
        /// assignment from the sync control binding therefore starts a new UpdateSyncStatus, even
        /// when the status is unchanged.
        /// </summary>
        [PropertyChanged.DoNotCheckEquality]
        public SyncChangeStatus SyncChangeStatus
        {
            get => _syncChangeStatus;
            set
            {
                _syncChangeStatus = value;
                RaisePropertyChanged(() => SyncChangeStatus);
                UpdateSyncStatus(_syncCts.Token).FireAndForget(_logger);
            }
        }

        private bool _syncOperationInProgress;
        /// <summary>
        /// Bound from the sync control's InProgress flag. The predicate passed to the sync popover
        /// in StartSync reads it.
        /// </summary>
        public bool SyncOperationInProgress
        {
            get => _syncOperationInProgress;
            set
            {
                if (_syncOperationInProgress == value)
                {
                    return;
                }

                _syncOperationInProgress = value;
                RaisePropertyChanged(() => SyncOperationInProgress);
            }
        }

        private ButtonSearchData _searchTargetData;
        public ButtonSearchData SearchTargetData
        {
            get => _searchTargetData;
            private set
            {
                if (Equals(_searchTargetData, value))
                {
                    return;
                }

                _searchTargetData = value;
                RaisePropertyChanged(() => SearchTargetData);
            }
        }

        private int _searchHighlightButtonId;
        /// <summary>
        /// Bound from the search engine's current highlight id.
        /// </summary>
        public int SearchHighlightButtonId
        {
            get => _searchHighlightButtonId;
            set
            {
                if (_searchHighlightButtonId == value)
                {
                    return;
                }

                _searchHighlightButtonId = value;
                RaisePropertyChanged(() => SearchHighlightButtonId);
            }
        }

        private ButtonSearchResult _searchResult;
        /// <summary>
        /// When a result arrives, the target button's search data is looked up in the current page
        /// set by its TargetButtonId. A null result clears SearchTargetData.
        /// </summary>
        public ButtonSearchResult SearchResult
        {
            get => _searchResult;
            set
            {
                if (Equals(_searchResult, value))
                {
                    return;
                }

                _searchResult = value;

                RaisePropertyChanged(() => SearchResult);
                SearchTargetData = _searchResult == null ? null : Button.GetSearchData(PageSet, _searchResult.TargetButtonId);
            }
        }

        /// <summary>
        /// Example: MouseDwell with its pause setting on, in a page set whose mode supports access
        /// methods, gives false, so the button shows. The same user in a mode that does not support
        /// access methods gives true. The || operator short-circuits, so ModeSupportsAccessMethod
        /// is reached only when PageSet is non-null.
        /// </summary>
        public bool PauseAccessMethodButtonHidden
        {
            get
            {
                // Only Scanning, MouseDwell and GazeSelection can show the pause button, each
                // behind its own user setting. Without a page set the button is hidden.
                var enabled = AccessMethod != null && PageSet != null &&
                              (AccessMethod.Type == AccessMethodType.Scanning && PageSet.User.Settings.ScanningPauseAccessMethodButtonEnabled ||
                               AccessMethod.Type == AccessMethodType.MouseDwell && PageSet.User.Settings.MouseDwellPauseAccessMethodButtonEnabled ||
                               AccessMethod.Type == AccessMethodType.GazeSelection && PageSet.User.Settings.GazeSelectionPauseAccessMethodButtonEnabled);

                return !enabled || !PageSet.ModeSupportsAccessMethod();
            }
        }

        private Func<PopoverDialogSource> _getSearchDialogSource;
        /// <summary>
        /// Each Get...DialogSource delegate is set from outside and passed unchanged into the
        /// PopoverDialogInfo of the matching popover: search, data tracking, Atlas activity manager
        /// and sync.
        /// </summary>
        public Func<PopoverDialogSource> GetSearchDialogSource
        {
            get => _getSearchDialogSource;
            set
            {
                if (Equals(_getSearchDialogSource, value))
                {
                    return;
                }

                _getSearchDialogSource = value;
                RaisePropertyChanged(() => GetSearchDialogSource);
            }
        }

        private Func<PopoverDialogSource> _getDataTrackingDialogSource;
        public Func<PopoverDialogSource> GetDataTrackingDialogSource
        {
            get => _getDataTrackingDialogSource;
            set
            {
                if (Equals(_getDataTrackingDialogSource, value))
                {
                    return;
                }

                _getDataTrackingDialogSource = value;
                RaisePropertyChanged(() => GetDataTrackingDialogSource);
            }
        }

        private Func<PopoverDialogSource> _getAtlasLibraryActivityManagerDialogSource;
        public Func<PopoverDialogSource> GetBoardmakerActivityManagerDialogSource
        {
            get => _getAtlasLibraryActivityManagerDialogSource;
            set
            {
                if (Equals(_getAtlasLibraryActivityManagerDialogSource, value))
                {
                    return;
                }

                _getAtlasLibraryActivityManagerDialogSource = value;
                RaisePropertyChanged(() => GetBoardmakerActivityManagerDialogSource);
            }
        }

        private Func<PopoverDialogSource> _getSyncDialogSource;
        public Func<PopoverDialogSource> GetSyncDialogSource
        {
            get => _getSyncDialogSource;
            set
            {
                if (Equals(_getSyncDialogSource, value))
                {
                    return;
                }

                _getSyncDialogSource = value;
                RaisePropertyChanged(() => GetSyncDialogSource);
            }
        }

        /// <summary>
        /// Sync is hidden in Search mode, while the visual timer runs, while a token is fetched, on
        /// Atlas library pages, and in Use mode unless EnableSyncInUseMode is set.
        /// </summary>
        public bool SyncButtonHidden => Mode == PageSetMode.Search
                                        || VisualTimerState != VisualTimerState.Idle
                                        || SyncFetchingToken
                                        || !EnableSyncInUseMode && Mode == PageSetMode.Use
                                        || OnAtlasLibraryPage;

        /// <summary>
        /// Example: while a token is being fetched, SyncButtonHidden is true but SyncViewHidden is
        /// false. In Search mode with no fetch, both are true.
        /// </summary>
        public bool SyncViewHidden => SyncButtonHidden && !SyncFetchingToken;

        private bool _speechEnabled = true;
        /// <summary>
        /// Driven by the initial product query and the product enabled and disabled events. While
        /// it is true, the speech-disabled button is hidden.
        /// </summary>
        public bool SpeechEnabled
        {
            get => _speechEnabled;
            private set
            {
                if (_speechEnabled == value)
                {
                    return;
                }
                _speechEnabled = value;
                RaisePropertyChanged(() => SpeechDisabledButtonHidden);
                RaisePropertyChanged(() => SpeechEnabled);
            }
        }

        public bool SpeechDisabledButtonHidden => SpeechEnabled || VisualTimerState != VisualTimerState.Idle;

        private bool _animateSpeechDisabledButton = false;
        /// <summary>
        /// True during the two-second flash that OnDisabledProductTried starts, and false again
        /// when its timer fires.
        /// </summary>
        public bool AnimateSpeechDisabledButton
        {
            get => _animateSpeechDisabledButton;
            private set
            {
                if (_animateSpeechDisabledButton == value)
                {
                    return;
                }
                _animateSpeechDisabledButton = value;
                RaisePropertyChanged(() => AnimateSpeechDisabledButton);
            }
        }

        private bool _animateNetworkInfo = false;
        /// <summary>
        /// True during the two-second flash that UpdateNetworkButtonVisibility starts, and false
        /// again when its timer fires.
        /// </summary>
        public bool AnimateNetworkInfoButton
        {
            get => _animateNetworkInfo;
            private set
            {
                if (_animateNetworkInfo == value)
                {
                    return;
                }

                _animateNetworkInfo = value;

                RaisePropertyChanged(() => AnimateNetworkInfoButton);
            }
        }

        /// <summary>
        /// Hidden unless the user setting enables it. It is also hidden in Search mode and on Atlas
        /// pages but, unlike most buttons, not while the visual timer runs.
        /// </summary>
        public bool DataTrackingButtonHidden => !EnableTopBarDataTrackingButton
                                                || Mode == PageSetMode.Search
                                                || OnAtlasLibraryPage;

        private bool _enableTopBarDataTrackingButton;
        public bool EnableTopBarDataTrackingButton
        {
            get => _enableTopBarDataTrackingButton;
            set
            {
                if (_enableTopBarDataTrackingButton == value)
                {
                    return;
                }
                _enableTopBarDataTrackingButton = value;
                RaisePropertyChanged(() => DataTrackingButtonHidden);
                RaisePropertyChanged(() => EnableTopBarDataTrackingButton);
            }
        }

        /// <summary>
        /// The partner window is visible only while a SecondaryDisplayViewModel exists and the page
        /// is not an Atlas page.
        /// </summary>
        public bool PartnerWindowHidden => SecondaryDisplayViewModel == null || OnAtlasLibraryPage;

        public bool LightbulbButtonHidden => Mode == PageSetMode.Search
                                             || VisualTimerState != VisualTimerState.Idle
                                             || !EnableLightbulbInUseMode && Mode == PageSetMode.Use
                                             || OnAtlasLibraryPage;

        private bool _networkButtonHidden;
        /// <summary>
        /// Assigned only by UpdateNetworkButtonVisibility, from the network icon service's state.
        /// </summary>
        public bool NetworkButtonHidden
        {
            get => _networkButtonHidden;
            private set
            {
                if (_networkButtonHidden == value)
                {
                    return;
                }
                _networkButtonHidden = value;
                RaisePropertyChanged(() => NetworkButtonHidden);
            }
        }

        public bool SearchButtonHidden => OnAtlasLibraryPage;

        /// <summary>
        /// Settings and Done never show together: Settings shows only in Use mode and Done only in
        /// Edit mode. Both also require a non-Atlas page and an idle timer.
        /// </summary>
        public bool SettingsButtonHidden => Mode != PageSetMode.Use
                                            || OnAtlasLibraryPage
                                            || VisualTimerState != VisualTimerState.Idle;

        public bool DoneButtonHidden => Mode != PageSetMode.Edit
                                        || OnAtlasLibraryPage
                                        || VisualTimerState != VisualTimerState.Idle;

        /// <summary>
        /// The search bar shows only in Search mode, off Atlas pages and with the timer idle.
        /// </summary>
        public bool SearchBarHidden => Mode != PageSetMode.Search
                                    || OnAtlasLibraryPage
                                    || VisualTimerState != VisualTimerState.Idle;

        /// <summary>
        /// Works the reverse of most buttons: the Boardmaker buttons show only on Atlas folder or
        /// activity pages, and only while the timer is idle.
        /// </summary>
        public bool BoardmakerButtonsHidden => !OnAtlasLibraryPage
                                        || VisualTimerState != VisualTimerState.Idle;

        public bool BoardmakerActivityManagerHidden => !OnAtlasLibraryPage
                                               || VisualTimerState != VisualTimerState.Idle;

        /// <summary>
        /// Shown only when the current page's metadata marks it as pre-release, outside Search
        /// mode, with the timer idle and off Atlas pages. A page without metadata, or no page at
        /// all, hides it.
        /// </summary>
        public bool PreReleaseContentWarningButtonHidden => _currentPage?.Metadata == null
                                                            || !_currentPage.Metadata.IsPreReleaseMetadata()
                                                            || Mode == PageSetMode.Search
                                                            || VisualTimerState != VisualTimerState.Idle
                                                            || OnAtlasLibraryPage;

        public bool VocabPlannerButtonHidden => !CanVocabPlan
                                                || Mode == PageSetMode.Search
                                                || OnAtlasLibraryPage
                                                || VisualTimerState != VisualTimerState.Idle;

        private bool _isModeling;
        /// <summary>
        /// Bound from the user's ButtonUsageModelingMode. It swaps the data tracking image between
        /// the normal and modeling variants.
        /// </summary>
        public bool IsModeling
        {
            get => _isModeling;
            set
            {
                if (_isModeling == value)
                {
                    return;
                }

                _isModeling = value;
                RaisePropertyChanged(() => IsModeling);
                DataTrackingButtonData.Image = _isModeling ? _dataTrackingModelingImg : _dataTrackingImg;
            }
        }

        /// <summary>
        /// Bound from the user. A new method re-raises every property that reads its type,
        /// re-raises the pause command's CanExecute and recomputes the navigation buttons'
        /// CaregiverAccessible.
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

                _accessMethod = value;
                RaisePropertyChanged(() => TopBarNavigationButtonsAccessible);
                RaisePropertyChanged(() => PauseAccessMethodButtonHidden);
                RaisePropertyChanged(() => AccessibilityState);
                RaisePropertyChanged(() => AccessMethod);
                PauseAccessMethodButtonData.SingleTappedCommand.TryRaiseCanExecuteChanged();
                UpdateTopBarNavigationButtonAccessibility();
            }
        }

        /// <summary>
        /// Example: Started shows the pause image, and any other state shows the play image. This
        /// matches what the pause button command will do on the next tap.
        /// </summary>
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
                RaisePropertyChanged(() => AccessMethodState);
                PauseAccessMethodButtonData.Image = _accessMethodState == AccessMethodState.Started ? _pauseAccessMethodImg : _playAccessMethodImg;
            }
        }

        private VisualTimerModel _visualTimer;
        /// <summary>
        /// Bound from the user. VisualTimerState changes only through the State subscription, so a
        /// newly assigned timer's current state is not copied until that state changes.
        /// </summary>
        public VisualTimerModel VisualTimer
        {
            get => _visualTimer;
            set
            {
                if (Equals(_visualTimer, value))
                {
                    return;
                }

                _visualTimer = value;
                RaisePropertyChanged(() => VisualTimer);

                _visualTimerStateSubscription?.Dispose();
                _visualTimerStateSubscription = null;

                if (value == null)
                {
                    return;
                }

                _visualTimerStateSubscription = VisualTimer.SafeWeakSubscribe<VisualTimerState>(nameof(VisualTimer.State), OnVisualTimerStateChanged);
            }
        }

        private VisualTimerState _visualTimerState;
        /// <summary>
        /// Nearly every button's visibility checks this value, so all of them are re-raised. The
        /// colours are recomputed because UpdateBackgroundColors resets the timer fill colour.
        /// </summary>
        public VisualTimerState VisualTimerState
        {
            get => _visualTimerState;
            private set
            {
                if (_visualTimerState == value)
                {
                    return;
                }

                _visualTimerState = value;

                RaisePropertyChanged(() => SyncButtonHidden);
                RaisePropertyChanged(() => SyncAlertVisible);
                RaisePropertyChanged(() => SyncViewHidden);
                RaisePropertyChanged(() => SpeechDisabledButtonHidden);
                RaisePropertyChanged(() => LightbulbButtonHidden);
                RaisePropertyChanged(() => SettingsButtonHidden);
                RaisePropertyChanged(() => DoneButtonHidden);
                RaisePropertyChanged(() => SearchBarHidden);
                RaisePropertyChanged(() => BoardmakerButtonsHidden);
                RaisePropertyChanged(() => VocabPlannerListName);
                RaisePropertyChanged(() => BoardmakerActivityManagerHidden);
                RaisePropertyChanged(() => PreReleaseContentWarningButtonHidden);
                RaisePropertyChanged(() => VocabPlannerButtonHidden);
                RaisePropertyChanged(() => VisualTimerState);

                VisualTimerCancelButtonData.SingleTappedCommand.RaiseCanExecuteChanged();

                UpdateBackgroundColors(Mode);
            }
        }

        private BritezaColor _visualTimerBackgroundColor;
        public BritezaColor VisualTimerBackgroundColor
        {
            get => _visualTimerBackgroundColor;
            private set
            {
                if (Equals(_visualTimerBackgroundColor, value))
                {
                    return;
                }
                _visualTimerBackgroundColor = value;
                RaisePropertyChanged(() => VisualTimerBackgroundColor);
            }
        }

        private HighlightInfo _accessHighlightInfo;
        public HighlightInfo AccessHighlightInfo
        {
            get => _accessHighlightInfo;
            private set
            {
                if (Equals(_accessHighlightInfo, value))
                {
                    return;
                }

                _accessHighlightInfo = value;

                RaisePropertyChanged(() => AccessHighlightInfo);
            }
        }

        private string _audioCue;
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
                RaisePropertyChanged(() => AudioCue);
            }
        }

        private string _audioCueLanguage;
        /// <summary>
        /// Taken from the current page's language model name. UpdateAudioCueLanguage copies it onto
        /// each button view model that has a spoken cue.
        /// </summary>
        public string AudioCueLanguage
        {
            get => _audioCueLanguage;
            private set
            {
                if (string.Equals(_audioCueLanguage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _audioCueLanguage = value;
                RaisePropertyChanged(() => AudioCueLanguage);
            }
        }

        public IBritezaSound AudioCueRecording { get; }

        /// <summary>
        /// Bound from PageSet.VocabPlannerEnabled. It switches the planner button image between on
        /// and off and re-raises the list name.
        /// </summary>
        public bool VocabPlannerEnabled
        {
            get => _vocabPlannerEnabled;
            set
            {
                if (_vocabPlannerEnabled == value)
                {
                    return;
                }

                _vocabPlannerEnabled = value;

                RaisePropertyChanged(() => VocabPlannerListName);
                RaisePropertyChanged(() => VocabPlannerEnabled);
                VocabPlannerButtonData.Image = value ? _vocabPlannerOnImage : _vocabPlannerOffImage;
            }
        }

        /// <summary>
        /// Returns null when the planner is off or when the Boardmaker buttons are showing. Names
        /// longer than the service's limit, or 100 if there is no service, are cut and given a
        /// "..." suffix so that the result is exactly the limit long. Example: a 120-character name
        /// with a limit of 100 keeps 97 characters plus "...", which makes 100.
        /// </summary>
        public string VocabPlannerListName
        {
            get
            {
                if (!VocabPlannerEnabled || !BoardmakerButtonsHidden)
                {
                    return null;
                }

                var listName = PageSet?.GetVocabList(PageSet?.VocabPlannerCurrentListUniqueId ?? Guid.Empty)?.Name;
                var maxNameLength = PageSet?.VocabPlannerService?.MaxVocabListNameLength ?? 100;
                if (listName != null && listName.Length > maxNameLength)
                {
                    listName = listName[..(maxNameLength - 3)] + "...";
                }

                return listName;
            }
        }

        /// <summary>
        /// True only when a page set exists and reports the capability. A null PageSet gives false.
        /// </summary>
        private bool CanVocabPlan => PageSet?.HasVocabPlannerCapability == true;

        /// <summary>
        /// On Atlas folder and activity pages the regular bar gives way to the Boardmaker buttons,
        /// and most visibility rules test this property.
        /// </summary>
        private bool OnAtlasLibraryPage =>
            CurrentPage?.PageType == PageType.AtlasFolder ||
            CurrentPage?.PageType == PageType.AtlasActivity;

        private BritezaAccessRect _accessibilityBounds;
        public BritezaAccessRect AccessibilityBounds
        {
            get => _accessibilityBounds;
            set
            {
                if (Equals(_accessibilityBounds, value))
                {
                    return;
                }

                _accessibilityBounds = value;

                RaisePropertyChanged(() => AccessibilityBounds);
            }
        }

        /// <summary>
        /// With Scanning, the whole top bar joins the scan only when the user's ScanningScanTopBar
        /// setting is on. Any other access method, or none, keeps the bar Active.
        /// </summary>
        public AccessibilityState AccessibilityState
        {
            get
            {
                if (_accessMethod != null &&
                    _accessMethod.Type == AccessMethodType.Scanning)
                {
                    var pageSet = PageSet;
                    return pageSet.User.Settings.ScanningScanTopBar
                               ? AccessibilityState.Active
                               : AccessibilityState.Inactive;
                }

                return AccessibilityState.Active;
            }
        }

        public void AccessibilityHighlight(HighlightInfo highlightInfo)
        {
            // Stores the highlight so that the bound AccessHighlightInfo notifies the view.
            AccessHighlightInfo = highlightInfo;
        }

        /// <summary>
        /// Plays this bar's cue through the shared cue service with the bar's own AudioCue,
        /// recording and language. The finished callback is passed straight through.
        /// </summary>
        public void PlayAccessibilityCue(
            AccessibilityCueOptions options,
            Action finished)
        {
            CoreIoc.Provider.Resolve<IAccessibilityCueService>()
                .PlayAccessibilityCue(
                    options,
                    () => false,
                    AudioCue,
                    AudioCueRecording,
                    AudioCueLanguage,
                    finished);
        }

        /// <summary>
        /// Adds back, home, dashboard and timer-cancel, in that order, each only if its own
        /// AccessibilityState is Active. The other top-bar buttons are not added to the model here.
        /// </summary>
        public void BuildAccessibilityModel(
            List<IAccessibilityItem> model,
            bool grouped)
        {
            if (BackButtonData.AccessibilityState == AccessibilityState.Active)
            {
                model.Add(BackButtonData);
            }

            if (HomeButtonData.AccessibilityState == AccessibilityState.Active)
            {
                model.Add(HomeButtonData);
            }

            if (DashboardButtonData.AccessibilityState == AccessibilityState.Active)
            {
                model.Add(DashboardButtonData);
            }

            if (VisualTimerCancelButtonData.AccessibilityState == AccessibilityState.Active)
            {
                model.Add(VisualTimerCancelButtonData);
            }
        }

        /// <summary>
        /// Restarts the hourly sync check when the app returns, unless a sync dialog is open.
        /// </summary>
        public Task OnAppDidBecomeActive()
        {
            StartSyncTimer();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops the timer while the app is inactive; OnAppDidBecomeActive starts it again.
        /// </summary>
        public Task OnAppWillResignActive()
        {
            if (SyncStatusTimer.IsRunning)
            {
                SyncStatusTimer.Stop();
            }
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs from the constructor and on language change. The Done label is the only button text
        /// set here, and an open search view model is localized as well.
        /// </summary>
        public void Localize()
        {
            UpdateAudioCueLanguage();

            DoneButtonData.Label = Strings.GenericDone;

            SearchViewModel?.Localize();
        }

        /// <summary>
        /// Pushes the page's language name, or null when there is no page, to each button that has
        /// a spoken cue.
        /// </summary>
        private void UpdateAudioCueLanguage()
        {
            AudioCueLanguage = _currentPage?.LanguageModel?.Name;

            BackButtonData.AudioCueLanguage = AudioCueLanguage;
            DashboardButtonData.AudioCueLanguage = AudioCueLanguage;
            HomeButtonData.AudioCueLanguage = AudioCueLanguage;
            SearchButtonData.AudioCueLanguage = AudioCueLanguage;
            SpeechDisabledButtonData.AudioCueLanguage = AudioCueLanguage;
            SyncButtonData.AudioCueLanguage = AudioCueLanguage;
            SettingsButtonData.AudioCueLanguage = AudioCueLanguage;
            DoneButtonData.AudioCueLanguage = AudioCueLanguage;
            VisualTimerCancelButtonData.AudioCueLanguage = AudioCueLanguage;
            DataTrackingButtonData.AudioCueLanguage = AudioCueLanguage;
            VocabPlannerButtonData.AudioCueLanguage = AudioCueLanguage;
        }

        /// <summary>
        /// The handler reads _currentPage rather than the sender. This works because the
        /// subscription is always moved together with _currentPage.
        /// </summary>
        private void OnCurrentPageImageChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            PageImage = _currentPage.Image;
        }

        private void OnCurrentPageTitleChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            Title = _currentPage.Title;
        }

        private void OnVisualTimerStateChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Copies the subscribed timer's state into VisualTimerState, whose setter fans the
            // change out to the visibility properties and colours.
            VisualTimerState = VisualTimer.State;
        }

        /// <summary>
        /// Back, home and dashboard become caregiver-accessible exactly when the flag for the
        /// current access method is off. Turning that flag on clears CaregiverAccessible on all
        /// three.
        /// </summary>
        private void UpdateTopBarNavigationButtonAccessibility()
        {
            BackButtonData.CaregiverAccessible = !TopBarNavigationButtonsAccessible;
            HomeButtonData.CaregiverAccessible = !TopBarNavigationButtonsAccessible;
            DashboardButtonData.CaregiverAccessible = !TopBarNavigationButtonsAccessible;
        }

        /// <summary>
        /// Closes the sync dialog from outside with an Ok result, through the same path as the
        /// dialog's own callback.
        /// </summary>
        public void CloseSync()
        {
            OnSyncModalEnded(ModalResult.Ok);
        }

        public void RefreshPremiumSymbolStatus(SnapProduct associatedProduct, bool enabled)
        {
            if (PageImage != null && PageImage is IPremiumSymbolImage)
            {
                // Force an update of the page image.
                // If the symbol is not loaded, then we need to again call the symbol provider
                // to possibly get a downloadable image, or the default image.
                var currentImage = PageImage;
                PageImage = null;
                PageImage = currentImage;
            }
        }

        /// <summary>
        /// Releases things in order: bindings and weak subscriptions first, then the page set's
        /// event handlers, then pending sync work, the timers, external service registrations and
        /// any open secondary view models.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose does not dispose the given properties (i.e. PageSet).

                // Dispose safe weak-subscriptions
                _pageSetBinding?.Dispose();
                _pageSetBinding = null;

                _pageSetNavigatorBinding?.Dispose();
                _pageSetNavigatorBinding = null;

                _pageSetSearchEngineBinding?.Dispose();
                _pageSetSearchEngineBinding = null;

                _userBinding?.Dispose();
                _userBinding = null;

                _userSettingsBinding?.Dispose();
                _userSettingsBinding = null;

                _pageImageSubscription?.Dispose();
                _pageImageSubscription = null;

                _pageTitleSubscription?.Dispose();
                _pageTitleSubscription = null;

                _visualTimerStateSubscription?.Dispose();
                _visualTimerStateSubscription = null;

                // Lightbulb
                _lightbulbBinding?.Dispose();
                _lightbulbBinding = null;

                // Explicitly unhook from events that are external from us.
                if (_pageSet != null)
                {
                    _pageSet.PageSetChangedEvent -= OnSyncStatusChanged;
                    if (_pageSet.User != null)
                    {
                        _pageSet.User.SyncPermissionsCache.PermissionsUpdated -= OnSyncPermissionsUpdated;
                        _pageSet.User.LoginStateChanged -= OnUserLoginStateChanged;
                    }

                    if (_pageSet.Navigator?.NavigationStack != null)
                    {
                        _pageSet.Navigator.NavigationStack.CollectionChanged -= NavigationStackOnCollectionChanged;
                    }
                }

                // Cancelling before disposal signals any UpdateSyncStatus,
                // UpdateStatusFromCacheAsync or AcquireSyncToken that still holds the token.
                _syncCts?.Cancel();
                _syncCts?.Dispose();
                _syncCts = null;

                _syncStatusTimer?.Dispose();
                _syncStatusTimer = null;

                _syncControlBinding?.Dispose();
                _syncControlBinding = null;

                _speechDisabledAnimationTimer?.Dispose();
                _speechDisabledAnimationTimer = null;

                _networkInfoAnimationTimer?.Dispose();
                _networkInfoAnimationTimer = null;

                // Unregister from events.
                _productManager.DisabledSnapProductTried -= OnDisabledProductTried;
                _productManager.SnapProductEnabled -= OnProductEnabled;
                _productManager.SnapProductDisabled -= OnProductDisabled;

                _networkIconService.PropertyChanged -= OnNetworkIconServicePropertyChanged;

                _appEventService.UnRegisterApplicationEventHandler(this);

                _secondaryDisplayBinding?.Dispose();
                _secondaryDisplayBinding = null;

                // Close any secondary view models
                _syncControlViewModel?.Dispose();
                _syncControlViewModel = null;

                _atlasLibraryActivityManagerViewModel?.Dispose();
                _atlasLibraryActivityManagerViewModel = null;

                _speechPurchaseViewModel?.Dispose();
                _speechPurchaseViewModel = null;

                _passcodeViewModel?.Dispose();
                _passcodeViewModel = null;
            }
        }

        /// <summary>
        /// Goes to Edit mode. When the current mode supports access methods and editing requires a
        /// passcode, it asks for one first with the user switched to Touch. A correct passcode
        /// changes the mode and leaves the user on Touch; a cancel restores the remembered method.
        /// </summary>
        private void TryEnterEditMode()
        {
            if (PageSet == null)
            {
                return;
            }

            if (PageSet.ModeSupportsAccessMethod() && _globalSettings.PasscodeForEditing)
            {
                _prevAccessMethod = _accessMethod?.Type ?? AccessMethodType.Touch;
                PageSet.User.AccessMethodType = AccessMethodType.Touch;
                _passcodeViewModel = new PasscodeViewModel(result =>
                {
                    _dialogPresenter.CloseDialog(_passcodeViewModel);
                    _passcodeViewModel = null;

                    if (result == ModalResult.Ok)
                    {
                        Mode = PageSetMode.Edit;
                        return;
                    }

                    PageSet.User.AccessMethodType = _prevAccessMethod;
                }, PasscodeMode.Entry);

                _dialogPresenter.ShowDialog(new StandardDialogInfo(_passcodeViewModel));

                return;
            }

            Mode = PageSetMode.Edit;
        }

        /// <summary>
        /// Performs back, home or dashboard navigation. Without a passcode requirement, or in a
        /// mode that does not support access methods, it acts at once. Otherwise it asks for the
        /// passcode with the user on Touch, then restores the remembered method before acting,
        /// whatever the result. PageSet is non-null here because each navigation command's
        /// CanExecute requires it.
        /// </summary>
        private void TryTopBarNavigationButton(int buttonId)
        {

            if (!_globalSettings.PasscodeForTopBarNavigation || !PageSet.ModeSupportsAccessMethod())
            {
                OnNavigatingTopBarButtonSelected(buttonId);
                if (buttonId == 0)
                {
                    PageSet?.Navigator.GoBack();
                }
                else if (buttonId == PageSetSearchEngine.TopBarGoHomeButtonId)
                {
                    PageSet?.Navigator.GoHome();
                }
                else if (buttonId == PageSetSearchEngine.TopBarDashboardButtonId)
                {
                    PageSet?.Navigator.OpenDashboard(false);
                }
                return;
            }
            _prevAccessMethod = _accessMethod?.Type ?? AccessMethodType.Touch;
            void OnPasscodeModalEnded(ModalResult result)
            {
                _dialogPresenter.CloseDialog(_passcodeViewModel);
                _passcodeViewModel = null;
                PageSet.User.AccessMethodType = _prevAccessMethod;
                if (result == ModalResult.Ok)
                {
                    OnNavigatingTopBarButtonSelected(buttonId);
                    if (buttonId == 0)
                    {
                        PageSet?.Navigator.GoBack();
                    }
                    else if (buttonId == PageSetSearchEngine.TopBarGoHomeButtonId)
                    {
                        PageSet?.Navigator.GoHome();
                    }
                    else if (buttonId == PageSetSearchEngine.TopBarDashboardButtonId)
                    {
                        PageSet?.Navigator.OpenDashboard(false);
                    }
                }
            }

            PageSet.User.AccessMethodType = AccessMethodType.Touch;
            _passcodeViewModel = new PasscodeViewModel(OnPasscodeModalEnded, PasscodeMode.Entry);
            _dialogPresenter.ShowDialog(new StandardDialogInfo(_passcodeViewModel));
        }

        /// <summary>
        /// Opens search. In a mode that supports access methods the user is switched to Touch
        /// before the passcode check, so the switch also happens when no passcode is required.
        /// OnSearchModalEnded restores the method when search ends without a result.
        /// </summary>
        private void TryStartSearch()
        {
            _prevAccessMethod = _accessMethod?.Type ?? AccessMethodType.Touch;
            if (PageSet.ModeSupportsAccessMethod())
            {
                PageSet.User.AccessMethodType = AccessMethodType.Touch;
                if (_globalSettings.PasscodeForSearch)
                {
                    void OnPasscodeModalEnded(ModalResult result)
                    {
                        _dialogPresenter.CloseDialog(_passcodeViewModel);
                        _passcodeViewModel = null;
                        if (result == ModalResult.Ok)
                        {
                            StartSearch();
                            return;
                        }

                        PageSet.User.AccessMethodType = _prevAccessMethod;
                    }

                    _passcodeViewModel =
                        new PasscodeViewModel(OnPasscodeModalEnded, PasscodeMode.Entry);
                    _dialogPresenter.ShowDialog(new StandardDialogInfo(_passcodeViewModel));
                    return;
                }
            }
            StartSearch();
        }

        /// <summary>
        /// The bar turns Berry at once, before Mode changes. Any running visual timer is stopped
        /// while the popover is open.
        /// </summary>
        private void StartSearch()
        {
            UpdateBackgroundColors(PageSetMode.Search);

            SearchViewModel = new SearchViewModel(OnSearchModalEnded, PageSet.SearchEngine);

            _dialogPresenter.ShowDialog(new PopoverDialogInfo(SearchViewModel, GetSearchDialogSource, () => true, true));

            StopVisualTimer();
        }

        /// <summary>
        /// The selected result is read before the view model is cleared. A chosen result seeds the
        /// search engine and leaves the access method unchanged. No result restores the remembered
        /// method and the colours for the current Mode.
        /// </summary>
        private void OnSearchModalEnded(ModalResult modalResult)
        {
            var searchResult = SearchViewModel?.SelectedResult;
            _dialogPresenter.CloseDialog(SearchViewModel);
            SearchViewModel = null;

            if (searchResult != null)
            {
                PageSet.SearchEngine.SeedSearch(searchResult);
            }
            else
            {
                PageSet.User.AccessMethodType = _prevAccessMethod;
                UpdateBackgroundColors(Mode);
            }
        }

        /// <summary>
        /// Follows the same passcode pattern as TryEnterEditMode, guarded by CanVocabPlan, and ends
        /// in VocabPlannerEdit mode.
        /// </summary>
        private void TryEnterVocabPlannerEditMode()
        {
            if (!CanVocabPlan)
            {
                return;
            }

            if (PageSet.ModeSupportsAccessMethod() && _globalSettings.PasscodeForEditing)
            {
                _prevAccessMethod = _accessMethod?.Type ?? AccessMethodType.Touch;
                PageSet.User.AccessMethodType = AccessMethodType.Touch;
                void OnPasscodeModalEnded(ModalResult result)
                {
                    _dialogPresenter.CloseDialog(_passcodeViewModel);
                    _passcodeViewModel = null;

                    if (result == ModalResult.Ok)
                    {
                        Mode = PageSetMode.VocabPlannerEdit;
                        return;
                    }

                    PageSet.User.AccessMethodType = _prevAccessMethod;
                }

                _passcodeViewModel = new PasscodeViewModel(OnPasscodeModalEnded, PasscodeMode.Entry);
                _dialogPresenter.ShowDialog(new StandardDialogInfo(_passcodeViewModel));

                return;
            }

            Mode = PageSetMode.VocabPlannerEdit;
        }

        /// <summary>
        /// In Search mode the id goes to the search engine and nothing else happens. Edit and the
        /// other non-Use modes do nothing here.
        /// </summary>
        private void OnNavigatingTopBarButtonSelected(int buttonId)
        {
            if (Mode == PageSetMode.Search)
            {
                PageSet.SearchEngine.PostProcessButtonCommands(buttonId);
                return;
            }

            if (Mode == PageSetMode.Use)
            {
                // Only Use mode notifies the access method that a selection is complete.
                _accessMethod?.OnScreenModelNotification(ScreenModelNotification.SystemButtonSelected, null);
            }
        }

        // Check the service to see if our file status has changed
        private async Task UpdateSyncStatus(CancellationToken ct = default)
        {
            // Works in stages, and each stage may finish early. A document that is not synced, or
            // no web connection, gives no badge and the unshared icon. A logged-out user or a
            // failed server call goes through HandleFailedSyncOperation. A server refusal keeps
            // only the cached state. Otherwise the permissions are refreshed, the change set and
            // share requests are checked, and the flags build up in alertStatus before both
            // properties are set.
            var currentUser = PageSet.User;
            if (currentUser == null)
            {
                return;
            }
            var cache = currentUser.SyncPermissionsCache;
            var documentId = PageSet.UniqueId;
            var syncImage = _syncUnsharedImage;
            var alertStatus = BadgeAlertStatus.None;

            if (!cache.IsSynced(documentId) || !_connectionService.IsWebConnectionAvailable())
            {
                SyncAlertStatus = alertStatus;
                SyncButtonData.Image = syncImage;
                return;
            }

            // if the user is logged out, then we skip the network request but continue checking for local share requests
            var isLoggedIn = currentUser.IsLoggedIn;

            var currentServerValue = false;

            Exception syncException = null;
            if (isLoggedIn)
            {
                // The wrapped call returns a result object. The server's answer counts only when
                // Success is true, and any error is taken from its TranslatedException.
                var currentServerValueResult = await SnapSyncClient.TrySyncOperation(() => _syncServer.CanSyncDocument(_pageSet.SchemaVersion, ct));
                currentServerValue = currentServerValueResult.Success && currentServerValueResult.Value;
                syncException = currentServerValueResult.Error?.TranslatedException;
            }

            // Example: a synced document with the user logged out reaches here with syncException
            // null. HandleFailedSyncOperation treats that as an error, because null is neither an
            // HttpRequestException nor an IOException.
            if (!isLoggedIn || syncException != null)
            {
                HandleFailedSyncOperation(cache, syncException, ref alertStatus, ref syncImage);
                SyncAlertStatus = alertStatus;
                SyncButtonData.Image = syncImage;
                return;
            }
            if (!currentServerValue)
            {
                // The current server state indicating it can not be synced means the PageSet may have been version upgraded. Only cached state remains.
                if (cache.IsSynced(documentId))
                {
                    SyncAlertStatus = BadgeAlertStatus.SyncErrorPresent;
                }

                if (cache.IsShared(documentId))
                {
                    SyncButtonData.Image = _syncSharedImage;
                }

                return;
            }

            // The permissions refresh runs only after the server has said the document can sync. A
            // failed refresh goes through the same error handling as a failed server call.
            var permissionsResult = await currentUser.UpdateSyncPermissionsCacheAsync(documentId, ct);
            if (!permissionsResult.Success)
            {
                HandleFailedSyncOperation(cache, permissionsResult.Error.TranslatedException, ref alertStatus, ref syncImage);
            }
            else
            {
                // Compare the current sync value with the server
                var syncInfo = permissionsResult.Value;

                if (syncInfo.CurrentSyncValue != null)
                {
                    var changeSetInfoResult = await SnapSyncClient.TrySyncOperation(() => 
                                                              SnapSyncClient.GetChangeSetInfo(syncInfo.CurrentSyncValue.ToString(),
                                                                                              PageSet,
                                                                                              _syncServer,
                                                                                              ct,
                                                                                              true));

                    // Only a change set that was actually returned and whose status is not
                    // UpToDate adds SyncChangesAvailable. A lookup with no value adds nothing.
                    if(changeSetInfoResult.Value != null && changeSetInfoResult.Value.SyncChangeStatus!=SyncChangeStatus.UpToDate)
                    {
                        alertStatus |= BadgeAlertStatus.SyncChangesAvailable;
                    }

                    if (!syncInfo.AuthorizedForSync)
                    {
                        alertStatus |= BadgeAlertStatus.SyncErrorPresent;
                    }

                    var myTbdEmail = currentUser.Settings.MyTbdEmailAddress;
                    // The shared icon is used when the current user is not the owner by their
                    // configured email, or when any sync permissions exist.
                    if (!syncInfo.IsOwner(myTbdEmail) || syncInfo.SyncPermissions.Any())
                    {
                        syncImage = _syncSharedImage;
                    }
                }

                // Now check for pending requests
                var quadaDorApi = CoreIoc.Provider.Resolve<QuadaDorApi>();

                // Pending share_copy requests also add SyncChangesAvailable, even when the
                // document itself is up to date. A failed request adds nothing.
                var shareRequestsResult = await QuadaDor.TryOperation(() => quadaDorApi.GetShareRequestsAsync(ct));
                if (shareRequestsResult.Success)
                {
                    if (shareRequestsResult.Value.Any(sr => sr.Action == ShareActions.share_copy))
                    {
                        alertStatus |= BadgeAlertStatus.SyncChangesAvailable;
                    }
                }
            }
            SyncAlertStatus = alertStatus;
            SyncButtonData.Image = syncImage;
        }

        /// <summary>
        /// Adds SyncErrorPresent only for a synced document and an exception that is neither an
        /// HttpRequestException nor an IOException. Connection-type failures therefore do not mark
        /// an error, while a null exception does. The icon becomes shared whenever the cache says
        /// the document is shared.
        /// </summary>
        private void HandleFailedSyncOperation(Snap.Core.Services.ISyncPermissionsCache cache, Exception exception, ref BadgeAlertStatus alertStatus, ref IBritezaImage syncImage)
        {
            var documentId = PageSet.UniqueId;
            // Technically we should probably always indicate when we fail to access the server,
            // as the state will get out of sync.
            if (cache.IsSynced(documentId) && exception is not HttpRequestException and not System.IO.IOException)
            {
                alertStatus |= BadgeAlertStatus.SyncErrorPresent;
            }

            // IsShared also indicates that IsSynced, so no reason to check IsSynced here.
            if (cache.IsShared(documentId))
            {
                syncImage = _syncSharedImage;
            }
        }

        /// <summary>
        /// Follows the same Touch-then-passcode pattern as search, governed by PasscodeForSync.
        /// Once the check passes, token acquisition starts in the background with the shared
        /// cancellation token.
        /// </summary>
        private void TryStartSync()
        {
            _prevAccessMethod = _accessMethod?.Type ?? AccessMethodType.Touch;
            if (PageSet.ModeSupportsAccessMethod())
            {
                PageSet.User.AccessMethodType = AccessMethodType.Touch;
                if (_globalSettings.PasscodeForSync)
                {
                    void OnPasscodeModalEnded(ModalResult result)
                    {
                        _dialogPresenter.CloseDialog(_passcodeViewModel);
                        _passcodeViewModel = null;
                        if (result == ModalResult.Ok)
                        {
                            AcquireSyncToken(_syncCts.Token).FireAndForget(_logger);
                            return;
                        }

                        PageSet.User.AccessMethodType = _prevAccessMethod;
                    }

                    _passcodeViewModel =
                        new PasscodeViewModel(OnPasscodeModalEnded, PasscodeMode.Entry);
                    _dialogPresenter.ShowDialog(new StandardDialogInfo(_passcodeViewModel));
                    return;
                }
            }

            AcquireSyncToken(_syncCts.Token).FireAndForget(_logger);
        }

        /// <summary>
        /// Governed by PasscodeForDataTracking. The remembered method is restored when the passcode
        /// is cancelled or, later, when the flyout closes.
        /// </summary>
        private void TryShowDataTrackingFlyout()
        {
            _prevAccessMethod = _accessMethod?.Type ?? AccessMethodType.Touch;
            if (PageSet.ModeSupportsAccessMethod())
            {
                PageSet.User.AccessMethodType = AccessMethodType.Touch;
                if (_globalSettings.PasscodeForDataTracking)
                {
                    void OnPasscodeModalEnded(ModalResult result)
                    {
                        _dialogPresenter.CloseDialog(_passcodeViewModel);
                        _passcodeViewModel = null;
                        if (result == ModalResult.Ok)
                        {
                            ShowDataTrackingFlyout();
                            return;
                        }

                        PageSet.User.AccessMethodType = _prevAccessMethod;
                    }

                    _passcodeViewModel = new PasscodeViewModel(OnPasscodeModalEnded, PasscodeMode.Entry);
                    _dialogPresenter.ShowDialog(new StandardDialogInfo(_passcodeViewModel));
                    return;
                }
            }
            ShowDataTrackingFlyout();
        }

        /// <summary>
        /// Uses the general PasscodeEnabled setting. The remembered method is restored on cancel or
        /// when the flyout closes.
        /// </summary>
        private void TryShowBoardmakerActivityManagerFlyout()
        {
            _prevAccessMethod = _accessMethod?.Type ?? AccessMethodType.Touch;
            if (PageSet.ModeSupportsAccessMethod())
            {
                PageSet.User.AccessMethodType = AccessMethodType.Touch;
                if (_globalSettings.PasscodeEnabled)
                {
                    void OnPasscodeModalEnded(ModalResult result)
                    {
                        _dialogPresenter.CloseDialog(_passcodeViewModel);
                        _passcodeViewModel = null;
                        if (result == ModalResult.Ok)
                        {
                            ShowBoardmakerActivityManagerFlyout();
                            return;
                        }

                        PageSet.User.AccessMethodType = _prevAccessMethod;
                    }

                    _passcodeViewModel = new PasscodeViewModel(OnPasscodeModalEnded, PasscodeMode.Entry);
                    _dialogPresenter.ShowDialog(new StandardDialogInfo(_passcodeViewModel));
                    return;
                }
            }
            ShowBoardmakerActivityManagerFlyout();
        }

        /// <summary>
        /// Here the user is switched to Touch only when a passcode will be asked, and the method is
        /// restored before launching, whatever the result.
        /// </summary>
        private void TryLaunchBoardmakerOnline()
        {
            if (PageSet.ModeSupportsAccessMethod() &&
                _globalSettings.PasscodeEnabled)
            {
                _prevAccessMethod = _accessMethod?.Type ?? AccessMethodType.Touch;
                PageSet.User.AccessMethodType = AccessMethodType.Touch;

                void OnPasscodeModelEnded(ModalResult result)
                {
                    _dialogPresenter.CloseDialog(_passcodeViewModel);
                    _passcodeViewModel = null;

                    PageSet.User.AccessMethodType = _prevAccessMethod;

                    if (result == ModalResult.Ok)
                    {
                        LaunchBoardmakerOnline();
                    }
                }

                _passcodeViewModel = new PasscodeViewModel(OnPasscodeModelEnded, PasscodeMode.Entry);
                _dialogPresenter.ShowDialog(new StandardDialogInfo(_passcodeViewModel));

                return;
            }

            LaunchBoardmakerOnline();
        }

        /// <summary>
        /// Has the same shape as TryLaunchBoardmakerOnline. ShowPreReleaseContentWarning records
        /// the access method again and switches to Touch itself, so the warning dialog has its own
        /// restore.
        /// </summary>
        private void TryShowPreReleaseContentWarning()
        {
            if (PageSet.ModeSupportsAccessMethod() &&
  _globalSettings.PasscodeEnabled)
            {
                _prevAccessMethod = _accessMethod?.Type ?? AccessMethodType.Touch;
                PageSet.User.AccessMethodType = AccessMethodType.Touch;

                void OnPasscodeModelEnded(ModalResult result)
                {
                    _dialogPresenter.CloseDialog(_passcodeViewModel);
                    _passcodeViewModel = null;

                    PageSet.User.AccessMethodType = _prevAccessMethod;

                    if (result == ModalResult.Ok)
                    {
                        ShowPreReleaseContentWarning();
                    }
                }

                _passcodeViewModel = new PasscodeViewModel(OnPasscodeModelEnded, PasscodeMode.Entry);
                _dialogPresenter.ShowDialog(new StandardDialogInfo(_passcodeViewModel));
                return;
            }

            ShowPreReleaseContentWarning();
        }

        /// <summary>
        /// Called after a sync dialog reports that the page set was replaced. The conflict dialog
        /// is shown only when the user reports a navigation type conflict.
        /// </summary>
        private void CheckForNavigationTypeConflict()
        {
            if (PageSet.User.NavigationTypeInConflict)
            {
                ShowNavigationTypeConflictDialog();
            }
        }

        /// <summary>
        /// The conflict dialog has a single OK path, which closes it and restores the remembered
        /// method.
        /// </summary>
        private void ShowNavigationTypeConflictDialog()
        {
            _prevAccessMethod = _accessMethod?.Type ?? AccessMethodType.Touch;
            if (PageSet.ModeSupportsAccessMethod())
            {
                PageSet.User.AccessMethodType = AccessMethodType.Touch;
            }
            void OnOkButtonClicked()
            {
                _dialogPresenter.CloseDialog(_navigationTypeConflictDialogViewModel);
                _navigationTypeConflictDialogViewModel = null;

                PageSet.User.AccessMethodType = _prevAccessMethod;
            }

            _navigationTypeConflictDialogViewModel = new NavigationTypeConflictDialogViewModel(PageSet, OnOkButtonClicked);
            _dialogPresenter.ShowDialog(new StandardDialogInfo(_navigationTypeConflictDialogViewModel));
        }

        /// <summary>
        /// Flips the user's setting. The change flows back through the user binding into IsModeling
        /// and the data tracking image.
        /// </summary>
        private void ToggleModelingMode()
        {
            if (_pageSet?.User != null)
            {
                _pageSet.User.ButtonUsageModelingMode = !_pageSet.User.ButtonUsageModelingMode;
            }
        }

        /// <summary>
        /// Shows the fetching state for at least half a second, then makes sure the user is logged
        /// in. A false login result restores the access method and stops; a true one opens the sync
        /// dialog.
        /// </summary>
        private async Task AcquireSyncToken(CancellationToken ct = default)
        {
            SyncFetchingToken = true;

            await Task.Delay(500, ct); //show the spinner for at least 500 ms
            var result = await QuadaDor.TryOperation(() => PageSet.User.EnsureUserLoggedIn(ct));

            SyncFetchingToken = false;

            if (!result.Value)
            {
                PageSet.User.AccessMethodType = _prevAccessMethod;
                return;
            }

            StartSync();
        }

        /// <summary>
        /// Opens the sync control popover and binds its status and progress into this view model.
        /// The periodic sync timer is stopped while the dialog is open, and OnSyncModalEnded
        /// restarts it.
        /// </summary>
        private void StartSync()
        {
            // The local function has the same name as the member, so it calls the member through
            // this and does not call itself.
            void OnSyncModalEnded(ModalResult modalResult)
            {
                this.OnSyncModalEnded(modalResult);
            }

            _syncControlViewModel = new SyncControlViewModel(OnSyncModalEnded);

            // The third argument reads SyncOperationInProgress, so it returns false while a sync
            // runs.
            _dialogPresenter.ShowDialog(new PopoverDialogInfo(_syncControlViewModel, GetSyncDialogSource, () => !SyncOperationInProgress, true));

            _syncControlBinding = new SimpleOneWayBindingContext<TopBarViewModel, SyncControlViewModel>(this, _syncControlViewModel, SyncControlBindingDescription);

            StopVisualTimer();
            SyncStatusTimer.Stop();
        }

        private static readonly SimpleOneWayBindingDescription<TopBarViewModel, SyncControlViewModel>
            SyncControlBindingDescription = new SimpleOneWayBindingDescription<TopBarViewModel, SyncControlViewModel>()
                .Add(tbvm => tbvm.SyncChangeStatus, scvm => scvm.SyncChangeStatus)
                .Add(tbvm => tbvm.SyncOperationInProgress, scvm => scvm.InProgress);

        /// <summary>
        /// The first StartSyncTimer has an effect only when no sync dialog is tracked, for example
        /// when CloseSync runs after the dialog has already closed. On the normal path it does
        /// nothing because _syncControlViewModel is still set, and the second call, made after the
        /// field is cleared, restarts the timer. PageSetWasReplaced is read before the view model
        /// is dropped.
        /// </summary>
        private void OnSyncModalEnded(ModalResult modalResult)
        {
            StartSyncTimer();

            if (_syncControlViewModel == null)
            {
                return;
            }

            _syncControlBinding?.Dispose();
            _syncControlBinding = null;
            var shouldCheckForNavigationTypeConflict = _syncControlViewModel.PageSetWasReplaced;

            _dialogPresenter.CloseDialog(_syncControlViewModel);
            _syncControlViewModel = null;
            StartSyncTimer();

            PageSet.User.AccessMethodType = _prevAccessMethod;

            if (shouldCheckForNavigationTypeConflict)
            {
                CheckForNavigationTypeConflict();
            }
        }

        /// <summary>
        /// The flyout receives the page set. Its close callback closes the dialog and restores the
        /// access method.
        /// </summary>
        private void ShowDataTrackingFlyout()
        {
            void OnDataTrackingFlyoutEnded(ModalResult modalResult)
            {
                OnDataTrackingFlyoutModalEnded(modalResult);
            }

            _dataTrackingFlyoutViewModel = new DataTrackingFlyoutViewModel(PageSet, OnDataTrackingFlyoutEnded);

            _dialogPresenter.ShowDialog(new PopoverDialogInfo(_dataTrackingFlyoutViewModel, GetDataTrackingDialogSource, () => true, true));

            StopVisualTimer();
        }

        private void OnDataTrackingFlyoutModalEnded(ModalResult modalResult)
        {
            // Repeated close callbacks are ignored once the view model has been cleared.
            if (_dataTrackingFlyoutViewModel == null)
            {
                return;
            }

            _dialogPresenter.CloseDialog(_dataTrackingFlyoutViewModel);
            _dataTrackingFlyoutViewModel = null;

            PageSet.User.AccessMethodType = _prevAccessMethod;
        }

        /// <summary>
        /// A folder page gives the flyout a folder id, and an activity page gives it the activity
        /// model. Any other page type returns without showing anything.
        /// </summary>
        private void ShowBoardmakerActivityManagerFlyout()
        {
            switch (CurrentPage)
            {
                case AtlasLibraryFolderPage atlasLibraryFolderPage:
                    _atlasLibraryActivityManagerViewModel = new AtlasLibraryActivityManagerViewModel(atlasLibraryFolderPage.FolderId, PageSet?.User, _currentPage?.LanguageModel, OnBoardmakerActivityManagerFlyoutEnded);
                    break;
                case AtlasLibraryActivityPage atlasLibraryActivityPage:
                    _atlasLibraryActivityManagerViewModel = new AtlasLibraryActivityManagerViewModel(atlasLibraryActivityPage.Model.Activity, PageSet?.User, _currentPage?.LanguageModel, OnBoardmakerActivityManagerFlyoutEnded);
                    break;
                default:
                    return;
            }

            _dialogPresenter.ShowDialog(new PopoverDialogInfo(_atlasLibraryActivityManagerViewModel, GetBoardmakerActivityManagerDialogSource, () => true, true));

            StopVisualTimer();
        }

        private void OnBoardmakerActivityManagerFlyoutEnded(ModalResult modalResult)
        {
            if (_atlasLibraryActivityManagerViewModel == null)
            {
                return;
            }

            _dialogPresenter.CloseDialog(_atlasLibraryActivityManagerViewModel);
            _atlasLibraryActivityManagerViewModel = null;

            PageSet.User.AccessMethodType = _prevAccessMethod;
        }

        private void LaunchBoardmakerOnline()
        {
            // Launches the Boardmaker Online address through the application without waiting for
            // it.
            CoreIoc.Provider.Resolve<SnapApplication>()
                .LaunchStaticUri(SnapStaticUri.BoardmakerOnline).FireAndForget(_logger);
        }

        private void ShowPreReleaseContentWarning()
        {
            _prevAccessMethod = _accessMethod?.Type ?? AccessMethodType.Touch;
            if (PageSet.ModeSupportsAccessMethod())
            {
                PageSet.User.AccessMethodType = AccessMethodType.Touch;
            }

            void OnPreReleaseContentWarningClosed(ModalResult modalResult)
            {
                OnPreReleaseContentWarningModalEnded(modalResult);
            }

            // The title, message and button text are passed as string keys, with no second button.
            _preReleaseContentAlertDialogViewModel = new AlertDialogViewModel("PreReleasePageTitle", "PreReleasePageMessage", "GenericOK", null, OnPreReleaseContentWarningClosed);

            _dialogPresenter.ShowDialog(new StandardDialogInfo(_preReleaseContentAlertDialogViewModel));

            StopVisualTimer();
        }

        private void OnPreReleaseContentWarningModalEnded(ModalResult modalResult)
        {
            if (_preReleaseContentAlertDialogViewModel == null)
            {
                return;
            }

            _dialogPresenter.CloseDialog(_preReleaseContentAlertDialogViewModel);
            _preReleaseContentAlertDialogViewModel = null;

            PageSet.User.AccessMethodType = _prevAccessMethod;
        }

        /// <summary>
        /// Called when the search, sync, data tracking, Atlas activity manager and pre-release
        /// dialogs open.
        /// </summary>
        private void StopVisualTimer()
        {
            VisualTimer?.StopTimer();
        }

        /// <summary>
        /// Handles PageSetChangedEvent. A change to a synced document sets SyncChangesAvailable,
        /// replacing any other flags; an unsynced document leaves the badge as it was.
        /// </summary>
        private void OnSyncStatusChanged(object sender, EventArgs eventArgs)
        {
            var user = PageSet.User;
            if (user == null)
            {
                return;
            }
            var cache = user.SyncPermissionsCache;
            if (cache == null)
            {
                return;
            }

            var documentId = PageSet.UniqueId;
            if (cache.IsSynced(documentId))
            {
                SyncAlertStatus = BadgeAlertStatus.SyncChangesAvailable;
            }
        }

        private void OnSyncPermissionsUpdated(Guid pageSetId, SyncPermissionsInfo permissionsInfo)
        {
            // Note that we are invoked from various methods, so it is possible to get some events for a different document.
            if (!pageSetId.Equals(PageSet.UniqueId))
            {
                // It was not our document, so don't update.
                return;
            }

            // Only the cached state is re-read here; no server permissions refresh takes place.
            UpdateStatusFromCacheAsync(permissionsInfo.CurrentSyncValue).FireAndForget(_logger);
        }

        /// <summary>
        /// This is a limited update that only looks at updating the button based on the cached state.
        /// </summary>
        private async Task UpdateStatusFromCacheAsync(string syncValue)
        {
            // Example: a synced, shared document reported with a null sync value shows the shared
            // icon with SyncErrorPresent. A non-null value with authorisation checks the change
            // set instead.
            var syncImage = _syncUnsharedImage;
            var alertStatus = BadgeAlertStatus.None;

            var documentId = PageSet.UniqueId;
            var syncCache = PageSet.User.SyncPermissionsCache;

            // If we are disconnected, then we will only add an error style if we had previously
            // known that we were synced.
            if (syncValue == null && syncCache.IsSynced(documentId))
            {
                syncImage = syncCache.IsShared(documentId)
                                ? _syncSharedImage
                                : _syncUnsharedImage;
                alertStatus |= BadgeAlertStatus.SyncErrorPresent;
            }

            // Given that we disconnect log-out, there is no need to check if we are logged in.
            if (syncValue != null)
            {
                if (!syncCache.IsAuthorized(documentId))
                {
                    alertStatus |= BadgeAlertStatus.SyncErrorPresent;
                }
                else
                {
                    var changeSetInfoResult = await SnapSyncClient.TrySyncOperation(() =>
                                                              SnapSyncClient.GetChangeSetInfo(syncValue,
                                                                                          PageSet,
                                                                                          _syncServer,
                                                                                          _syncCts.Token,
                                                                                          true));

                    if (changeSetInfoResult.Value != null && changeSetInfoResult.Value.SyncChangeStatus != SyncChangeStatus.UpToDate)
                    {
                        alertStatus |= BadgeAlertStatus.SyncChangesAvailable;
                    }
                }
            }

            // Not using the input sync value results in the user not being the owner.
            var isOwner = syncCache.IsOwner(documentId);
            if (syncValue != null)
            {
                if (!isOwner || syncCache.IsShared(documentId))
                {
                    syncImage = _syncSharedImage;
                }
            }

            // Share requests are queried only for a logged-in user. A failed query leaves
            // alertStatus unchanged.
            if (PageSet.User.IsLoggedIn)
            {
                var quadaDorApi = CoreIoc.Provider.Resolve<QuadaDorApi>();
                var shareRequestsResult = await QuadaDor.TryOperation(() => quadaDorApi.GetShareRequestsAsync(_syncCts.Token));
                if (shareRequestsResult.Success)
                {
                    if (shareRequestsResult.Value.Any(sr => sr.Action == ShareActions.share_copy))
                    {
                        alertStatus |= BadgeAlertStatus.SyncChangesAvailable;
                    }
                }
            }

            SyncAlertStatus = alertStatus;
            SyncButtonData.Image = syncImage;
        }

        /// <summary>
        /// Any login or logout re-runs the full status check.
        /// </summary>
        private void OnUserLoginStateChanged(IUser user, QuadaDorLoginToken loginToken)
        {
            UpdateSyncStatus(_syncCts.Token).FireAndForget(_logger);
        }

        /// <summary>
        /// The purchase flow is governed by PasscodeEnabled and follows the same
        /// Touch-then-passcode pattern as the other buttons.
        /// </summary>
        private void TryShowPurchaseMenu(SnapProduct whichProduct)
        {
            _prevAccessMethod = _accessMethod?.Type ?? AccessMethodType.Touch;
            if (PageSet.ModeSupportsAccessMethod())
            {
                PageSet.User.AccessMethodType = AccessMethodType.Touch;
                if (_globalSettings.PasscodeEnabled)
                {
                    void OnPasscodeModalEnded(ModalResult result)
                    {
                        _dialogPresenter.CloseDialog(_passcodeViewModel);
                        _passcodeViewModel = null;
                        if (result == ModalResult.Ok)
                        {
                            ShowPurchaseMenu(whichProduct);
                            return;
                        }

                        PageSet.User.AccessMethodType = _prevAccessMethod;
                    }

                    _passcodeViewModel = new PasscodeViewModel(OnPasscodeModalEnded, PasscodeMode.Entry);
                    _dialogPresenter.ShowDialog(new StandardDialogInfo(_passcodeViewModel));
                    return;
                }
            }
            ShowPurchaseMenu(whichProduct);
        }

        /// <summary>
        /// Only SnapProduct.SpeakingApp opens a dialog. Closing it clears the view model and
        /// restores the remembered access method.
        /// </summary>
        private void ShowPurchaseMenu(SnapProduct whichProduct)
        {
            void OnPurchaseClosed(ModalResult result)
            {
                _dialogPresenter.CloseDialog(_speechPurchaseViewModel);
                _speechPurchaseViewModel = null;
                PageSet.User.AccessMethodType = _prevAccessMethod;
            };
            if (whichProduct == SnapProduct.SpeakingApp)
            {
                _speechPurchaseViewModel = new SpeechProductDialogViewModel(OnPurchaseClosed);
                _dialogPresenter.ShowDialog(new StandardDialogInfo(_speechPurchaseViewModel));
            }
        }

        /// <summary>
        /// Governed by PasscodeForLightbulb. A cancelled passcode restores the remembered method; a
        /// passed one shows the lightbulb content.
        /// </summary>
        private void TryShowLightbulb()
        {
            _prevAccessMethod = _accessMethod?.Type ?? AccessMethodType.Touch;
            if (PageSet.ModeSupportsAccessMethod())
            {
                PageSet.User.AccessMethodType = AccessMethodType.Touch;
                if (_globalSettings.PasscodeForLightbulb)
                {
                    void OnPasscodeModalEnded(ModalResult result)
                    {
                        _dialogPresenter.CloseDialog(_passcodeViewModel);
                        _passcodeViewModel = null;
                        if (result == ModalResult.Ok)
                        {
                            ShowLightbulb();
                            return;
                        }

                        PageSet.User.AccessMethodType = _prevAccessMethod;
                    }

                    _passcodeViewModel = new PasscodeViewModel(OnPasscodeModalEnded, PasscodeMode.Entry);
                    _dialogPresenter.ShowDialog(new StandardDialogInfo(_passcodeViewModel));

                    return;
                }
            }

            ShowLightbulb();
        }

        private void ShowLightbulb()
        {
            // The presenter receives the page set's descriptor and a callback that restores the
            // remembered access method when its content closes.
            _lightbulbContentPresenter.ShowContent(PageSet.GetDescriptor(), () =>
            {
                PageSet.User.AccessMethodType = _prevAccessMethod;
            });
        }

        private void ShowNetworkInfo()
        {
            // Shows the online voice connection notification, with no passcode and no access
            // method switch.
            _onlineVoiceConnectionNotification.ShowContent();
        }

        private void OnProductEnabled(SnapProductInfo productInfo)
        {
            // Only the speaking app product affects this bar.
            if (productInfo.SnapProduct == SnapProduct.SpeakingApp)
            {
                SpeechEnabled = true;
            }
        }

        private void OnProductDisabled(SnapProductInfo productInfo)
        {
            if (productInfo.SnapProduct == SnapProduct.SpeakingApp)
            {
                SpeechEnabled = false;
            }
        }

        /// <summary>
        /// Example: trying the speaking app while it is disabled shows the banana image and the
        /// animation for 2000 ms. After that the timer callback stops its own timer and restores
        /// the white image.
        /// </summary>
        private void OnDisabledProductTried(SnapProduct product)
        {
            if (product != SnapProduct.SpeakingApp)
            {
                return;
            }

            AnimateSpeechDisabledButton = true;
            SpeechDisabledButtonData.Image = _bananaSpeechDisabledImage;
            SpeechDisabledAnimationTimer.Start(2000, () =>
            {
                SpeechDisabledAnimationTimer.Stop();
                AnimateSpeechDisabledButton = false;
                SpeechDisabledButtonData.Image = _whiteSpeechDisabledImage;
            });
        }

        /// <summary>
        /// Only ShouldShow and IsConnected changes matter. The update goes through
        /// InvokeOnMainThread because it changes bound properties and starts a UITimer.
        /// </summary>
        private void OnNetworkIconServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!string.Equals(e.PropertyName, nameof(INetworkIconService.ShouldShow), StringComparison.Ordinal) &&
                !string.Equals(e.PropertyName, nameof(INetworkIconService.IsConnected), StringComparison.Ordinal))
            {
                return;
            }

            InvokeOnMainThread(UpdateNetworkButtonVisibility, true);
        }

        /// <summary>
        /// Example: ShouldShow true and IsConnected false shows the button and flashes the banana
        /// image for two seconds; every other combination hides it. Each call in the disconnected
        /// state starts the flash again.
        /// </summary>
        private void UpdateNetworkButtonVisibility()
        {
            if (!_networkIconService.ShouldShow || _networkIconService.IsConnected)
            {
                NetworkButtonHidden = true;
                return;
            }

            NetworkButtonHidden = false;

            AnimateNetworkInfoButton = true;
            NetworkButtonData.Image = _bananaNoNetworkImage;
            NetworkInfoAnimationTimer.Start(2000, () =>
            {
                NetworkInfoAnimationTimer.Stop();
                AnimateNetworkInfoButton = false;
                NetworkButtonData.Image = _whiteNoNetworkImage;
            });
        }

        private void NavigationStackOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            UpdateNavigationButtonsCanExecute();
        }

        /// <summary>
        /// The back, home and dashboard predicates ask the navigator, so every navigation stack
        /// change or page set swap re-raises them.
        /// </summary>
        private void UpdateNavigationButtonsCanExecute()
        {
            BackButtonData.SingleTappedCommand.TryRaiseCanExecuteChanged();
            HomeButtonData.SingleTappedCommand.TryRaiseCanExecuteChanged();
            DashboardButtonData.SingleTappedCommand.TryRaiseCanExecuteChanged();
        }

        /// <summary>
        /// One hour in milliseconds: 60 × 60 × 1000 = 3,600,000.
        /// </summary>
        private const int SyncStatusInterval = 60*60*1000;
        private UITimer _syncStatusTimer;
        /// <summary>
        /// The timers are created on first use with the main thread dispatcher. Dispose disposes
        /// and clears them, so a later access would create a new one.
        /// </summary>
        private UITimer SyncStatusTimer => _syncStatusTimer ??= new UITimer(_mainThreadDispatcher);
        private UITimer _speechDisabledAnimationTimer;
        private UITimer SpeechDisabledAnimationTimer => _speechDisabledAnimationTimer ??= new UITimer(_mainThreadDispatcher);
        private UITimer _networkInfoAnimationTimer;
        private UITimer NetworkInfoAnimationTimer => _networkInfoAnimationTimer ??= new UITimer(_mainThreadDispatcher);

        /// <summary>
        /// Starts only when no sync dialog is open and the timer is not already running. Unlike the
        /// animation callbacks, this callback does not stop its timer.
        /// </summary>
        private void StartSyncTimer()
        {
            if (_syncControlViewModel == null &&
                !SyncStatusTimer.IsRunning)
            {
                SyncStatusTimer.Start(SyncStatusInterval, () =>
                {
                    UpdateSyncStatus(_syncCts.Token).FireAndForget(_logger);
                });
            }
        }
        /// <summary>
        /// Example: Edit gives Teal, Search gives Berry, and Use gives Charcoal, or AtlasGreen on
        /// an Atlas page. Any other mode, such as VocabPlannerEdit, falls to White.
        /// </summary>
        private void UpdateBackgroundColors(PageSetMode mode)
        {
            // The timer fill is reset to red on every call. Only Use mode on an Atlas library
            // page uses black instead.
            VisualTimerBackgroundColor = BritezaColors.RedVisualTimerSemiTransparentFill;
            switch (mode)
            {
                case PageSetMode.Edit:
                    BackgroundColor = BritezaColors.Teal;
                    break;
                case PageSetMode.Use:
                    if (OnAtlasLibraryPage)
                    {
                        BackgroundColor = BritezaColors.AtlasGreen;
                        VisualTimerBackgroundColor = BritezaColors.Black;
                    }
                    else
                    {
                        BackgroundColor = BritezaColors.Charcoal;
                    }
                    break;
                case PageSetMode.Search:
                    BackgroundColor = BritezaColors.Berry;
                    break;
                default:
                    BackgroundColor = BritezaColors.White;
                    break;
            }
        }
    }
}
