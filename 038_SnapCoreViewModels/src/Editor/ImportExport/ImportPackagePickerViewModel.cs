/*
 * Loads the user's downloadable packages and incoming share requests for a wizard page, splits
 * them into a shared group and an owned group, and handles search, sort, selection, info pop-ups
 * and delete or decline. The constructor starts InitializePackageInfo without awaiting it. That
 * method shows a spinner row, fetches packages and then share requests, caches sync permissions
 * for owned items, and only then builds the groups. Changing SearchTerm or Sort runs DoQuery,
 * which waits briefly, regroups on a single background queue and publishes the result on the main
 * thread. Every item is built with this view model as its callback, so the item-level methods
 * further down read the same shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.ImportExport;

public class ImportPackagePickerViewModel : WizardPageViewModelBase, IPackageInfoItemCallback
{
	protected readonly IUser _currentUser;
	protected readonly IPackageImportExportService _importService;

	private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<ImportPackagePickerViewModel>>();

	private readonly IBritezaImage _syncImage;

	private readonly IBritezaImage _syncSharedImage;

	/// <summary>
	/// Master list of every loaded item, unfiltered. It is null while loading or after a failed
	/// load, and DoQuery does nothing while it is null.
	/// </summary>
	private List<PackageInfoItem>? _allPackageItems;

	private string? _searchTerm;

	/// <summary>
	/// Runs grouping work off the UI thread. Dispose sets it to null, which makes any pending
	/// DoQuery quit after its delay.
	/// </summary>
	private SingleThreadedTaskQueue? _searchThread;

	private PackageInfoItem? _selectedPackage;

	private PackageItemSort _sort;

	/// <summary>
	/// Keyed by UserDocumentId, and filled only for owned packages that have at least one sync
	/// user. It is rebuilt on every successful load.
	/// </summary>
	private Dictionary<string, IReadOnlyList<QuadaDorUser>>? _syncPermissionsForOwnedPageSets;

	private IList<PackageInfoItemGroup>? _packageGroups;

	private bool _showSortOptions;

	private string? _searchPlaceholderText;

	private ImportPackageDescriptionViewModel? _descriptionViewModel;

	private ImportPackageDescriptionViewModel? _syncInfoViewModel;

	private bool _showRetry;

	private string? _retryText;

	/// <summary>
	/// Replaced on each load. The same token is used for the sync-permission lookups and for every
	/// delete call.
	/// </summary>
	protected CancellationTokenSource? _quadaDorCancellationTokenSource;

	public PackageInfoItem? SelectedPackage => _selectedPackage;

	public IList<PackageInfoItemGroup>? PackageGroups
	{
		get
		{
			return _packageGroups;
		}
		private set
		{
			if (!Equals(_packageGroups, value))
			{
				_packageGroups = value;
				RaisePropertyChanged(ImportPackagePickerViewModelPropertyNames.PackageGroups);
			}
		}
	}

	public IMvxCommand SortCommand { get; }

	public PackageItemSortOptionsViewModel SortOptionsViewModel { get; }

	public bool ShowSortOptions
	{
		get
		{
			return _showSortOptions;
		}
		private set
		{
			if (_showSortOptions != value)
			{
				_showSortOptions = value;
				RaisePropertyChanged(ImportPackagePickerViewModelPropertyNames.ShowSortOptions);
			}
		}
	}

	public PackageItemSort Sort
	{
		get
		{
			return _sort;
		}
		set
		{
			if (_sort != value)
			{
				_sort = value;
				RaisePropertyChanged(ImportPackagePickerViewModelPropertyNames.Sort);
				// Reruns the query with the current term. The selection is kept, unlike a search
				// change.
				DoQuery(_searchTerm).FireAndForget(_logger);
			}
		}
	}

	public string? SearchPlaceholderText
	{
		get
		{
			return _searchPlaceholderText;
		}
		private set
		{
			if (!string.Equals(_searchPlaceholderText, value, StringComparison.Ordinal))
			{
				_searchPlaceholderText = value;
				RaisePropertyChanged(ImportPackagePickerViewModelPropertyNames.SearchPlaceholderText);
			}
		}
	}

	public string? SearchTerm
	{
		get
		{
			return _searchTerm;
		}
		set
		{
			if (!string.Equals(_searchTerm, value, StringComparison.Ordinal))
			{
				_searchTerm = value;
				RaisePropertyChanged(ImportPackagePickerViewModelPropertyNames.SearchTerm);
				// Selection is cleared because the selected item may not survive the new filter.
				ClearSelection();
				DoQuery(_searchTerm).FireAndForget(_logger);
			}
		}
	}

	public ImportPackageDescriptionViewModel? DescriptionViewModel
	{
		get
		{
			return _descriptionViewModel;
		}
		private set
		{
			if (!Equals(_descriptionViewModel, value))
			{
				_descriptionViewModel = value;
				RaisePropertyChanged(ImportPackagePickerViewModelPropertyNames.DescriptionViewModel);
			}
		}
	}

	public ImportPackageDescriptionViewModel? SyncInfoViewModel
	{
		get
		{
			return _syncInfoViewModel;
		}
		private set
		{
			if (!Equals(_syncInfoViewModel, value))
			{
				_syncInfoViewModel = value;
				RaisePropertyChanged(ImportPackagePickerViewModelPropertyNames.SyncInfoViewModel);
			}
		}
	}

	public bool ShowRetry
	{
		get
		{
			return _showRetry;
		}
		private set
		{
			if (_showRetry != value)
			{
				_showRetry = value;
				RaisePropertyChanged(ImportPackagePickerViewModelPropertyNames.ShowRetry);
			}
		}
	}

	public IMvxCommand RetryCommand { get; }

	public string? RetryText
	{
		get
		{
			return _retryText;
		}
		private set
		{
			if (!string.Equals(_retryText, value, StringComparison.Ordinal))
			{
				_retryText = value;
				RaisePropertyChanged(ImportPackagePickerViewModelPropertyNames.RetryText);
			}
		}
	}

	public IBritezaImage RetryImage { get; }

	public ImportPackagePickerViewModel(IUser currentUser, string titleKey)
		: base(titleKey, false)
	{
		_currentUser = currentUser;
		ShowBackButton = false;
		_importService = CoreIoc.Provider.Resolve<IPackageImportExportService>();
		IResourceService service = CoreIoc.Provider.Resolve<IResourceService>();
		InfoImage = service.GetImage("info.emf");
		CheckmarkImage = service.GetImage("checkmark_teal.emf");
		_syncImage = service.GetImage("cloud_teal.emf");
		_syncSharedImage = service.GetImage("cloud_shared_teal.emf");
		// The retry icon is mirrored when the layout runs right to left.
		RetryImage = service.GetImage((SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft) ? "retry_white_rtl.emf" : "retry_white.emf");
		_searchThread = new SingleThreadedTaskQueue("PackageSearch");
		SortOptionsViewModel = new PackageItemSortOptionsViewModel(this, "Sort", delegate
		{
			ShowSortOptions = false;
		});
		SortCommand = new MvxCommand(delegate
		{
			ShowSortOptions = true;
		});
		// Retry runs the full reload, which keeps and restores the current selection.
		RetryCommand = new MvxAsyncCommand(RefreshPackages);
		// Not awaited: the constructor returns while the spinner message row is shown.
		InitializePackageInfo();
		Localize();
	}

	/// <summary>
	/// The selection is captured first because InitializePackageInfo clears it. Afterwards the same
	/// Id is looked up case-insensitively in the new list; if that item is gone, nothing stays
	/// selected.
	/// </summary>
	public async Task RefreshPackages()
	{
		PackageInfoItem? selection = _selectedPackage;
		await InitializePackageInfo();
		if (selection != null)
		{
			TrySelect(selection.Id);
		}
	}

	public override void Localize()
	{
		base.Localize();
		SearchPlaceholderText = Strings.SearchPlaceholderText;
		RetryText = Strings.Retry;
		SortOptionsViewModel.Localize();
		// Until the first load has set PackageGroups, only the page texts are localized.
		if (PackageGroups == null)
		{
			return;
		}
		foreach (PackageInfoItemGroup packageGroup in PackageGroups)
		{
			packageGroup.Localize();
		}
	}

	/// <summary>
	/// Message rows (spinner, error, empty) are not selectable, so they can never enable Next.
	/// </summary>
	public void Select(PackageInfoItem packageInfo)
	{
		if (packageInfo is MessagePackageInfoItem)
		{
			return;
		}
		ClearSelection();
		_selectedPackage = packageInfo;
		_selectedPackage.IsSelected = true;
		OnSelectionChanged();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			_quadaDorCancellationTokenSource?.Cancel();
			_quadaDorCancellationTokenSource?.Dispose();
			_quadaDorCancellationTokenSource = null;
			_searchThread?.Dispose();
			_searchThread = null;
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Next is enabled exactly when an item is selected. Subclasses may extend this.
	/// </summary>
	protected virtual void OnSelectionChanged()
	{
		NextEnabled = _selectedPackage != null;
	}

	/// <summary>
	/// The three key methods and the two fetch methods below are virtual, so a subclass can supply
	/// its own texts and data sources.
	/// </summary>
	protected virtual string GetMyZalreRiaPackagesKey()
	{
		return "MyZalreRiaPageBundles";
	}

	protected virtual string GetGatheringMessageKey()
	{
		return "GatheringAvailablePageBundles";
	}

	protected virtual string GetNoPackagesAvailableKey()
	{
		return "NoPageBundlesAvailable";
	}

	protected virtual Task<OperationResult<IReadOnlyList<DownloadablePackageInfo>>> GetPackagesAsync(CancellationToken cancellationToken)
	{
		return _importService.GetDownloadablePageBundlesAsync(cancellationToken);
	}

	protected virtual Task<OperationResult<IReadOnlyList<ShareRequest>>> GetShareRequestsAsync(CancellationToken cancellationToken)
	{
		return _importService.GetShareRequestsAsync(ImportExportType.PageSet, cancellationToken);
	}

	/// <summary>
	/// On each path, the previous selection and master list are dropped and the spinner row is
	/// shown first. If the package fetch fails, share requests are never requested and only Retry
	/// is offered.
	/// </summary>
	private async Task InitializePackageInfo()
	{
		ClearSelection();
		_allPackageItems = null;
		ShowRetry = false;
		ShowMessageItem(GetGatheringMessageKey(), showSpinner: true);
		_quadaDorCancellationTokenSource = new CancellationTokenSource();
		OperationResult<IReadOnlyList<DownloadablePackageInfo>> getPackagesResult = await GetPackagesAsync(_quadaDorCancellationTokenSource.Token);
		if (!getPackagesResult.Success)
		{
			ShowRetry = true;
			ShowMessageItem(getPackagesResult.Error.ErrorMessageKey, showSpinner: false);
			return;
		}
		// This call is reached only after packages loaded, and it reuses the same token.
		OperationResult<IReadOnlyList<ShareRequest>> getShareRequestsResult = await GetShareRequestsAsync(_quadaDorCancellationTokenSource.Token);
		if (!getShareRequestsResult.Success)
		{
			ShowRetry = true;
			ShowMessageItem(getShareRequestsResult.Error.ErrorMessageKey, showSpinner: false);
		}
		else if (getPackagesResult.Value.Count == 0 && getShareRequestsResult.Value.Count == 0)
		{
			// The empty message shows only when both sources returned nothing. A share-request
			// failure takes the branch above, even if packages exist.
			ShowMessageItem(GetNoPackagesAvailableKey(), showSpinner: false);
		}
		else
		{
			_allPackageItems = new List<PackageInfoItem>();
			QuadaDorApi quadaDorApi = CoreIoc.Provider.Resolve<QuadaDorApi>();
			// The cache is filled before items are created and grouped, so GetSyncImage and
			// GetSyncInfoText find it ready when the groups appear.
			await BuildSyncPermissionsCache(getPackagesResult.Value, quadaDorApi);
			foreach (DownloadablePackageInfo value in getPackagesResult.Value)
			{
				_allPackageItems.Add(new PackageInfoItem(value, this));
			}
			foreach (ShareRequest value2 in getShareRequestsResult.Value)
			{
				_allPackageItems.Add(new PackageInfoItem(value2, this));
			}
			// Groups are built from all items with the current sort. The search filter is applied
			// only by DoQuery.
			PackageGroups = GetPackageGroups(_allPackageItems, _sort);
		}
	}

	private void ClearSelection()
	{
		if (_selectedPackage != null)
		{
			_selectedPackage.IsSelected = false;
			_selectedPackage = null;
		}
		OnSelectionChanged();
	}

	/// <summary>
	/// Debounce. After 250 ms the query quits if SearchTerm has changed in the meantime. For
	/// example, typing "a" and then "ab" quickly: the "a" query sees "ab" and stops, so only "ab"
	/// regroups. It also quits before loading finishes or after disposal.
	/// </summary>
	private async Task DoQuery(string searchTerm)
	{
		if (_allPackageItems == null)
		{
			return;
		}
		await Task.Delay(250);
		if (_searchThread == null || searchTerm != SearchTerm)
		{
			return;
		}
		if (string.IsNullOrEmpty(searchTerm))
		{
			// An empty or null term restores every item, still sorted by the current sort.
			IList<PackageInfoItemGroup> groups = await _searchThread.Run(() => GetPackageGroups(_allPackageItems, _sort));
			InvokeOnMainThread(delegate
			{
				PackageGroups = groups;
			}, true);
		}
		else
		{
			// An item matches if its name, sharer or user description contains the term, ignoring
			// case in the current culture. Null fields never match.
			IList<PackageInfoItemGroup> groups = await _searchThread.Run(() => GetPackageGroups(from p in _allPackageItems
				where CaseInsensitiveContains(p.Name, searchTerm) || CaseInsensitiveContains(p.SharedBy, searchTerm) || CaseInsensitiveContains(p.UserDescription, searchTerm)
				select p, _sort));
			InvokeOnMainThread(delegate
			{
				PackageGroups = groups;
			}, true);
		}
	}

	/// <summary>
	/// Replaces all groups with one untitled group holding a single message row.
	/// </summary>
	private void ShowMessageItem(string messageKey, bool showSpinner)
	{
		PackageGroups = new List<PackageInfoItemGroup>
		{
			new PackageInfoItemGroup(null, new[] { new MessagePackageInfoItem(messageKey, showSpinner, this) })
		};
	}

	/// <summary>
	/// Removes the item from the master list and from every group. When a group becomes empty, it
	/// is removed and the index is not advanced, so the next group is checked at the same position.
	/// </summary>
	private void RemovePackage(PackageInfoItem packageInfo)
	{
		_allPackageItems.Remove(packageInfo);
		bool groupRemoved = false;
		int groupIndex = 0;
		while (groupIndex < PackageGroups.Count)
		{
			PackageInfoItemGroup packageInfoItemGroup = PackageGroups[groupIndex];
			packageInfoItemGroup.Remove(packageInfo);
			if (packageInfoItemGroup.Count == 0)
			{
				PackageGroups.RemoveAt(groupIndex);
				groupRemoved = true;
			}
			else
			{
				groupIndex++;
			}
		}
		if (groupRemoved)
		{
			// If the last item was removed, the empty-list message replaces the groups.
			if (_allPackageItems.Count == 0)
			{
				ShowMessageItem(GetNoPackagesAvailableKey(), showSpinner: false);
			}
			RaisePropertyChanged(nameof(PackageGroups));
		}
	}

	/// <summary>
	/// An item counts as owned when it is not a share request and has no sharer; everything else is
	/// shared. The shared group comes first. For example, one share request plus one owned package
	/// gives two groups: "SharedWithMe", then the owned key. Null input gives null, and no matching
	/// items gives an empty list.
	/// </summary>
	private IList<PackageInfoItemGroup>? GetPackageGroups(IEnumerable<PackageInfoItem>? packages, PackageItemSort sort)
	{
		if (packages == null)
		{
			return null;
		}
		List<PackageInfoItem> list = packages.ToList();
		List<PackageInfoItem> ownedPackages = SortPackages(list.Where((PackageInfoItem x) => !x.IsShareRequest && string.IsNullOrEmpty(x.SharedBy)), sort);
		// Except also removes duplicate entries from the shared side.
		List<PackageInfoItem> sharedPackages = SortPackages(list.Except(ownedPackages), sort);
		List<PackageInfoItemGroup> groups = new List<PackageInfoItemGroup>(2);
		if (sharedPackages.Any())
		{
			groups.Add(new PackageInfoItemGroup("SharedWithMe", sharedPackages));
		}
		if (ownedPackages.Any())
		{
			groups.Add(new PackageInfoItemGroup(GetMyZalreRiaPackagesKey(), ownedPackages));
		}
		return groups;
	}

	/// <summary>
	/// Date sorts newest first with ties by name. Name sorts A to Z with ties newest first.
	/// SharedBy orders by the display text with ties newest first. Any other value keeps the input
	/// order.
	/// </summary>
	private static List<PackageInfoItem>? SortPackages(IEnumerable<PackageInfoItem>? packages, PackageItemSort sort)
	{
		if (packages == null)
		{
			return null;
		}
		switch (sort)
		{
		case PackageItemSort.Date:
			return packages.OrderByDescending((PackageInfoItem p) => p.DateCreated).ThenBy((PackageInfoItem p) => p.Name).ToList();
		case PackageItemSort.Name:
			return packages.OrderBy((PackageInfoItem p) => p.Name).ThenByDescending((PackageInfoItem p) => p.DateCreated).ToList();
		case PackageItemSort.SharedBy:
			return packages.OrderBy((PackageInfoItem p) => p.SharedByText).ThenByDescending((PackageInfoItem p) => p.DateCreated).ToList();
		default:
			return packages.ToList();
		}
	}

	/// <summary>
	/// Looks up one owned package at a time, skipping packages without a document id. Failed
	/// lookups are ignored, and empty results are not stored, so a key being present means at least
	/// one user.
	/// </summary>
	private async Task BuildSyncPermissionsCache(IEnumerable<DownloadablePackageInfo> packages, QuadaDorApi quadaDorApi)
	{
		_syncPermissionsForOwnedPageSets = new Dictionary<string, IReadOnlyList<QuadaDorUser>>();
		foreach (DownloadablePackageInfo package in packages)
		{
			if (!package.IsOwner || package.UserDocumentId == null)
			{
				continue;
			}
			OperationResult<IReadOnlyList<QuadaDorUser>> syncPermissionsResult = await QuadaDor.TryOperation(() => quadaDorApi.GetSyncPermissionsAsync(package.UserDocumentId, _quadaDorCancellationTokenSource.Token));
			if (syncPermissionsResult.Success)
			{
				IReadOnlyList<QuadaDorUser> value = syncPermissionsResult.Value;
				if (value != null && value.Count > 0)
				{
					_syncPermissionsForOwnedPageSets[package.UserDocumentId] = syncPermissionsResult.Value;
				}
			}
		}
	}

	private void TrySelect(string id)
	{
		PackageInfoItem packageInfoItem = _allPackageItems?.FirstOrDefault((PackageInfoItem package) => string.Equals(package.Id, id, StringComparison.OrdinalIgnoreCase));
		if (packageInfoItem != null)
		{
			Select(packageInfoItem);
		}
	}

	/// <summary>
	/// A null text makes the comparison null &gt;= 0, which is false, so a null field never
	/// matches.
	/// </summary>
	private static bool CaseInsensitiveContains(string? text, string match)
	{
		return text?.IndexOf(match, StringComparison.CurrentCultureIgnoreCase) >= 0;
	}

	public IBritezaImage InfoImage { get; }

	public IBritezaImage CheckmarkImage { get; }

	/// <summary>
	/// The shared cloud icon appears for synced items the user does not own, and for items whose Id
	/// has an entry in the permissions cache. All others get the plain cloud icon.
	/// </summary>
	public IBritezaImage GetSyncImage(PackageInfoItem packageInfoItem)
	{
		if (packageInfoItem.SyncEnabled && !packageInfoItem.IsSyncOwner)
		{
			return _syncSharedImage;
		}
		if (_syncPermissionsForOwnedPageSets.ContainsKey(packageInfoItem.Id))
		{
			return _syncSharedImage;
		}
		return _syncImage;
	}

	public void RequestShowSyncInfo(PackageInfoItem packageInfoItem)
	{
		// The close delegate sets the property back to null, which is how the pop-up is dismissed.
		SyncInfoViewModel = new ImportPackageDescriptionViewModel(packageInfoItem, packageInfoItem.SyncInfoText, delegate
		{
			SyncInfoViewModel = null;
		});
	}

	public void RequestShowInfo(PackageInfoItem packageInfoItem)
	{
		DescriptionViewModel = new ImportPackageDescriptionViewModel(packageInfoItem, delegate
		{
			DescriptionViewModel = null;
		});
	}

	/// <summary>
	/// The selection is cleared first so Next cannot stay enabled for a deleted item. The action
	/// depends on the item: share requests are declined, synced items the user does not own stop
	/// syncing for the user's address, owned synced sets are deleted from sync, and anything else
	/// is deleted as a package.
	/// </summary>
	public async Task RequestDeleteAsync(PackageInfoItem packageInfoItem)
	{
		if (_selectedPackage == packageInfoItem)
		{
			ClearSelection();
		}
		BritezaError error;
		if (packageInfoItem.IsShareRequest)
		{
			error = await _importService.DeclineShareRequestAsync(packageInfoItem.ShareRequestId, _quadaDorCancellationTokenSource.Token);
			// A share request that is already invalid is treated as declined, so its row is still
			// removed.
			if (error?.TranslatedException is InvalidShareRequestException)
			{
				error = null;
			}
		}
		else if (packageInfoItem.SyncEnabled && !packageInfoItem.IsSyncOwner)
		{
			error = await _importService.RemoveSyncPermissions(packageInfoItem.Id, _currentUser.Settings.MyTbdEmailAddress, _quadaDorCancellationTokenSource.Token);
		}
		else if (packageInfoItem.SyncEnabled && packageInfoItem.IsSyncOwner)
		{
			error = await _importService.DeleteSyncPageSetAsync(packageInfoItem.Id, _quadaDorCancellationTokenSource.Token);
		}
		else
		{
			error = await _importService.DeletePackageAsync(packageInfoItem.Id, _quadaDorCancellationTokenSource.Token);
		}
		if (error == null)
		{
			RemovePackage(packageInfoItem);
		}
		else
		{
			// On any error the whole list is reloaded, not awaited, so the view matches the server
			// again.
			RefreshPackages().FireAndForget(_logger);
		}
	}

	/// <summary>
	/// Follows the same branch order as RequestDeleteAsync. Owned synced sets and plain packages
	/// both show the generic delete text.
	/// </summary>
	public string GetDeleteText(PackageInfoItem packageInfoItem)
	{
		if (packageInfoItem.IsShareRequest)
		{
			return Strings.Decline;
		}
		if (packageInfoItem.SyncEnabled && !packageInfoItem.IsSyncOwner)
		{
			return Strings.StopSyncing;
		}
		return Strings.GenericDelete;
	}

	/// <summary>
	/// Returns null for items that are not synced. An owner with cached users gets their emails
	/// joined with ", " in the share format. An owner without cached users gets the plain owner
	/// text. A non-owner gets the sharer in the download format.
	/// </summary>
	public string? GetSyncInfoText(PackageInfoItem packageInfoItem)
	{
		if (!packageInfoItem.SyncEnabled)
		{
			return null;
		}
		string result;
		if (packageInfoItem.IsSyncOwner)
		{
			if (_syncPermissionsForOwnedPageSets.TryGetValue(packageInfoItem.Id, out var users))
			{
				string emails = string.Join(", ", users.Select((QuadaDorUser x) => x.Email));
				result = string.Format(Strings.PageSetSyncOwnerShareInfoFormat, emails);
			}
			else
			{
				result = Strings.PageSetSyncOwnerInfo;
			}
		}
		else
		{
			result = string.Format(Strings.PageSetSyncNonOwnerDownloadShareInfoFormat, packageInfoItem.SharedBy);
		}
		return result;
	}
}
