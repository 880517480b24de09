/*
 * Runs a modal dialog that syncs the current user's page set with a sync server, shows its change
 * status, keeps local restore points and offers share, download and update actions. The
 * constructor loads the page set, starts a status fetch and a one-minute status timer, and listens
 * for connection changes. CheckSyncPermissionsAndUpdateStatus fills the permission and download
 * flags and most status values, and BeginSync, BeginKingMe and RevertToRestorePoint call it again
 * when they finish. SyncActionInProgress is the shared state that gates the UI: switching to any
 * operation stops the timer and clears messages, and switching back to None restarts the timer.
 * _dialogCts lasts as long as the dialog and is nulled by Dispose, which later steps test to stop
 * work after close, while _syncCts exists only during a sync or king me run and is what
 * CancelCommand cancels.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using SQLite.Net;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.IO;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Sync;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Sync.Impl;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Editor.PageSet;
using MvvmCross.Commands;
using Briteza.Device;
using Snap.Core.Models;

namespace Snap.Core.ViewModels.Sync
{
    /// <summary>ViewModel used by the SyncControlView</summary>
    /// <seealso cref="ModalViewModel"/>
    /// <seealso cref="ILocalizable"/>
    /// <seealso cref="IDisposable"/>
    public class SyncControlViewModel : ModalViewModel, ILocalizable, IDisposable, ISyncCallback, IApplicationEventHandler
    {
        /// <summary>
        /// Cap on restore point files in RestorePointPath; CreateRestorePoint deletes one file when
        /// the folder already lists this many or more before it adds a new copy.
        /// </summary>
        private const int MaxRestorePoints = 10;
        /// <summary>
        /// Milliseconds passed to UITimer.Start by StartSyncStatusTimer, so a status check runs
        /// once a minute while the dialog stays open and the app is active.
        /// </summary>
        private const int SyncStatusInterval = 60000; // 60 Seconds

        private readonly IApplicationEventService _appEventService;
        /// <summary>
        /// Command caches that the command getters fetch their commands through; both are created
        /// only when a current user exists.
        /// </summary>
        private readonly AsyncCommandDictionary _asyncCommands;
        private readonly CommandDictionary _commands;
        /// <summary>
        /// Device description sent with every sync and king me call; it is built once in the
        /// constructor.
        /// </summary>
        private readonly string _deviceInfoText;
        private readonly IDialogPresenter _dialogPresenter;
        private readonly IFileStore _fileStore;
        private readonly IResourceService _resourceService;
        private readonly ISyncEngineService _syncEngineService;
        private readonly IMainThreadDispatcher _mainThreadDispatcher;
        private readonly ISyncServer _syncServer;
        private readonly IUserService _userService;
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<SyncControlViewModel>>();
        private readonly IWebConnectionStatusService _connectionService = CoreIoc.Provider.Resolve<IWebConnectionStatusService>();
        /// <summary>
        /// Re-entrancy guard for CheckSyncPermissionsAndUpdateStatus: while one check runs, later
        /// calls from the timer, connection changes or finished operations return at once and do
        /// nothing.
        /// </summary>
        private bool _checkingStatus;
        /// <summary>
        /// Wizard shown by ShareCommand; held only until OnExportPageSetWizardClosed closes it and
        /// clears the field.
        /// </summary>
        private ExportPageSetWizardViewModel _exportPageSetWizardViewModel;
        /// <summary>
        /// Mode of the open page set, captured in the PageSet setter; it survives PageSet being set
        /// to null, so CreateAndSetNewPageSet can reopen the file the same way.
        /// </summary>
        private PageSetMode _mode;
        private PageSet _pageSet;
        /// <summary>
        /// Database file path of the page set, captured in the PageSet setter and kept after the
        /// page set is closed; restore points are copied from it and restored onto it.
        /// </summary>
        private string _pageSetPath;
        private string _restorePointPath;
        private SyncActionInProgress _syncActionInProgress;
        private SyncChangeStatus _syncChangeStatus;
        /// <summary>
        /// Cancellation source for one sync or king me run, null when none runs. CancelCommand
        /// cancels it, BeginSync and BeginKingMe dispose and null it when they finish, and Dispose
        /// does the same on close.
        /// </summary>
        private CancellationTokenSource _syncCts;
        private UITimer _syncStatusTimer;
        private bool _pageSetWasReplaced;
        private ObservableCollection<RestorePointInfo> _restorePoints;
        private bool authorizedForSync;
        private bool hasBeenSynced;
        private bool canDownloadPageSet;
        private bool canShowDownloadAlert;
        private bool isPageSetOwner;
        private bool isSnapOutdated;
        private bool canDownloadSnapUpdate;
        private bool showDisconnectSync;
        /// <summary>
        /// Lives as long as the dialog: CloseCommand cancels it, and Dispose cancels, disposes and
        /// nulls it. Async steps test it for null or cancellation to stop work once the dialog is
        /// gone.
        /// </summary>
        private CancellationTokenSource _dialogCts = new CancellationTokenSource();
        private IBritezaImage _infoImage;
        private string _errorMessage;
        private string _successMessage;
        private string _fetchingStatusMessage;
        private string _syncInfoTitle;
        private string _syncInfoHereTitle;
        private string _savedVersionDescriptionTitle;
        private string _saveThisVersionTitle;
        private string _overwriteTitle;
        private string _syncTitle;
        private string _restorePointsTitle;
        private string _advancedTitle;
        private string _noRestorePointsTitle;
        private string _downloadTitle;
        private string _disconnectSyncTitle;
        private string _shareButtonTitle;
        private string _downloadsButtonTitle;
        private Uri _userManualUri;
        private bool showingRestorePointsView;
        private bool showingAdvancedView;

        /// <inheritdoc/>
        public SyncControlViewModel(Action<ModalResult> resultAction)
            : base(resultAction)
        {
            _fileStore = CoreIoc.Provider.Resolve<IFileStore>();
            _syncEngineService = CoreIoc.Provider.Resolve<ISyncEngineService>();
            _mainThreadDispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();

            _appEventService = CoreIoc.Provider.Resolve<IApplicationEventService>();
            // Registered before the user check, so app activation events reach this instance even
            // when the constructor returns early; Dispose unregisters it.
            _appEventService.RegisterApplicationEventHandler(this);

            _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
            _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            CloseImage = _resourceService.GetImage("close_black.emf");
            ProgressImage = _resourceService.GetImage("sync_teal_spinner.emf");
            UploadImage = _resourceService.GetImage("sync_upload.emf");
            DownloadImage = _resourceService.GetImage("sync_download.emf");
            ExpandImage = _resourceService.GetImage("sync_expand_teal.emf");
            // The share icon has a mirrored variant for right-to-left layouts.
            ShareImage = SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft
                ? _resourceService.GetImage("Share_Light_rtl.emf")
                : _resourceService.GetImage("Share_Light.emf");
            DownloadPageSetImage = _resourceService.GetImage("download_white.emf");

            _userService = CoreIoc.Provider.Resolve<IUserService>();

            // Without a current user the constructor stops after loading images: no page set,
            // commands, localized titles, status fetch, timer or connection handler are set up.
            if (CurrentUser == null)
            {
                return;
            }

            // Setting PageSet also captures the database path and mode and sets RestorePointPath,
            // which starts filling RestorePoints.
            PageSet = CurrentUser.PageSet;

            var deviceInfo = CoreIoc.Provider.Resolve<IDevice>().GetInfo();
            // Manufacturer and model are included only when both are non-empty; otherwise the text
            // is just "{Name} ({OperatingSystem})".
            _deviceInfoText = string.IsNullOrEmpty(deviceInfo.Manufacturer) || string.IsNullOrEmpty(deviceInfo.Model)
                ? $"{deviceInfo.Name} ({deviceInfo.OperatingSystem})"
                : $"{deviceInfo.Name} ({deviceInfo.Manufacturer}, {deviceInfo.Model}, {deviceInfo.OperatingSystem})";
            _syncServer = CoreIoc.Provider.Resolve<ISyncServer>();

            _commands = new CommandDictionary();
            _asyncCommands = new AsyncCommandDictionary();
            // Created directly rather than through the command dictionaries; each RestorePointInfo
            // built by PopulateRestorePoints receives this instance.
            RevertToRestorePointCommand = new MvxAsyncCommand<RestorePointInfo>(RevertToRestorePoint);

            // Localize runs before the status fetch, so the titles and the fetching message exist
            // when the dialog first shows.
            Localize();

            // Started without awaiting. InitializeSyncStatus runs synchronously up to its first
            // await, so status is already Unknown and the action FetchStatus when the next lines
            // run.
            InitializeSyncStatus(_dialogCts.Token).FireAndForget(_logger);
            InitializeUris().FireAndForget(_logger);
            // Because the fetch has already switched the action to FetchStatus and stopped the
            // timer, this starts the timer again during the first fetch; the _checkingStatus guard
            // keeps a tick from overlapping that fetch.
            StartSyncStatusTimer();
            // Any change in web connectivity triggers a fresh status check; Dispose removes this
            // handler.
            _connectionService.StatusChanged += OnWebConnectionStatusChanged;
        }

        private UITimer SyncStatusTimer
        {
            // Created on first access with the main thread dispatcher; Dispose disposes and clears
            // the field, after which a further access would build a new timer.
            get { return _syncStatusTimer ?? (_syncStatusTimer = new UITimer(_mainThreadDispatcher));}
        }

        /// <summary>
        /// PageSet being synced
        /// </summary>
        public PageSet PageSet
        {
            get
            {
                return _pageSet;
            }

            private set
            {
                // The same page set again raises nothing, and path, mode and restore folder are
                // not recomputed.
                if (Equals(_pageSet, value))
                {
                    return;
                }

                _pageSet = value;
                // ShareCommand is raised along with PageSet because its action reads PageSet when
                // it runs.
                this.RaisePropertyChanged(() => ShareCommand);
                this.RaisePropertyChanged();
                // On null, which is how the page set is closed, _pageSetPath, _mode and
                // RestorePointPath keep their earlier values; reopening after a pull and reverting
                // to a restore point both depend on that.
                if (value == null)
                {
                    return;
                }

                _pageSetPath = _pageSet.Execute(db => db.DatabasePath);
                _mode = _pageSet.Mode;
                // The folder depends on the user and the page set descriptor; its setter reloads
                // RestorePoints only when the path differs.
                RestorePointPath = _pageSet.User.Descriptor.GetSyncRestorePointsFolder(_pageSet.GetDescriptor());
            }
        }

        /// <summary>
        /// Indicates if PageSet has been replaced due to sync going through successfully
        /// </summary>
        public bool PageSetWasReplaced
        {
            get
            {
                return _pageSetWasReplaced;
            }

            private set
            {
                if (_pageSetWasReplaced == value)
                {
                    return;
                }

                _pageSetWasReplaced = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Folder where restore points are kept for this PageSet
        /// </summary>
        public string RestorePointPath
        {
            get
            {
                return _restorePointPath;
            }

            set
            {
                if (string.Equals(_restorePointPath, value))
                {
                    return;
                }

                _restorePointPath = value;
                this.RaisePropertyChanged();
                // Every new path reloads the list from disk without awaiting; the old list stays
                // until the load finishes.
                PopulateRestorePoints().FireAndForget(_logger);
            }
        }

        /// <summary>
        /// Represents the most recent 10 sync restore points (most recent first)
        /// </summary>
        public ObservableCollection<RestorePointInfo> RestorePoints
        {
            get
            {
                return _restorePoints;
            }

            private set
            {
                if (Equals(_restorePoints, value))
                {
                    return;
                }

                _restorePoints = value;
                // ShowRestorePoints is derived from this collection, so it is raised with it.
                this.RaisePropertyChanged(() => ShowRestorePoints);
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Indicates the current status (up to date, local changes, remote changes, etc.)
        /// </summary>
        [PropertyChanged.DoNotCheckEquality]
        public SyncChangeStatus SyncChangeStatus
        {
            get
            {
                return _syncChangeStatus;
            }

            private set
            {
                // No equality check here, so setting the same value again still raises every
                // dependent property.
                _syncChangeStatus = value;
                this.RaisePropertyChanged(() => CanSync);
                this.RaisePropertyChanged(() => ShowDownload);
                this.RaisePropertyChanged(() => ShowUpload);
                this.RaisePropertyChanged(() => ShowStatus);
                this.RaisePropertyChanged(() => ShowNonInitialStatus);
                this.RaisePropertyChanged(() => StatusTitle);
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Indicates the operation in progress (authenticating, uploading, downloading, etc.)
        /// </summary>
        public SyncActionInProgress SyncActionInProgress
        {
            get
            {
                return _syncActionInProgress;
            }

            private set
            {
                if (_syncActionInProgress == value)
                {
                    return;
                }

                // Going back to idle restarts the one-minute status timer; StartSyncStatusTimer
                // does nothing after Dispose.
                if (value == SyncActionInProgress.None)
                {
                    StartSyncStatusTimer();
                }
                else
                {
                    // Any operation pauses the status timer and clears both messages before the
                    // new action is stored, so a message must be set after switching to an
                    // operation to stay visible.
                    SyncStatusTimer.Stop();
                    ClearMessages();
                }

                _syncActionInProgress = value;

                // Most visibility, image and title properties derive from this action, so each one
                // is raised, including CloseCommand, whose can-execute check reads
                // RestoreInProgress.
                this.RaisePropertyChanged(() => CanSync);
                this.RaisePropertyChanged(() => InProgress);
                this.RaisePropertyChanged(() => ShowShare);
                this.RaisePropertyChanged(() => ShowStatus);
                this.RaisePropertyChanged(() => ShowNonInitialStatus);
                this.RaisePropertyChanged(() => ShowDownloadPageSet);
                this.RaisePropertyChanged(() => ShowDownloadAlert);
                this.RaisePropertyChanged(() => DownloadPageSetTitle);
                this.RaisePropertyChanged(() => CanClose);
                this.RaisePropertyChanged(() => SyncInProgress);
                this.RaisePropertyChanged(() => ShowRestoreAndAdvanced);
                this.RaisePropertyChanged(() => SyncLeftImage);
                this.RaisePropertyChanged(() => SyncRightImage);
                this.RaisePropertyChanged(() => RestoreInProgress);
                this.RaisePropertyChanged(() => EnableAdvanced);
                this.RaisePropertyChanged(() => CloseCommand);
                this.RaisePropertyChanged(() => StatusUpdateInProgress);
                this.RaisePropertyChanged(() => CancelTitle);
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Indicates if a sync is available at the moment
        /// </summary>
        public bool CanSync
        {
            get
            {
                // Unknown means the status has not been fetched yet, and UpToDate means there is
                // nothing to sync. Either one keeps syncing disabled.
                return AuthorizedForSync && SyncActionInProgress == SyncActionInProgress.None && !SyncChangeStatus.HasFlag(SyncChangeStatus.UpToDate) && SyncChangeStatus != SyncChangeStatus.Unknown;
            }
        }

        /// <summary>
        /// Indicates if an operation is currently in progress
        /// </summary>
        public bool InProgress
        {
            get
            {
                return SyncActionInProgress != SyncActionInProgress.None;
            }
        }

        /// <summary>
        /// Indicates if the SyncControlView can be closed
        /// </summary>
        public bool CanClose
        {
            get
            {
                // The dialog may close while idle or while only fetching status; sync, king me,
                // restore and share block closing.
                return SyncActionInProgress == SyncActionInProgress.None || SyncActionInProgress == SyncActionInProgress.FetchStatus;
            }
        }

        /// <summary>
        /// Indicates if a sync performing operation is in progress
        /// </summary>
        public bool SyncInProgress
        {
            get
            {
                // Both sync and king me count, which turns the sync icons into the spinner and
                // hides the restore and advanced options.
                return SyncActionInProgress == SyncActionInProgress.Sync || SyncActionInProgress == SyncActionInProgress.KingMe;
            }
        }

        /// <summary>
        /// Indicates if a restore operation is in progress
        /// </summary>
        public bool RestoreInProgress
        {
            get
            {
                return SyncActionInProgress == SyncActionInProgress.Restore;
            }
        }

        /// <summary>
        /// Indicates if a status update is in progress
        /// </summary>
        public bool StatusUpdateInProgress
        {
            get
            {
                // A fetch that has already produced an error no longer counts as updating, so the
                // spinner hides and ShowRestoreAndAdvanced can return; the ErrorMessage setter
                // raises this property for that reason.
                return SyncActionInProgress == SyncActionInProgress.FetchStatus && ErrorMessage == null;
            }
        }

        /// <summary>
        /// Indicates if the current user has sync permissions
        /// </summary>
        public bool AuthorizedForSync
        {
            get
            {
                return authorizedForSync;
            }

            private set
            {
                if (authorizedForSync == value)
                {
                    return;
                }

                // Authorization feeds sync, upload, download, status and advanced visibility, so
                // all of them are raised.
                authorizedForSync = value;
                this.RaisePropertyChanged(() => CanSync);
                this.RaisePropertyChanged(() => ShowDownload);
                this.RaisePropertyChanged(() => ShowUpload);
                this.RaisePropertyChanged(() => ShowRestoreAndAdvanced);
                this.RaisePropertyChanged(() => ShowStatus);
                this.RaisePropertyChanged(() => ShowNonInitialStatus);
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Indicates if this sheet has been synced (uploaded at least once)
        /// </summary>
        public bool HasBeenSynced
        {
            get
            {
                return hasBeenSynced;
            }

            private set
            {
                if (hasBeenSynced == value)
                {
                    return;
                }

                hasBeenSynced = value;
                // Only the non-initial status line depends on this besides the property itself.
                this.RaisePropertyChanged(() => ShowNonInitialStatus);
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Indicates if a download option should be shown
        /// </summary>
        public bool ShowDownload
        {
            get
            {
                // HasFlag tests a bit, so a combined status carrying RemoteChanges also shows
                // download.
                return AuthorizedForSync && SyncChangeStatus.HasFlag(SyncChangeStatus.RemoteChanges);
            }
        }

        /// <summary>
        /// Indicates if an upload option should be shown
        /// </summary>
        public bool ShowUpload
        {
            get
            {
                return AuthorizedForSync && SyncChangeStatus.HasFlag(SyncChangeStatus.LocalChanges);
            }
        }

        /// <summary>
        /// Indicates if advanced menu options should be shown
        /// </summary>
        public bool ShowRestoreAndAdvanced
        {
            get
            {
                // Hidden during sync or king me and during a status fetch that has not errored; a
                // running restore keeps the options visible, but EnableAdvanced disables them.
                return AuthorizedForSync && !SyncInProgress && !StatusUpdateInProgress;
            }
        }

        /// <summary>
        /// Indicates if advanced menu options are enabled
        /// </summary>
        public bool EnableAdvanced
        {
            get
            {
                return !RestoreInProgress;
            }
        }

        /// <summary>
        /// Indicates if restore points option should be shown in the advaced menu
        /// </summary>
        public bool ShowRestorePoints
        {
            get
            {
                return RestorePoints != null && RestorePoints.Any();
            }
        }

        /// <summary>
        /// Indicates if a share option should be shown
        /// </summary>
        public bool ShowShare
        {
            get
            {
                // Share needs ownership, which only CheckSyncPermissionsAndUpdateStatus sets, and
                // no operation in progress, status fetch included.
                return IsPageSetOwner && !InProgress;
            }
        }

        /// <summary>
        /// Indicates if the current status should be shown
        /// </summary>
        public bool ShowStatus
        {
            get
            {
                // Example: authorized, idle and LocalChanges gives true; the same user while the
                // first fetch has status Unknown gives false.
                return !InProgress && SyncChangeStatus != SyncChangeStatus.Unknown && AuthorizedForSync;
            }
        }

        /// <summary>
        /// Indicates if the current non-initial status should be shown
        /// </summary>
        public bool ShowNonInitialStatus
        {
            get
            {
                // True once the server reports a synced state or a successful sync or king me sets
                // HasBeenSynced.
                return ShowStatus && HasBeenSynced;
            }
        }

        /// <summary>
        /// Indicates if a download page set option should be shown
        /// </summary>
        public bool ShowDownloadPageSet
        {
            get
            {
                return !InProgress && CanDownloadPageSet;
            }
        }

        /// <summary>
        /// Indicates if a download alert should be shown (exclamation point next to download button)
        /// </summary>
        public bool ShowDownloadAlert
        {
            get
            {
                // The alert needs a share_copy request (CanShowDownloadAlert) and a visible
                // download button.
                return CanShowDownloadAlert && ShowDownloadPageSet;
            }
        }

        /// <summary>
        /// Indicates if there are new page sets to download
        /// </summary>
        public bool CanDownloadPageSet
        {
            get
            {
                return canDownloadPageSet;
            }

            private set
            {
                if (canDownloadPageSet == value)
                {
                    return;
                }

                canDownloadPageSet = value;
                // Download visibility, alert and title all read this flag.
                this.RaisePropertyChanged(() => ShowDownloadPageSet);
                this.RaisePropertyChanged(() => ShowDownloadAlert);
                this.RaisePropertyChanged(() => DownloadPageSetTitle);
                this.RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Indicates if the download alert (green exlamation point icon) should be shown because there is at least one shared page set
        /// </summary>
        public bool CanShowDownloadAlert
        {
            get
            {
                return canShowDownloadAlert;
            }

            private set
            {
                if (canShowDownloadAlert == value)
                {
                    return;
                }

                // The alert and the download title both depend on this flag.
                canShowDownloadAlert = value;
                this.RaisePropertyChanged(() => ShowDownloadAlert);
                this.RaisePropertyChanged(() => DownloadPageSetTitle);
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Indicates if the current user has full permissions to this document (that he owns this document)
        /// </summary>
        public bool IsPageSetOwner
        {
            get
            {
                return isPageSetOwner;
            }

            private set
            {
                if (isPageSetOwner == value)
                {
                    return;
                }

                isPageSetOwner = value;
                // Share visibility depends on ownership.
                this.RaisePropertyChanged(() => ShowShare);
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Indicates if the current Snap instance is outdated
        /// </summary>
        public bool IsSnapOutdated
        {
            get
            {
                return isSnapOutdated;
            }

            private set
            {
                if (isSnapOutdated == value)
                {
                    return;
                }

                isSnapOutdated = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Indicates if the current device is capable of downloading a Snap update
        /// </summary>
        public bool CanDownloadSnapUpdate
        {
            get
            {
                return canDownloadSnapUpdate;
            }

            private set
            {
                if (canDownloadSnapUpdate == value)
                {
                    return;
                }

                canDownloadSnapUpdate = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Indicates the user doesn't have the correct permissions to sync this PageSet and it should be disconnected
        /// </summary>
        public bool ShowDisconnectSync
        {
            get
            {
                return showDisconnectSync;
            }

            private set
            {
                if (showDisconnectSync == value)
                {
                    return;
                }

                showDisconnectSync = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Information icon
        /// </summary>
        public IBritezaImage InfoImage
        {
            get
            {
                return _infoImage;
            }

            private set
            {
                if (Equals(_infoImage, value))
                {
                    return;
                }

                _infoImage = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Close icon
        /// </summary>
        public IBritezaImage CloseImage { get; }

        /// <summary>
        /// Progress icon
        /// </summary>
        public IBritezaImage ProgressImage { get; }

        /// <summary>
        /// Upload icon
        /// </summary>
        public IBritezaImage UploadImage { get; }

        /// <summary>
        /// Download icon
        /// </summary>
        public IBritezaImage DownloadImage { get; }

        /// <summary>
        /// Left icon
        /// </summary>
        public IBritezaImage SyncLeftImage
        {
            get
            {
                // Both sync icons become the spinner while a sync or king me runs.
                return SyncInProgress ? ProgressImage : UploadImage;
            }
        }

        /// <summary>
        /// Right icon
        /// </summary>
        public IBritezaImage SyncRightImage
        {
            get
            {
                return SyncInProgress ? ProgressImage : DownloadImage;
            }
        }

        /// <summary>
        /// Vertical dot image
        /// </summary>
        public IBritezaImage ExpandImage { get; }

        /// <summary>
        /// Document Share icon
        /// </summary>
        public IBritezaImage ShareImage { get; }

        /// <summary>
        /// Download icon
        /// </summary>
        public IBritezaImage DownloadPageSetImage { get; }

        /// <summary>
        /// Error message
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }

            private set
            {
                if (string.Equals(_errorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                // StatusUpdateInProgress, and through it ShowRestoreAndAdvanced, read
                // ErrorMessage, so both are raised.
                _errorMessage = value;
                this.RaisePropertyChanged(() => StatusUpdateInProgress);
                this.RaisePropertyChanged(() => ShowRestoreAndAdvanced);
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Success message
        /// </summary>
        public string SuccessMessage
        {
            get
            {
                return _successMessage;
            }

            private set
            {
                if (string.Equals(_successMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _successMessage = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Message about fetching sync status
        /// </summary>
        public string FetchingStatusMessage
        {
            get
            {
                return _fetchingStatusMessage;
            }

            private set
            {
                if (string.Equals(_fetchingStatusMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _fetchingStatusMessage = value;
                this.RaisePropertyChanged();
            }
        }

        /// <inheritdoc/>
        public string SyncInfoTitle
        {
            get
            {
                return _syncInfoTitle;
            }

            private set
            {
                if (string.Equals(_syncInfoTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _syncInfoTitle = value;
                this.RaisePropertyChanged();
            }
        }

        /// <inheritdoc/>
        public string SyncInfoHereTitle
        {
            get
            {
                return _syncInfoHereTitle;
            }

            private set
            {
                if (string.Equals(_syncInfoHereTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _syncInfoHereTitle = value;
                this.RaisePropertyChanged();
            }
        }

        /// <inheritdoc/>
        public string SavedVersionDescriptionTitle
        {
            get
            {
                return _savedVersionDescriptionTitle;
            }

            private set
            {
                if (string.Equals(_savedVersionDescriptionTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _savedVersionDescriptionTitle = value;
                this.RaisePropertyChanged();
            }
        }

        /// <inheritdoc/>
        public string SaveThisVersionTitle
        {
            get
            {
                return _saveThisVersionTitle;
            }

            private set
            {
                if (string.Equals(_saveThisVersionTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _saveThisVersionTitle = value;
                this.RaisePropertyChanged();
            }
        }

        /// <inheritdoc/>
        public string OverwriteTitle
        {
            get
            {
                return _overwriteTitle;
            }

            private set
            {
                if (string.Equals(_overwriteTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _overwriteTitle = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Localized cancel title or close depending on operation status
        /// </summary>
        public string CancelTitle
        {
            get
            {
                // Cancel while any action runs, because CancelCommand then also ends the action;
                // Close while idle.
                return SyncActionInProgress != SyncActionInProgress.None ? Strings.GenericCancel : Strings.CloseCue;
            }
        }

        /// <inheritdoc/>
        public string SyncTitle
        {
            get
            {
                return _syncTitle;
            }

            private set
            {
                if (string.Equals(_syncTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _syncTitle = value;
                this.RaisePropertyChanged();
            }
        }

        /// <inheritdoc/>
        public string RestorePointsTitle
        {
            get
            {
                return _restorePointsTitle;
            }

            private set
            {
                if (string.Equals(_restorePointsTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _restorePointsTitle = value;
                this.RaisePropertyChanged();
            }
        }

        /// <inheritdoc/>
        public string AdvancedTitle
        {
            get
            {
                return _advancedTitle;
            }

            private set
            {
                if (string.Equals(_advancedTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _advancedTitle = value;
                this.RaisePropertyChanged();
            }
        }

        /// <inheritdoc/>
        public string NoRestorePointsTitle
        {
            get
            {
                return _noRestorePointsTitle;
            }

            private set
            {
                if (string.Equals(_noRestorePointsTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _noRestorePointsTitle = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Localized download page set title based on if there's a share request or not
        /// </summary>
        public string DownloadPageSetTitle
        {
            get
            {
                // Follows ShowDownloadAlert, so the action, share request and download flags each
                // raise this title when they change.
                return ShowDownloadAlert ? Strings.SyncDownloadNewSharedPageSet : Strings.SyncDownloadPageSet;
            }
        }

        /// <inheritdoc/>
        public string DownloadTitle
        {
            get
            {
                return _downloadTitle;
            }

            private set
            {
                if (string.Equals(_downloadTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _downloadTitle = value;
                this.RaisePropertyChanged();
            }
        }

        /// <inheritdoc/>
        public string DisconnectSyncTitle
        {
            get
            {
                return _disconnectSyncTitle;
            }

            private set
            {
                if (string.Equals(_disconnectSyncTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _disconnectSyncTitle = value;
                this.RaisePropertyChanged();
            }
        }

        /// <inheritdoc/>
        public string ShareButtonTitle
        {
            get
            {
                return _shareButtonTitle;
            }

            private set
            {
                if (string.Equals(_shareButtonTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _shareButtonTitle = value;
                this.RaisePropertyChanged();
            }
        }

        /// <inheritdoc/>
        public string DownloadsButtonTitle
        {
            get
            {
                return _downloadsButtonTitle;
            }

            private set
            {
                if (string.Equals(_downloadsButtonTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _downloadsButtonTitle = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Localized status title
        /// </summary>
        public string StatusTitle
        {
            get
            {
                // Checked before the switch so that any value carrying KingMeRequired (local and
                // remote changes) gets this title. Any other value not listed returns null.
                if (SyncChangeStatus.HasFlag(SyncChangeStatus.KingMeRequired))
                {
                    return Strings.SyncBothChanges;
                }
                // Example: LocalChanges alone returns SyncLocalChanges; a value combining
                // LocalChanges and RemoteChanges without the KingMeRequired bit matches no case
                // and returns null.
                switch (SyncChangeStatus)
                {
                    case SyncChangeStatus.LocalChanges:
                        return Strings.SyncLocalChanges;
                    case SyncChangeStatus.RemoteChanges:
                        return Strings.SyncRemoteChanges;
                    case SyncChangeStatus.UpToDate:
                        return Strings.SyncUpToDate;
                    case SyncChangeStatus.Unknown:
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// User manual URI
        /// </summary>
        public Uri UserManualUri
        {
            get
            {
                return _userManualUri;
            }

            private set
            {
                // Uri's == operator compares values, so an equal URI from a later fetch raises
                // nothing.
                if (_userManualUri == value)
                {
                    return;
                }

                _userManualUri = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Performs sync (upload or download)
        /// </summary>
        public ICommand PerformSyncCommand
        {
            // Upload or download through the sync engine, run by BeginSync.
            get { return _asyncCommands.Get(BeginSync); }
        }

        /// <summary>
        /// Cancels active operation
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return _commands.Get(() =>
                {
                    // Cancels only the running sync or king me token; that run's own completion
                    // code then skips the success message and the follow-up check. The action is
                    // set to idle right away, so the dialog is usable before the cancelled task
                    // ends.
                    _syncCts?.Cancel();
                    ClearMessages();
                    SyncActionInProgress = SyncActionInProgress.None;
                });
            }
        }

        /// <summary>
        /// Closes SyncControlView
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return _commands.Get(() =>
                {
                    // Cancelling the dialog token stops pending status checks and delayed steps
                    // before the modal closes; the command is disabled while a restore runs.
                    _dialogCts?.Cancel();
                    Close(ModalResult.Cancel);
                }, () => !RestoreInProgress);
            }
        }

        /// <summary>
        /// Reverts PageSet to a restore point
        /// </summary>
        public ICommand RevertToRestorePointCommand { get; }

        /// <summary>
        /// Performs a king me operation
        /// </summary>
        public ICommand PerformKingMeCommand
        {
            get { return _asyncCommands.Get(BeginKingMe); }
        }

        /// <summary>
        /// Starts sharing this sheet
        /// </summary>
        public ICommand ShareCommand
        {
            get
            {
                return _commands.Get(() =>
                {
                    // The Share action stops the timer and hides the share and download buttons
                    // until OnExportPageSetWizardClosed returns to None.
                    SyncActionInProgress = SyncActionInProgress.Share;
                    // Null-conditional access passes a null editor and descriptor when no page set
                    // is loaded.
                    _exportPageSetWizardViewModel = new ExportPageSetWizardViewModel(
                        PageSet?.Editor,
                        PageSet?.GetDescriptor(),
                        ExportDestination.ShareSync,
                        OnExportPageSetWizardClosed);
                    _dialogPresenter.ShowDialog(new StandardDialogInfo(_exportPageSetWizardViewModel));
                });
            }
        }

        /// <summary>
        /// Navigates to the page set downloads screen
        /// </summary>
        public ICommand PopToDownloadsCommand
        {
            get
            {
                return _commands.Get(() =>
                {
                    // Navigation is delegated to the app-level SnapViewModel resolved from the
                    // container.
                    CoreIoc.Provider.Resolve<SnapViewModel>().NavigateSyncShortcutToPageSetDownload();
                });
            }
        }

        /// <summary>
        /// Instructs client to download latest Snap update
        /// </summary>
        public ICommand DownloadSnapCommand
        {
            get
            {
                return _commands.Get(() =>
                {
                    Close(ModalResult.Ok);

                    //Immediately kick off the update process before 'SnapViewModel' does a revalidate after opening PageLibrary
                    CoreIoc.Provider.Resolve<SnapViewModel>().HandleAppUpdateRequestAsync().FireAndForget(_logger);
                });
            }
        }

        /// <summary>
        /// Discards the sync information, gets a new page set id
        /// </summary>
        public ICommand DisconnectSyncCommand
        {
            get
            {
                return _asyncCommands.Get(
                    async () =>
                    {
                        // Hidden first; after the user assigns a new id for this descriptor, the
                        // current page set is read back from the user, restore points reload and
                        // the whole status fetch runs again.
                        ShowDisconnectSync = false;
                        PageSet.User.AssignNewPageSetId(PageSet.GetDescriptor());
                        // The PageSet setter does nothing if CurrentUser.PageSet is the same
                        // instance, hence the explicit PopulateRestorePoints call.
                        PageSet = CurrentUser.PageSet;
                        PopulateRestorePoints().FireAndForget(_logger);
                        // Awaited, unlike the constructor's call, so the command stays busy until
                        // the fetch ends.
                        await InitializeSyncStatus(_dialogCts.Token);
                    });
            }
        }

        /// <summary>
        /// Gets the user associated with this PageSet
        /// </summary>
        private IUser CurrentUser
        {
            get { return _userService.CurrentUser; }
        }

        /// <summary>
        /// Sets the error message, if the BritezaError has a localized message that shows up, otherwise the original error message
        /// </summary>
        private BritezaError Error
        {
            // Write-only bridge from an error result to ErrorMessage; assigning null clears the
            // message, which is how a successful result wipes an earlier error.
            set { ErrorMessage = value?.ErrorMessage; }
        }

        /// <summary>
        /// Indicates if the RestoreView is in view
        /// </summary>
        public bool ShowingRestorePointsView
        {
            get
            {
                return showingRestorePointsView;
            }

            set
            {
                // Set from the view when it shows or hides the restore list; notification fires
                // only on change.
                if (showingRestorePointsView == value)
                {
                    return;
                }

                showingRestorePointsView = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Indicates if the AdvancedView is in view
        /// </summary>
        public bool ShowingAdvancedView
        {
            get
            {
                return showingAdvancedView;
            }

            set
            {
                // Set from the view when it shows or hides the advanced options; notification
                // fires only on change.
                if (showingAdvancedView == value)
                {
                    return;
                }

                showingAdvancedView = value;
                this.RaisePropertyChanged();
            }
        }

        /// <inheritdoc/>
        public Task OnAppDidBecomeActive()
        {
            // Resumes the status timer when the app becomes active; OnAppWillResignActive pauses
            // it.
            if (!SyncStatusTimer.IsRunning)
            {
                StartSyncStatusTimer();
            }
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task OnAppWillResignActive()
        {
            // Pausing avoids status checks while the app is inactive; the next activation restarts
            // the timer.
            if (SyncStatusTimer.IsRunning)
            {
                SyncStatusTimer.Stop();
            }
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc/>
        public void Localize()
        {
            SyncTitle = Strings.SyncPageSet;
            SyncInfoTitle = Strings.SyncInfo;
            SyncInfoHereTitle = Strings.SyncInfoHere;
            SavedVersionDescriptionTitle = Strings.SyncSavedVersionDescription;
            SaveThisVersionTitle = Strings.SyncSaveThisVersion;
            OverwriteTitle = Strings.Overwrite;
            RestorePointsTitle = Strings.RestorePoints;
            AdvancedTitle = Strings.Advanced;
            NoRestorePointsTitle = Strings.SyncNoRestorePoints;
            FetchingStatusMessage = Strings.FetchingSyncStatus;
            DownloadTitle = Strings.DownloadLatestSnap;
            DisconnectSyncTitle = Strings.CreateACopy;
            ShareButtonTitle = Strings.SyncShareOption;
            DownloadsButtonTitle = Strings.SyncDownloadsOption;
            // Restore point entries carry their own localized text, so they are refreshed too.
            if (RestorePoints != null)
            {
                foreach (var restorePoint in RestorePoints)
                {
                    restorePoint?.Localize();
                }
            }

            // The info icon uses a separate image when the culture's two-letter language name is
            // "ar".
            InfoImage = Strings.Culture.TwoLetterISOLanguageName == "ar" ? _resourceService.GetImage("question_mark_arabic.emf") : _resourceService.GetImage("question_mark.emf");
        }

        /// <summary>
        /// Sync engine callback before a change set is pushed: its metadata is appended to the sync
        /// history.
        /// </summary>
        void ISyncCallback.OnAboutToPush(string changeSetPath)
        {
            AppendSyncHistory(changeSetPath);
        }

        void ISyncCallback.OnAboutToPull(string changeSetPath)
        {
            // The open page set is closed before the pull is applied and PageSet becomes null;
            // PerformSync reopens the file from its saved path after the engine returns.
            CloseCurrentPageSet();
            AppendSyncHistory(changeSetPath);
        }

        /// <summary>
        /// Dispose unmanaged resources used by this instance
        /// </summary>
        /// <param name="disposing">
        /// false if called from full disposal path, meaning Dispose() won't be called
        /// to dispose managed resources this instance uses, true if Dispose called it
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the Dispose() path releases anything; a call with false returns at once.
            if (!disposing)
            {
                return;
            }

            if (_connectionService != null)
            {
                _connectionService.StatusChanged -= OnWebConnectionStatusChanged;
            }

            // Timer and event hooks go first so no new check starts, then both tokens are
            // cancelled, disposed and nulled; a null _dialogCts is what other methods test to
            // detect a closed dialog.
            _syncStatusTimer?.Dispose();
            _syncStatusTimer = null;
            _appEventService.UnRegisterApplicationEventHandler(this);
            _syncCts?.Cancel();
            _syncCts?.Dispose();
            _syncCts = null;
            _dialogCts?.Cancel();
            _dialogCts?.Dispose();
            _dialogCts = null;
        }

        private void OnExportPageSetWizardClosed(ModalResult modalResult)
        {
            // Returning to idle restarts the timer and shows share again; the wizard dialog is
            // then closed and released.
            SyncActionInProgress = SyncActionInProgress.None;
            _dialogPresenter.CloseDialog(_exportPageSetWizardViewModel);
            _exportPageSetWizardViewModel = null;

            // Skipped after Dispose; otherwise permissions, status and download flags are
            // refreshed without awaiting.
            if (_dialogCts != null)
            {
                CheckSyncPermissionsAndUpdateStatus(_dialogCts.Token).FireAndForget(_logger);
            }
        }

        private async Task BeginSync()
        {
            SyncActionInProgress = SyncActionInProgress.Sync;
            // New token source per run. The restore point task started next receives its token,
            // which only keeps that task from starting if it is already cancelled, and the copy
            // runs alongside the sync.
            _syncCts = new CancellationTokenSource();

            // Fire and forget restore point creation
            Task.Run(CreateRestorePoint, _syncCts.Token).FireAndForget(_logger);

            // PerformSync returns null on success, which leaves ErrorMessage null.
            Error = await PerformSync(_syncCts.Token);

            // Success needs no error and an uncancelled run; _syncCts is null here only if Dispose
            // ran during the await. Example: CancelCommand during the upload leaves the token
            // cancelled, so neither the success message nor UpToDate is set, even if the engine
            // finished.
            if (ErrorMessage == null && _syncCts != null && !_syncCts.Token.IsCancellationRequested)
            {
                SuccessMessage = Strings.SyncSuccessful;
                SyncChangeStatus = SyncChangeStatus.UpToDate;
                HasBeenSynced = true;
            }

            // Back to idle restarts the timer, and because messages clear only when entering an
            // operation, the success or error message stays visible.
            SyncActionInProgress = SyncActionInProgress.None;

            // After Dispose the token source is gone and nothing more happens.
            if (_syncCts == null)
            {
                return;
            }

            // Cancellation is read before the source is disposed and cleared.
            var cancelled = _syncCts.IsCancellationRequested;

            _syncCts?.Dispose();
            _syncCts = null;

            // Don't keep processing if the view has been closed
            if (cancelled || _dialogCts == null || _dialogCts.IsCancellationRequested)
            {
                return;
            }

            // Refreshes status without awaiting; after a failed sync ErrorMessage is set, so
            // overwriteErrorMessage is false and a later check's error does not replace the sync
            // error.
            CheckSyncPermissionsAndUpdateStatus(_dialogCts.Token, ErrorMessage == null).FireAndForget(_logger);
        }

        /// <summary>
        /// Same sequence as BeginSync, but runs the engine's KingMe operation, and PerformKingMe
        /// does not reopen the page set afterwards.
        /// </summary>
        private async Task BeginKingMe()
        {
            SyncActionInProgress = SyncActionInProgress.KingMe;
            _syncCts = new CancellationTokenSource();

            // Fire and forget restore point creation
            Task.Run(CreateRestorePoint, _syncCts.Token).FireAndForget(_logger);

            Error = await PerformKingMe(_syncCts.Token);

            if (ErrorMessage == null && _syncCts != null && !_syncCts.Token.IsCancellationRequested)
            {
                SuccessMessage = Strings.SyncSuccessful;
                SyncChangeStatus = SyncChangeStatus.UpToDate;
                HasBeenSynced = true;
            }

            SyncActionInProgress = SyncActionInProgress.None;

            if (_syncCts == null)
            {
                return;
            }

            var cancelled = _syncCts.IsCancellationRequested;

            _syncCts?.Dispose();
            _syncCts = null;

            // Don't keep processing if the view has been closed
            if (cancelled || _dialogCts == null || _dialogCts.IsCancellationRequested)
            {
                return;
            }

            // As in BeginSync, a king me error is kept by passing overwriteErrorMessage false.
            CheckSyncPermissionsAndUpdateStatus(_dialogCts.Token, ErrorMessage == null).FireAndForget(_logger);
        }

        private async Task RevertToRestorePoint(RestorePointInfo selectionRestorePointInfo)
        {
            // The entry shows its own progress; the Restore action disables CloseCommand, blocks
            // CanClose and disables the advanced options.
            selectionRestorePointInfo.RestoreInProgress = true;
            SyncActionInProgress = SyncActionInProgress.Restore;

            // On android the replace could happen to fast so we wait
            await Task.Delay(1000);

            // The file name is the entry's UTC ticks: UtcTicks 638000000000000000 gives
            // "638000000000000000.sps" in RestorePointPath, the naming CreateRestorePoint uses.
            var restorePointFilePath = Path.Combine(RestorePointPath, $@"{selectionRestorePointInfo.UtcTicks}.sps");

            // A file deleted since the list was built ends the restore with an error and a reload
            // of the list.
            if (!_fileStore.Exists(restorePointFilePath))
            {
                ErrorMessage = Strings.RestoreFailed;
                SyncActionInProgress = SyncActionInProgress.None;

                // Do this again to make sure latest are being shown
                PopulateRestorePoints().FireAndForget(_logger);
                return;
            }

            // The page set is closed before its file is overwritten, then reopened from the same
            // path with the saved mode, whether or not the copy succeeded.
            CloseCurrentPageSet();
            // Copy with overwrite; failure is reported by the return value.
            var copied = _fileStore.TryCopy(restorePointFilePath, _pageSetPath, true);
            CreateAndSetNewPageSet(_pageSetPath);
            // On a failed copy the page set has already been reopened from its path; the error
            // shows and the action returns to idle.
            if (!copied)
            {
                selectionRestorePointInfo.RestoreInProgress = false;
                ErrorMessage = Strings.RestoreFailed;
                SyncActionInProgress = SyncActionInProgress.None;
                return;
            }

            // Update SyncValue so it gets fetched next sync
            PageSet.UpdateSyncValue(new SyncValue(DateTime.UtcNow));

            // Ends here if the dialog was disposed during the earlier delay; the restored file
            // stays in place.
            if (_dialogCts is null)
            {
                return;
            }

            // Get the new sync status of the page set after applying the restore point
            var newSyncChangeSetInfoResult = await SnapSyncClient.TrySyncOperation(() => SnapSyncClient.GetChangeSetInfo(PageSet, _syncServer, _dialogCts.Token, true));

            // Checked again after the network call, since the dialog may close while it runs.
            if (_dialogCts is null || _dialogCts.Token.IsCancellationRequested)
            {
                return;
            }

            // A null error clears any message; a missing result value falls back to LocalChanges,
            // so a failed lookup shows the restored file as having local changes.
            Error = newSyncChangeSetInfoResult.Error;
            SyncChangeStatus = newSyncChangeSetInfoResult.Value?.SyncChangeStatus ?? SyncChangeStatus.LocalChanges;

            selectionRestorePointInfo.RestoreInProgress = false;
            // Success is reported once the copy worked, even if the lookup set an error; switching
            // to None afterwards keeps both messages.
            SuccessMessage = Strings.RestoreSuccessful;
            SyncActionInProgress = SyncActionInProgress.None;

            // overwriteErrorMessage is false when the lookup failed, which keeps its error.
            CheckSyncPermissionsAndUpdateStatus(_dialogCts.Token, ErrorMessage == null).FireAndForget(_logger);
        }

        private async Task PopulateRestorePoints()
        {
            // The folder is created first so the listing always has a folder to read.
            _fileStore.EnsureFolderExists(RestorePointPath);
            // Newest first: names are tick counts, and tick counts of equal length sort the same
            // as text and as numbers. Files not ending in .sps, such as SyncHistory.txt, are
            // filtered out. The chain is deferred, so sorting and filtering run inside the
            // Task.Run below.
            var existingRestorePointFilenames = _fileStore
                .GetFilesIn(RestorePointPath).OrderByDescending(filename => filename)
                .Where((fn, b) => fn.EndsWith(".sps"));
            // Each name without extension is parsed as a long, e.g. "638000000000000000.sps"
            // becomes 638000000000000000 ticks; a name that is not a number makes Convert.ToInt64
            // throw and the task fault.
            var data = await Task.Run(() => existingRestorePointFilenames.Select(filename => Convert.ToInt64(Path.GetFileNameWithoutExtension(filename))).Select(ticks => new RestorePointInfo(ticks, RevertToRestorePointCommand)));
            // A new collection replaces the old one, which raises RestorePoints and
            // ShowRestorePoints; the list is not capped here, because CreateRestorePoint keeps the
            // count down.
            RestorePoints = new ObservableCollection<RestorePointInfo>(data);
        }

        private async Task InitializeSyncStatus(CancellationToken cancellationToken = default)
        {
            // Fetch Status
            SyncChangeStatus = SyncChangeStatus.Unknown;
            // Set to Unknown first, so the old status and the sync buttons are hidden while the fetch
            // runs.
            SyncActionInProgress = SyncActionInProgress.FetchStatus;

            // On Android the UI doesn't have a chance to load before the tasks completes, making it seem the user didn't perform an
            // action because the status of the PageSet is immediately displayed. We add a bit of delay to show the operation
            // going on to the user.
            await Task.Delay(700, cancellationToken);
            // Awaited, so the switch back to None and the timer restart wait for the check; if
            // another check is already running, this call returns at once.
            await CheckSyncPermissionsAndUpdateStatus(cancellationToken);
            // Task.Delay throws when the token is cancelled during the wait, and the method ends
            // there without this step.
            SyncActionInProgress = SyncActionInProgress.None;
        }

        /// <summary>
        /// overwriteErrorMessage false keeps an error left by a just-finished operation; flags and
        /// status are still updated, and the outdated-client branch runs only when it is true.
        /// </summary>
        private async Task CheckSyncPermissionsAndUpdateStatus(CancellationToken ct = default, bool overwriteErrorMessage = true)
        {
            // Overlapping calls are dropped, not queued.
            if (_checkingStatus || ct.IsCancellationRequested)
            {
                return;
            }

            // Each return below resets this flag before leaving.
            _checkingStatus = true;

            // Cleared first; only the forbidden branch below sets it again.
            ShowDisconnectSync = false;
            IUser user = PageSet.User;

            if (user is null)
            {
                _checkingStatus = false;
                return;
            }

            var documentId = PageSet.UniqueId;

            //Validate if the sheet is even syncable before checking permissions (as the permissions check
            //updates a few UI values).
            var syncableResult = await SnapSyncClient.TrySyncOperation(() => _syncServer.CanSyncDocument(PageSet.SchemaVersion, ct));

            // A failed syncability call leaves authorization, ownership and status at their
            // earlier values.
            if (!syncableResult.Success)
            {
                if (overwriteErrorMessage)
                {
                    Error = syncableResult.Error;
                }

                _checkingStatus = false;
                return;
            }

            if (ct.IsCancellationRequested)
            {
                _checkingStatus = false;
                return;
            }

            // The server answers whether this client can sync documents of this schema version;
            // false marks the client outdated.
            IsSnapOutdated = !syncableResult.Value;

            //If the user needs to upgrade, let him know
            if (IsSnapOutdated && overwriteErrorMessage)
            {
                // The flag is reset before the version lookup await, so another check may start
                // while the lookup runs.
                _checkingStatus = false;
                Version latest = null;
                if (CoreIoc.Provider.TryResolve<IAppUpdateService>(out var updateService))
                {
                    latest = await updateService.GetLatestVersionAsync(ct);
                }

                // The device that cannot install the latest version is checked first, then whether
                // the store can be shown; otherwise the update is offered through
                // DownloadSnapCommand. Only the last case sets CanDownloadSnapUpdate true.
                if (latest != null && !BritezaDeviceHelper.CanUpdateDevice(latest))
                {
                    ErrorMessage = string.Format(Strings.DeprecatedDeviceWarning, Strings.SyncSettingsTitle);
                    CanDownloadSnapUpdate = false;
                }
                else if (!CoreIoc.Provider.Resolve<SnapAppStore>().CanShowStore)
                {
                    ErrorMessage = string.Format(Strings.UpdateWithoutAppStoreWarning, Strings.SyncSettingsTitle);
                    CanDownloadSnapUpdate = false;
                }
                else
                {
                    ErrorMessage = Strings.SyncError_ClientVersion;
                    CanDownloadSnapUpdate = true;
                }

                // An outdated client does not reach the permission check here, so authorization
                // and status keep their earlier values.
                return;
            }

            // Refreshes the user's cached sync permissions for this document id.
            var permissionsResult = await user.UpdateSyncPermissionsCacheAsync(documentId, ct);

            if (ct.IsCancellationRequested)
            {
                _checkingStatus = false;
                return;
            }

            if (!permissionsResult.Success)
            {
                if (overwriteErrorMessage)
                {
                    Error = permissionsResult.Error;
                }

                // UpToDate keeps CanSync false after a failed permission check. The status line
                // is hidden anyway, because AuthorizedForSync is false.
                IsPageSetOwner = false;
                AuthorizedForSync = false;
                SyncChangeStatus = SyncChangeStatus.UpToDate;
            }
            else
            {
                var syncInfo = permissionsResult.Value;
                // Any state other than Synced takes the first branch below.
                HasBeenSynced = syncInfo.State == SyncState.Synced;

                // A page set not yet synced belongs fully to the user: owner, authorized, and
                // LocalChanges, so Upload is shown and CanSync is true.
                if (!HasBeenSynced)
                {
                    IsPageSetOwner = true;
                    AuthorizedForSync = true;
                    SyncChangeStatus = SyncChangeStatus.LocalChanges;
                }
                else
                {
                    // Ownership is decided by the sync info against the user's MyTbdEmailAddress
                    // setting.
                    IsPageSetOwner = syncInfo.IsOwner(PageSet.User.Settings.MyTbdEmailAddress);
                    AuthorizedForSync = syncInfo.AuthorizedForSync;

                    // Not authorized: the forbidden message when allowed, the disconnect option,
                    // and UpToDate, which keeps CanSync false.
                    if (!AuthorizedForSync)
                    {
                        if (overwriteErrorMessage)
                        {
                            ErrorMessage = Strings.SyncError_DocumentForbidden;
                        }

                        ShowDisconnectSync = true;
                        SyncChangeStatus = SyncChangeStatus.UpToDate;
                    }
                    else
                    {
                        // Compares the server's current sync value with the local page set to
                        // learn whether there are local changes, remote changes or both.
                        var checkResult = await SnapSyncClient.TrySyncOperation(() =>
                             SnapSyncClient.GetChangeSetInfo(syncInfo.CurrentSyncValue, PageSet, _syncServer, ct, true));

                        if (!checkResult.Success)
                        {
                            if (overwriteErrorMessage)
                            {
                                Error = checkResult.Error;
                            }

                            // On failure UpToDate keeps syncing disabled until the next check.
                            SyncChangeStatus = SyncChangeStatus.UpToDate;
                        }
                        else
                        {
                            // A null value falls back to LocalChanges.
                            SyncChangeStatus = checkResult.Value?.SyncChangeStatus ?? SyncChangeStatus.LocalChanges;
                        }
                    }
                }
            }

            if (ct.IsCancellationRequested)
            {
                _checkingStatus = false;
                return;
            }

            // Download flags come from two separate calls; a failure in either leaves its part
            // false.
            var api = CoreIoc.Provider.Resolve<QuadaDorApi>();
            var pageSetsResult = await QuadaDor.TryOperation(() => api.GetPageSetsAsync(ct));
            var shareRequestsResult = await QuadaDor.TryOperation(() => api.GetShareRequestsAsync(ct));
            // The alert is on only for share requests whose action is share_copy; a failed call
            // gives false.
            CanShowDownloadAlert = shareRequestsResult.Success && shareRequestsResult.Value.Any(sr => sr.Action == ShareActions.share_copy);

            // Local ids are turned into strings to compare with remote ids; the sequence is lazy
            // and is enumerated again for each remote entry.
            var pageSetIds = user.PageSets.Select(psd => psd.UniqueId.ToString());

            // Example: local page sets {A, B} and remote {A, C}: C is not local, so download is
            // offered; with remote {A, B} it is offered only when the alert is on.
            CanDownloadPageSet = (pageSetsResult.Success && pageSetsResult.Value.Any(dpi => !pageSetIds.Contains(dpi.Id))) || CanShowDownloadAlert;

            _checkingStatus = false;
        }

        private void OnWebConnectionStatusChanged(IWebConnectionStatusService sender, bool webConnectionAvailable)
        {
            // Ignored while any action, a status fetch included, is running, and after Dispose;
            // the check itself runs on the main thread.
            if (!InProgress && _dialogCts != null)
            {
                InvokeOnMainThread(() =>
                {
                    CheckSyncPermissionsAndUpdateStatus(_dialogCts.Token).FireAndForget(_logger);
                });
            }
        }

        private async Task InitializeUris(CancellationToken cancellationToken = default)
        {
            // Fetched once from the constructor, without a cancellation token.
            UserManualUri = (await CoreIoc.Provider.Resolve<SnapApplication>().GetStaticUri(SnapStaticUri.UserManual, cancellationToken)).Uri;
        }

        private async Task<BritezaError> PerformSync(CancellationToken cancellationToken = default)
        {
            // The path is saved before the engine runs, because a pull closes the page set through
            // OnAboutToPull and leaves PageSet null.
            var oldPath = PageSet.FilePath;
            // This instance is passed as the ISyncCallback, so OnAboutToPush and OnAboutToPull run
            // during the operation.
            var syncResult =
                await _syncEngineService.Synchronize(PageSet, _syncServer, CurrentUser.Settings.MyTbdEmailAddress, _deviceInfoText, this, cancellationToken: cancellationToken);

            // Set the page set display to the new pageset that was returned
            if (syncResult.Operation == SyncOperationType.Pull || syncResult.Operation == SyncOperationType.PushPull)
            {
                // Reopens from the saved path whenever a pull took place, error or not; this also
                // sets PageSetWasReplaced.
                CreateAndSetNewPageSet(oldPath);
            }

            if (!syncResult.WasCancelled && syncResult.Error == null)
            {
                TrackSyncEvent(syncResult.Operation);
            }

            // Null means success; BeginSync turns a non-null error into the message.
            return syncResult.Error;
        }

        private void TrackSyncEvent(SyncOperationType operationType)
        {
            if (operationType == SyncOperationType.None)
            {
                return;
            }

            var uploaded = operationType is SyncOperationType.Push or SyncOperationType.PushPull;
            var downloaded = operationType is SyncOperationType.Pull or SyncOperationType.PushPull;
        }

        private async Task<BritezaError> PerformKingMe(CancellationToken cancellationToken = default)
        {
            // KingMe gets the same arguments and callback as Synchronize; no page set is reopened
            // here.
            var syncResult =
                await _syncEngineService.KingMe(PageSet, _syncServer, CurrentUser.Settings.MyTbdEmailAddress, _deviceInfoText, this, cancellationToken: cancellationToken);

            if (!syncResult.WasCancelled && syncResult.Error == null)
            {
                TrackSyncEvent(syncResult.Operation);
            }

            return syncResult.Error;
        }

        private void CloseCurrentPageSet()
        {
            // PageSet becomes null but the cached path and mode stay for CreateAndSetNewPageSet.
            CurrentUser.CloseCurrentPageSet();
            PageSet = null;
        }

        private void CreateAndSetNewPageSet(string newPageSetPath)
        {
            // When a sync push or pull goes through, this will create the new file in the users cache folder
            CurrentUser.SetCurrentPageSet(new LocalPageSetDescriptor(newPageSetPath), _mode);

            // The user's new current page set becomes PageSet, which recomputes path, mode and
            // restore folder.
            PageSet = CurrentUser.PageSet;

            // PopulateRestorePoints relies on PageSet to have been set in order to get the correct path
            PopulateRestorePoints().FireAndForget(_logger);
            // Tells bindings that the page set instance was replaced.
            PageSetWasReplaced = true;
        }

        /// <summary>
        /// Runs on a pool thread, started by BeginSync and BeginKingMe alongside the engine call.
        /// </summary>
        private void CreateRestorePoint()
        {
            _fileStore.EnsureFolderExists(RestorePointPath);
            // Oldest first by name; every file in the folder is listed here, not only .sps files.
            var restorePoints = _fileStore.GetFilesIn(RestorePointPath).OrderBy(filename => filename).ToList();

            // One file is deleted per call. Example: with ten files listed, the first in name
            // order is deleted and the new copy brings the count back to ten.
            if (restorePoints.Count() >= MaxRestorePoints)
            {
                _fileStore.DeleteFile(restorePoints.First());
            }

            // Named by the current UTC ticks, the form PopulateRestorePoints parses and
            // RevertToRestorePoint rebuilds.
            var restorePointFilePath = Path.Combine(RestorePointPath, $@"{DateTime.Now.ToUniversalTime().Ticks}.sps");

            // Grab the encrypted pageset file and copy it over as the restore point
            PageSet.ExecuteClosed(() => _fileStore.TryCopy(_pageSetPath, restorePointFilePath));

            // Reloads the list so the new file appears.
            PopulateRestorePoints().FireAndForget(_logger);
        }

        private void AppendSyncHistory(string changeSetPath)
        {
            // Called for every push and pull; the history file sits in the same folder as the
            // restore points.
            _fileStore.EnsureFolderExists(RestorePointPath);
            var syncHistory = Path.Combine(RestorePointPath, "SyncHistory.txt");

            // The change set is opened through the page set's ChangeSet member and disposed after
            // its metadata is read.
            using (var cs = PageSet.ChangeSet.Open(changeSetPath))
            {
                var changeSetMetadataString = cs.GetFormattedMetadata();
                var changeSetMetadataStringBytes = Encoding.UTF8.GetBytes(changeSetMetadataString);

                using (var file = _fileStore.OpenWrite(syncHistory))
                {
                    // Moving to the end appends instead of overwriting; entries follow one another
                    // with whatever separators the formatted metadata contains.
                    file.Position = file.Length;
                    if (file.CanWrite)
                    {
                        file.Write(changeSetMetadataStringBytes, 0, changeSetMetadataStringBytes.Length);
                    }
                }
            }
        }

        // Checks for sync updates every minute in case user leaves sync control open
        private void StartSyncStatusTimer()
        {
            // After Dispose there is no dialog token and no timer is started.
            if (_dialogCts == null)
            {
                return;
            }
            SyncStatusTimer.Start(SyncStatusInterval, () =>
            {
                // The token is read at each tick; a tick that overlaps a running check is dropped
                // by the _checkingStatus guard.
                CheckSyncPermissionsAndUpdateStatus(_dialogCts.Token).FireAndForget(_logger);
            });
        }

        private void ClearMessages()
        {
            // Used when entering any operation and by CancelCommand.
            ErrorMessage = null;
            SuccessMessage = null;
        }
    }
}
