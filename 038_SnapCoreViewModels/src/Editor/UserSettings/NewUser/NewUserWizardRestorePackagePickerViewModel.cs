using Microsoft.Extensions.Logging;

using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.ImportExport;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

/// <summary>
/// Provides lists of available packages for the new-user wizard restore flow.
/// </summary>
public sealed class NewUserWizardRestorePackagePickerViewModel :
    SnapViewModelBase,
    ILocalizable,
    IDisposable,
    IPackageInfoItemCallback
{
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<NewUserWizardRestorePackagePickerViewModel>>();
    private readonly IWebConnectionStatusService _connectionService = CoreIoc.Provider.Resolve<IWebConnectionStatusService>();
    private readonly Snap.Core.Services.IPackageImportExportService _importService;
    private readonly QuadaDorApi _quadaDorApi;
    private readonly Action? _onSelectionChanged;
    private readonly IBritezaImage _syncImage;
    private readonly IBritezaImage _syncSharedImage;

    private System.Threading.CancellationTokenSource? _cancellationTokenSource;
    private DownloadableItemFetchState _downloadablePackageStatus = DownloadableItemFetchState.Retrieving;
    private List<PackageInfoItem>? _downloadablePageSets;
    private List<PackageInfoItem>? _downloadableUserBackups;
    private PackageInfoItem? _selectedPackage;
    private Snap.Core.ViewModels.Common.EnumItem<RestorePackageFilter>? _selectedPackageFilter;
    private Dictionary<string, IReadOnlyList<QuadaDorUser>>? _syncPermissionsForOwnedPageSets;

    /// <summary>
    /// Initializes a new instance of the <see cref="NewUserWizardRestorePackagePickerViewModel"/> class.
    /// </summary>
    /// <param name="packageImportService">The package import/export service.</param>
    /// <param name="quadaDorApi">The QuadaDor API service.</param>
    /// <param name="onSelectionChanged">Invoked when a package is selected.</param>
    public NewUserWizardRestorePackagePickerViewModel(
        Snap.Core.Services.IPackageImportExportService packageImportService,
        QuadaDorApi quadaDorApi,
        Action? onSelectionChanged)
    {
        _onSelectionChanged = onSelectionChanged;
        _importService = packageImportService;
        _quadaDorApi = quadaDorApi;
        var resource = CoreIoc.Provider.Resolve<IResourceService>();
        CheckmarkImage = resource.GetImage("checkmark_green.emf");
        _syncImage = resource.GetImage("cloud_teal.emf");
        _syncSharedImage = resource.GetImage("cloud_shared_teal.emf");
        PackageFilterOptions = Enum.GetValues(typeof(RestorePackageFilter)).Cast<RestorePackageFilter>().Select(e => new Snap.Core.ViewModels.Common.EnumItem<RestorePackageFilter>(e)).ToList();
        // PackageFilterOptions must be built first. Setting the filter also calls
        // UpdateFilteredPackages, which leaves DownloadablePackages null here because neither list
        // has been fetched yet.
        PackageFilter = PackageFilterOptions.First();
        // Runs synchronously until the first await, so the list is already cleared and the status
        // is Retrieving before Localize fills in the text. PackageFilter must already be set,
        // because a failed fetch can end in UpdateFilteredPackages, which dereferences it.
        PopulateDownloadablePackagesAsync().FireAndForget(_logger);
        Localize();
    }

    /// <summary>
    /// Gets or sets the selected package. Setting the value updates <see cref="PackageInfoItem.IsSelected"/>
    /// and raises <see cref="SelectedPackage"/> when the selection changes.
    /// </summary>
    public PackageInfoItem? SelectedPackage
    {
        get => _selectedPackage;
        set
        {
            if (Equals(_selectedPackage, value))
            {
                return;
            }

            if (_selectedPackage != null)
            {
                _selectedPackage.IsSelected = false;
            }

            _selectedPackage = value;
            this.RaisePropertyChanged(nameof(SelectedPackage));

            if (_selectedPackage != null)
            {
                _selectedPackage.IsSelected = true;
            }

            // Also invoked when the selection is cleared, for example by a filter change.
            _onSelectionChanged?.Invoke();
        }
    }

    /// <summary>
    /// The packages available for download from the cloud.
    /// </summary>
    public IEnumerable<PackageInfoItem>? DownloadablePackages
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            this.RaisePropertyChanged(nameof(DownloadablePackages));
        }
    }

    /// <summary>
    /// Status for web cloud package fetch.
    /// </summary>
    public DownloadableItemFetchState DownloadablePackageStatus
    {
        get => _downloadablePackageStatus;
        set
        {
            if (_downloadablePackageStatus == value)
            {
                return;
            }

            _downloadablePackageStatus = value;
            this.RaisePropertyChanged(nameof(DownloadablePackageStatus));
            UpdateInfoAndErrorText();
            ShowSpinner = _downloadablePackageStatus == DownloadableItemFetchState.Retrieving;
        }
    }

    public bool ShowSpinner 
    {
        get;
        private set
        {
            if (field == value)
            {
                return;
            }
            field = value;
            this.RaisePropertyChanged(nameof(ShowSpinner));
        }
    }

    /// <summary>
    /// Text informing the user about the status of the available packages.
    /// </summary>
    public string InfoText
    {
        get;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            this.RaisePropertyChanged(nameof(InfoText));
        }
    }

    /// <summary>
    /// Error text informing the user of problems with inputs.
    /// </summary>
    public string? ErrorText
    {
        get;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            this.RaisePropertyChanged(nameof(ErrorText));
        }
    }

    /// <summary>
    /// Gets the enum options for package filtering.
    /// </summary>
    public IEnumerable<Snap.Core.ViewModels.Common.EnumItem<RestorePackageFilter>> PackageFilterOptions { get; }

    /// <summary>
    /// Gets or sets the currently selected package filter.
    /// </summary>
    public Snap.Core.ViewModels.Common.EnumItem<RestorePackageFilter> PackageFilter
    {
        get => _selectedPackageFilter!;
        set
        {
            if (!ReferenceEquals(_selectedPackageFilter, value))
            {
                if (_selectedPackageFilter != null)
                {
                    _selectedPackageFilter.IsSelected = false;
                }
                _selectedPackageFilter = value;
                if (_selectedPackageFilter != null)
                {
                    _selectedPackageFilter.IsSelected = true;
                }

                // The previous selection may not exist in the newly filtered list.
                SelectedPackage = null;
                UpdateFilteredPackages();
            }

            // Raised even when the same item is set again; in that case the selection is kept.
            this.RaisePropertyChanged(nameof(PackageFilter));
        }
    }

    /// <summary>
    /// Gets the view model for the SYNC-info popup.
    /// </summary>
    public ImportPackageDescriptionViewModel? SyncInfoViewModel
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            this.RaisePropertyChanged(nameof(SyncInfoViewModel));
        }
    }

    /// <summary>
    /// Cancel fetch for web cloud packages.
    /// </summary>
    public void Dispose()
    {
        CancelFetch();
    }

    /// <summary>
    /// Regenerates localized text.
    /// </summary>
    public void Localize()
    {
        UpdateInfoAndErrorText();
    }

    /// <summary>
    /// Gets the image used to indicate a selected package.
    /// </summary>
    public IBritezaImage CheckmarkImage { get; }

    /// <summary>
    /// Gets the sync image for a package, or null when the package has no sync indicator.
    /// </summary>
    /// <param name="packageInfoItem">The package item.</param>
    /// <returns>The sync image, or null when the package has no sync indicator.</returns>
    public IBritezaImage? GetSyncImage(PackageInfoItem packageInfoItem)
    {
        // The cache is null until the page-set fetch has succeeded. After that, every sync-enabled
        // item gets an indicator.
        if (_syncPermissionsForOwnedPageSets == null)
        {
            return null; // No cache, hide indicator for all items
        }

        if (!packageInfoItem.SyncEnabled)
        {
            return null;
        }

        if (!packageInfoItem.IsSyncOwner)
        {
            return _syncSharedImage; // Downloaded page set is shared
        }

        // Only shared owned page sets are cached, so a hit means shared with others.
        if (_syncPermissionsForOwnedPageSets.ContainsKey(packageInfoItem.Id))
        {
            return _syncSharedImage; // My Page Set is shared with others
        }

        return _syncImage; // My Page Set has no permissions issued
    }

    /// <summary>
    /// Shows the SYNC-info popup for a package.
    /// </summary>
    /// <param name="packageInfoItem">The package item.</param>
    public void RequestShowSyncInfo(PackageInfoItem packageInfoItem)
    {
        // The popup clears itself through this callback when closed.
        SyncInfoViewModel = new ImportPackageDescriptionViewModel(packageInfoItem, packageInfoItem.SyncInfoText, () => SyncInfoViewModel = null);
    }

    /// <summary>
    /// Gets the SYNC-info text for the current package, or null if it has no SYNC info.
    /// </summary>
    /// <param name="packageInfoItem">The package item.</param>
    /// <returns>The SYNC-info text, or null when the package has no SYNC info.</returns>
    public string? GetSyncInfoText(PackageInfoItem packageInfoItem)
    {
        if (!packageInfoItem.SyncEnabled)
        {
            return null;
        }

        string syncInfoText;
        if (packageInfoItem.IsSyncOwner)
        {
            // Requires the cache to exist; it stays null until the page-set fetch succeeds.
            if (_syncPermissionsForOwnedPageSets!.TryGetValue(packageInfoItem.Id, out var permissions))
            {
                // Two permission holders give "first, second" inside the format string.
                var shareTargets = string.Join(", ", permissions.Select(x => x.Email));
                syncInfoText = string.Format(Strings.PageSetSyncOwnerShareInfoFormat, shareTargets);
            }
            else
            {
                syncInfoText = Strings.PageSetSyncOwnerInfo;
            }
        }
        else
        {
            syncInfoText = string.Format(Strings.PageSetSyncNonOwnerDownloadShareInfoFormat, packageInfoItem.SharedBy);
        }

        return syncInfoText;
    }

    /// <summary>
    /// Cancels any in-flight package fetch and releases the cancellation token source.
    /// </summary>
    public void CancelFetch()
    {
        // Unsubscribing first stops a later reconnect from restarting the fetch after disposal.
        _connectionService.StatusChanged -= OnWebConnectionStatusChanged;
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource?.Dispose();
        _cancellationTokenSource = null;
    }

    /// <summary>
    /// Starts the package fetch again if CancelFetch stopped it before it was done.
    /// </summary>
    public void ResumeFetch()
    {
        if (_cancellationTokenSource == null && DownloadablePackageStatus != DownloadableItemFetchState.Done)
        {
            PopulateDownloadablePackagesAsync().FireAndForget(_logger);
        }
    }

    /// <summary>
    /// Fetches in order: backups, page sets, sync permissions, share requests. Any failure stops
    /// the chain, shows the connection error and subscribes once for a retry when the connection
    /// returns; a cancelled fetch just stops.
    /// </summary>
    private async Task PopulateDownloadablePackagesAsync()
    {
        // Clears items from an earlier attempt so they are not shown while retrying.
        DownloadablePackages = Enumerable.Empty<PackageInfoItem>();
        DownloadablePackageStatus = DownloadableItemFetchState.Retrieving;
        // Set explicitly because the field starts as Retrieving, so the status setter above does
        // nothing on the first run and never updates ShowSpinner.
        ShowSpinner = true;

        // Dispose previous cancellation token source
        if (_cancellationTokenSource != null)
        {
            // Only one fetch may run at a time; starting a new one cancels the previous one.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
        }

        _cancellationTokenSource = new System.Threading.CancellationTokenSource();
        var cancellationToken = _cancellationTokenSource.Token;

        OperationResult<IReadOnlyList<DownloadablePackageInfo>> userBackupResult = await _importService.GetDownloadableUserBackupsAsync(cancellationToken);
        if (!userBackupResult.Success)
        {
            OnFetchFailed(cancellationToken);
            return;
        }
        _downloadableUserBackups = userBackupResult.Value
            .Select(x => new PackageInfoItem(x, this))
            .OrderByDescending(x => x.DateCreated)
            .ToList();

        OperationResult<IReadOnlyList<DownloadablePackageInfo>> getPageSetsResult = await _importService.GetDownloadablePageSetsAsync(cancellationToken);
        if (!getPageSetsResult.Success)
        {
            OnFetchFailed(cancellationToken);
            return;
        }

        await BuildSyncPermissionsCache(getPageSetsResult.Value, cancellationToken);

        // BuildSyncPermissionsCache returns normally whatever its lookups return, so cancellation
        // during those lookups is caught here. The fetch then stops and leaves the status and any
        // retry to whatever cancelled it.
        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        var downloadablePageSets = getPageSetsResult.Value
            .Select(x => new PackageInfoItem(x, this))
            .ToList();

        OperationResult<IReadOnlyList<ShareRequest>> shareRequestsResult = await _importService.GetShareRequestsAsync(ImportExportType.PageSet, cancellationToken);
        if (!shareRequestsResult.Success)
        {
            OnFetchFailed(cancellationToken);
            return;
        }
        downloadablePageSets.AddRange(shareRequestsResult.Value
            .Select(x => new PackageInfoItem(x, this)));
        // Share requests come first, and each group is sorted newest first.
        _downloadablePageSets = downloadablePageSets
            .OrderByDescending(x => x.IsShareRequest)
            .ThenByDescending(x => x.DateCreated)
            .ToList();

        // Must come before UpdateFilteredPackages. The status setter refreshes the text while the
        // list is still empty, and UpdateFilteredPackages then refreshes it again with the real
        // list.
        DownloadablePackageStatus = DownloadableItemFetchState.Done;
        UpdateFilteredPackages();
    }

    /// <summary>
    /// Shows the connection error and subscribes for a retry, unless the fetch was cancelled.
    /// </summary>
    private void OnFetchFailed(System.Threading.CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        DownloadablePackageStatus = DownloadableItemFetchState.NoConnection;
        _connectionService.StatusChanged += OnWebConnectionStatusChanged;
    }

    private void UpdateFilteredPackages()
    {
        // Any value other than UserBackups shows page sets. Either list is null until its fetch
        // completes.
        DownloadablePackages = _selectedPackageFilter!.Value == RestorePackageFilter.User
            ? _downloadableUserBackups
            : _downloadablePageSets;
        UpdateInfoAndErrorText();
    }

    private void OnWebConnectionStatusChanged(IWebConnectionStatusService sender, bool webConnectionAvailable)
    {
        if (webConnectionAvailable)
        {
            // Fetch only once
            _connectionService.StatusChanged -= OnWebConnectionStatusChanged;
            DownloadablePackageStatus = DownloadableItemFetchState.Retrieving;
            // The handler is removed above before fetching, so one reconnect triggers only one
            // retry.
            PopulateDownloadablePackagesAsync().FireAndForget(_logger);
        }
    }

    private void UpdateInfoAndErrorText()
    {
        if (_downloadablePackageStatus == DownloadableItemFetchState.Done)
        {
            // A null list and an empty list both show the "none available" text for the current
            // filter.
            InfoText = DownloadablePackages?.Any() == true
                ? string.Empty
                : _selectedPackageFilter!.Value == RestorePackageFilter.User
                    ? Strings.NoUserRestorePackagesAvailable
                    : Strings.NoPageSetRestorePackagesAvailable;
            ErrorText = string.Empty;
        }
        else if (_downloadablePackageStatus == DownloadableItemFetchState.NoConnection)
        {
            InfoText = string.Empty;
            ErrorText = Strings.QuadaDorErrorCode_CheckConnection;
        }
        else
        {
            InfoText = Strings.GatheringAvailableRestorePackages;
            ErrorText = string.Empty;
        }
    }

    /// <summary>
    /// Rebuilt from empty on every fetch, with one lookup per owned page set in sequence. Failed or
    /// empty results add no entry, so every key has at least one permission. Once this runs the
    /// cache is non-null even if it stays empty.
    /// </summary>
    private async Task BuildSyncPermissionsCache(IEnumerable<DownloadablePackageInfo> packages, System.Threading.CancellationToken cancellationToken)
    {
        // Fetch sync permissions for each owned PageSet
        _syncPermissionsForOwnedPageSets = [];
        foreach (var package in packages)
        {
            // Page sets without a document id cannot be looked up and get no entry.
            if (package.IsOwner && package.UserDocumentId != null)
            {
                var syncPermissions = await QuadaDor.TryOperation(() =>
                    _quadaDorApi.GetSyncPermissionsAsync(package.UserDocumentId, cancellationToken));
                if (syncPermissions.Success && syncPermissions.Value != null && syncPermissions.Value.Count > 0)
                {
                    _syncPermissionsForOwnedPageSets[package.UserDocumentId] = syncPermissions.Value;
                }
            }
        }
    }

    /// <summary>This wizard picker has no per-item info action, so never shows the info button.</summary>
    public IBritezaImage? InfoImage => null;

    /// <summary>Unsupported: this picker never shows the info button.</summary>
    public void RequestShowInfo(PackageInfoItem packageInfoItem) =>
        throw new NotSupportedException($"{nameof(NewUserWizardRestorePackagePickerViewModel)} doesn't support {nameof(IPackageInfoItemCallback.RequestShowInfo)}.");

    /// <summary>Unsupported: this picker never enables delete.</summary>
    public Task RequestDeleteAsync(PackageInfoItem packageInfoItem) =>
        throw new NotSupportedException($"{nameof(NewUserWizardRestorePackagePickerViewModel)} doesn't support {nameof(IPackageInfoItemCallback.RequestDeleteAsync)}.");

    /// <summary>This wizard picker has no per-item delete action; returns null.</summary>
    public string? GetDeleteText(PackageInfoItem packageInfoItem) => null;
}
