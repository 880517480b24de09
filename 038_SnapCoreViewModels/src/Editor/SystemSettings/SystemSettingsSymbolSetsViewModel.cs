/*
 * Backs a settings page with three symbol-set sections: a safe-search toggle, the installed sets
 * in the user's preferred order, and sets that can be fetched from the web API. The constructor
 * fills the first two synchronously from the symbol and user services and fills the third
 * asynchronously on a single-threaded query queue. Until that fetch completes, the third section
 * shows a placeholder message. Symbol-service install and uninstall events then move items between
 * the installed and downloadable sections under a shared lock. Reordering the installed section is
 * written back to the user's preferred library order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Editor.Symbols;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Editor.SystemSettings
{
    public class SystemSettingsSymbolSetsViewModel : SnapViewModelBase, IEditorViewModel
    {
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<SystemSettingsSymbolSetsViewModel>>();
        /// <summary>
        /// Guards every add, remove and insert on the category collections, because service events,
        /// queued web work and main-thread callbacks can all touch them.
        /// </summary>
        private readonly object _collectionLock = new();
        private readonly IWebConnectionStatusService _connectionService = CoreIoc.Provider.Resolve<IWebConnectionStatusService>();
        private readonly ISymbolService _symbolService = CoreIoc.Provider.Resolve<ISymbolService>();
        private readonly IUserService _userService = CoreIoc.Provider.Resolve<IUserService>();
        /// <summary>
        /// Fixed layout: index 0 holds search settings, index 1 the installed sets and index 2 the
        /// downloadable sets. The properties below read these slots by index.
        /// </summary>
        private readonly SymbolSetCategory[] _categories;
        /// <summary>
        /// Mirrors the installed category as library properties; its CollectionChanged event is
        /// what persists a new installed order.
        /// </summary>
        private ObservableSynchronizedCollection<SymbolSetProperties, SymbolSetPickerItemInfoBase> _installedSymbolSetProperties;
        /// <summary>
        /// Holds the list from the last successful web fetch, or empty; an uninstalled set can
        /// reappear as downloadable only if it is in this list.
        /// </summary>
        private IEnumerable<DownloadableSymbolSetInfo> _downloadableSymbolSets = Enumerable.Empty<DownloadableSymbolSetInfo>();
        /// <summary>
        /// Recreated on each population run so that starting a new fetch cancels the previous one.
        /// </summary>
        private CancellationTokenSource? _populateDownloadCts;
        /// <summary>
        /// Runs web queries one at a time so that overlapping population runs cannot interleave
        /// their repopulation of the downloadable category.
        /// </summary>
        private SingleThreadedTaskQueue? _webQueryThread;

        public SystemSettingsSymbolSetsViewModel(IPageSetEditor editor)
        {
            Editor = editor;
            _webQueryThread = new SingleThreadedTaskQueue(name: "SymbolSetQuery");
            _populateDownloadCts = new CancellationTokenSource();
            // Subscriptions are removed in Dispose(bool); the handlers marshal their work to the
            // main thread.
            _symbolService.SymbolSetInstalled += OnSymbolSetInstalled;
            _symbolService.CompositeSymbolSetInstalled += OnCompositeSymbolSetInstalled;
            _symbolService.SymbolSetUninstalled += OnSymbolSetUninstalled;

            _categories =
            [
                new SymbolSetCategory("SearchSettingsHeader"),
                new SymbolSetCategory("SymbolSetsInstalledHeader"),
                new SymbolSetCategory("SymbolSetsDownloadableHeader")
            ];

            // Order matters: headers are localized before the downloadable category is built,
            // because that category takes SectionHeaderDownloadableSets as its header.
            Localize();
            PopulateSafeSearchCategory();
            PopulateInstalledCategory();
            // Puts the placeholder message in slot 2 before the asynchronous fetch starts; the
            // fetch replaces it with the real list or an error message.
            InitDownloadableCategory();
            // Not awaited, so construction returns at once; failures are logged through the
            // logger.
            PopulateDownloadableCategory().FireAndForget(_logger);
        }

        private string _sectionHeaderSearchSettings;
        public string SectionHeaderSearchSettings
        {
            get => _sectionHeaderSearchSettings;
            private set
            {
                // Every localized text property below uses ordinal equality so that an unchanged
                // string raises no PropertyChanged, for example when Localize runs again with the
                // same culture.
                if (string.Equals(_sectionHeaderSearchSettings, value, StringComparison.Ordinal))
                {
                    return;
                }
                _sectionHeaderSearchSettings = value;
                RaisePropertyChanged(nameof(SectionHeaderSearchSettings));
            }
        }

        private string _sectionHeaderInstalledSets;
        public string SectionHeaderInstalledSets
        {
            get => _sectionHeaderInstalledSets;
            private set
            {
                if (string.Equals(_sectionHeaderInstalledSets, value, StringComparison.Ordinal))
                {
                    return;
                }
                _sectionHeaderInstalledSets = value;
                RaisePropertyChanged(nameof(SectionHeaderInstalledSets));
            }
        }

        private string _sectionHeaderDownloadableSets;
        public string SectionHeaderDownloadableSets
        {
            get => _sectionHeaderDownloadableSets;
            private set
            {
                if (string.Equals(_sectionHeaderDownloadableSets, value, StringComparison.Ordinal))
                {
                    return;
                }
                _sectionHeaderDownloadableSets = value;
                RaisePropertyChanged(nameof(SectionHeaderDownloadableSets));
            }
        }

        private string _searchSettingsSafeSearchLabel;
        public string SearchSettingsSafeSearchLabel
        {
            get => _searchSettingsSafeSearchLabel;
            private set
            {
                if (string.Equals(_searchSettingsSafeSearchLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _searchSettingsSafeSearchLabel = value;
                RaisePropertyChanged(nameof(SearchSettingsSafeSearchLabel));
            }
        }

        private string _searchSettingsSafeSearchDescription;
        public string SearchSettingsSafeSearchDescription
        {
            get => _searchSettingsSafeSearchDescription;
            private set
            {
                if (string.Equals(_searchSettingsSafeSearchDescription, value, StringComparison.Ordinal))
                {
                    return;
                }
                _searchSettingsSafeSearchDescription = value;
                RaisePropertyChanged(nameof(SearchSettingsSafeSearchDescription));
            }
        }

        private string _deleteLabel;
        public string DeleteLabel
        {
            get => _deleteLabel;
            private set
            {
                if (string.Equals(_deleteLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _deleteLabel = value;
                RaisePropertyChanged(nameof(DeleteLabel));
            }
        }

        public bool SearchSettingsSafeSearchOn
        {
            // Reads false when there is no user service, current user or settings object.
            get => _userService?.CurrentUser?.Settings?.SafeSearch ?? default;
            set
            {
                if (SearchSettingsSafeSearchOn == value)
                {
                    return;
                }

                // With no settings object the value is not stored, yet the change is still raised;
                // the getter then reads back false.
                if (_userService?.CurrentUser?.Settings is not null)
                {
                    _userService.CurrentUser.Settings.SafeSearch = value;
                    // Persists immediately, so each toggle writes the user's settings.
                    _userService.CurrentUser.Settings.Save(true);
                }

                RaisePropertyChanged(nameof(SearchSettingsSafeSearchOn));
            }
        }

        public IEnumerable<SymbolSetCategory> Categories => _categories;

        /// <summary>
        /// No setter: the installed category object stays the same for the view model's lifetime
        /// and is only cleared and refilled.
        /// </summary>
        public SymbolSetCategory InstalledSymbolSetPickerItems => _categories[1];

        public SymbolSetCategory DownloadableSymbolSetPickerItems
        {
            get => _categories[2];
            set
            {
                if (Equals(DownloadableSymbolSetPickerItems, value))
                {
                    return;
                }

                // Replaces the array slot itself, so Categories also exposes the new object;
                // InitDownloadableCategory relies on this.
                _categories[2] = value;
                RaisePropertyChanged(nameof(DownloadableSymbolSetPickerItems));
            }
        }

        /// <inheritdoc cref="IDisposable.Dispose"/>
        public void Dispose()
        {
            // The finalizer is suppressed because all cleanup happens on this explicit path.
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc />
        public void Localize()
        {
            DeleteLabel = Strings.GenericDelete;
            SectionHeaderSearchSettings = Strings.SearchSettingsHeader;
            SectionHeaderInstalledSets = Strings.SymbolSetsInstalledHeader;
            SectionHeaderDownloadableSets = Strings.SymbolSetsDownloadableHeader;
            SearchSettingsSafeSearchLabel = Strings.SafeSearchLabel;
            SearchSettingsSafeSearchDescription = Strings.SafeSearchDescription;
        }

        private IPageSetEditor _editor;

        public IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                if (Equals(_editor, value))
                {
                    return;
                }
                _editor = value;
                RaisePropertyChanged(nameof(Editor));
            }
        }

        /// <summary>
        /// Fires the task that updates the installed country symbol sets and downloads the remaining ones, one at a time.
        /// </summary>
        public void OnDownloadAllSymbolSet(DownloadableSymbolSetPickerItemInfo downloadableSymbolSetPickerItemInfo)
        {
            if (downloadableSymbolSetPickerItemInfo is DownloadableAllSymbolSetPickerItemInfo itemInfo)
            {
                // Only the "all" item subtype triggers the batch flow; any other item passed here
                // is ignored. The task is not awaited, and its failures are logged.
                OnDownloadableAllSymbolSetPickerItemInfo(itemInfo).FireAndForget(_logger);
            }
        }

        /// <summary>
        /// Disposes of native resources before this instance is released
        /// </summary>
        /// <param name="disposing">TRUE to free managed code in addition to native</param>
        protected void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }
            // Unhooks the symbol-service handlers first so that no install event can touch the
            // categories while they are being disposed.
            _symbolService.SymbolSetInstalled -= OnSymbolSetInstalled;
            _symbolService.CompositeSymbolSetInstalled -= OnCompositeSymbolSetInstalled;
            _symbolService.SymbolSetUninstalled -= OnSymbolSetUninstalled;

            _webQueryThread?.Dispose();
            _webQueryThread = null;
            _populateDownloadCts?.Dispose();
            _populateDownloadCts = null;
            if (_installedSymbolSetProperties is not null)
            {
                _installedSymbolSetProperties.CollectionChanged -= InstalledSymbolSetPropertiesOnCollectionChanged;
            }
            // Disposing the categories also releases the picker items they hold at this point.
            InstalledSymbolSetPickerItems?.Dispose();
            DownloadableSymbolSetPickerItems?.Dispose();
        }

        private void PopulateSafeSearchCategory()
        {
            // The safe-search section holds only this message item; the toggle itself is bound to
            // SearchSettingsSafeSearchOn.
            _categories[0].Add(new MessagePickerItemInfo("SafeSearchDescription", false));
        }

        /// <summary>
        /// Request the downloadable symbol sets from our reference the <see cref="Common.QuadaDorApi" />
        /// and populate the downloadable category.
        /// If the request fails, we listen for the web connection to come back and try again.
        /// </summary>
        private async Task PopulateDownloadableCategory()
        {
            // Cancelling the previous source signals its token to any fetch still queued or
            // running, and that fetch then skips its result check.
            _populateDownloadCts?.Cancel();
            _populateDownloadCts?.Dispose();
            _populateDownloadCts = new CancellationTokenSource();
            try
            {
                var ct = _populateDownloadCts.Token;
                // The double await is needed because Run yields a task that wraps the async
                // lambda's own task: the first await waits for the queue, the second for the
                // lambda.
                await await _webQueryThread!.Run(async () =>
                {
                    var installedSymbolSetPickerItems = GetPickerItemsForInstalledSymbolSets(_symbolService);
                    // fetches the symbol sets from the network; on failure a category holding the error message is returned.
                    var symbolSetCategory = await GetDownloadableSymbolSetCategory(installedSymbolSetPickerItems, ct);

                    // Skips the UI update when a newer run has cancelled this one, or when the
                    // fetched items compare equal, element by element, to what is already shown.
                    if (ct.IsCancellationRequested || symbolSetCategory.SequenceEqual(DownloadableSymbolSetPickerItems))
                    {
                        return;
                    }

                    // The items of the freshly built category are moved into the live downloadable
                    // category, so bound views keep the same collection instance.
                    RepopulateCategory(DownloadableSymbolSetPickerItems, symbolSetCategory);
                }, ct);
            }
            catch (TaskCanceledException)
            {
                // Cancellation and all other failures are logged here and not rethrown, so callers
                // that await this method never see them.
                _logger.LogInformation("Download symbol sets was cancelled");
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Populating downloadable symbol sets failed.");
            }
        }

        private void PopulateInstalledCategory()
        {
            var pickerItems = GetPickerItemsForInstalledSymbolSets(_symbolService);
            var symbolSetCategory = GetInstalledSymbolSetCategory(pickerItems, _symbolService, _userService);
            RepopulateCategory(InstalledSymbolSetPickerItems, symbolSetCategory);
            // Maps each picker item to its library properties; items that are not installed-set
            // items map to null.
            _installedSymbolSetProperties = new ObservableSynchronizedCollection<SymbolSetProperties, SymbolSetPickerItemInfoBase>(
                pickerItem => (pickerItem as InstalledSymbolSetPickerItemInfo)?.LibraryProperties);

            // SetSource must run after RepopulateCategory so the mirror starts from the ordered
            // items, and the handler is attached last so the initial fill does not write the order
            // back.
            _installedSymbolSetProperties.SetSource(InstalledSymbolSetPickerItems);
            _installedSymbolSetProperties.CollectionChanged += InstalledSymbolSetPropertiesOnCollectionChanged;
        }

        private void RepopulateCategory(SymbolSetCategory targetCategory, SymbolSetCategory sourceCategory)
        {
            // The whole swap runs on the main thread under the collection lock, so bound views
            // never see a half-filled category.
            InvokeOnMainThread(() =>
            {
                lock (_collectionLock)
                {
                    // Iterates a snapshot because removing from the category while enumerating it
                    // directly would throw. Each removed item is disposed, so callers must not
                    // reuse old items.
                    foreach (var pickerItemInfo in targetCategory.ToList())
                    {
                        targetCategory.Remove(pickerItemInfo);
                        pickerItemInfo.Dispose();
                    }

                    foreach (var symbolSetPickerItemInfoBase in sourceCategory)
                    {
                        targetCategory.Add(symbolSetPickerItemInfoBase);
                    }
                }

                // Copying the header localizer lets an error or success category supply its own
                // header to the live category.
                targetCategory.HeaderTextLocalizer = sourceCategory.HeaderTextLocalizer;
            });
        }

        private static SymbolSetCategory GetInstalledSymbolSetCategory(
            IReadOnlyList<SymbolSetPickerItemInfoBase> installedLibraryInfos,
            ISymbolService symbolService,
            IUserService userService)
        {
            var installedSymbolSetCategory = new SymbolSetCategory("SymbolSetsInstalledHeader", installedLibraryInfos);
            // Items are sorted by their index in the user's ordered set list. FindIndex gives -1
            // for a set missing from that list, so such sets sort first, and OrderBy is stable.
            // Example: order [B, A] and items [A, C, B] give indices 1, -1, 0, so the result is C,
            // B, A.
            var symbolSetOrder = SymbolSetHelper.GetOrderedSymbolSetsForCurrentUser(symbolService, userService.CurrentUser).ToList();
            var orderedItems = installedLibraryInfos.OrderBy(item => symbolSetOrder.FindIndex(ss => ss.Guid == item.Guid));

            return new SymbolSetCategory("SymbolSetsInstalledHeader", orderedItems);
        }

        private static IReadOnlyList<SymbolSetPickerItemInfoBase> GetPickerItemsForInstalledSymbolSets(ISymbolService symbolService)
        {
            // Builds a fresh picker item for every installed library on each call;
            // PopulateDownloadableCategory uses these only as a lookup and never shows them.
            var installedSymbolSetPickerItems = symbolService.LibrariesInstalled()
                .Select(lib => new InstalledSymbolSetPickerItemInfo(lib))
                .ToList();

            return installedSymbolSetPickerItems;
        }

        private async Task<SymbolSetCategory> GetDownloadableSymbolSetCategory(IReadOnlyList<SymbolSetPickerItemInfoBase> installedLibs, CancellationToken ct)
        {
            // The downloader manager is used only to find installs already in progress, so a
            // reopened page can resume showing their progress.
            var manager = CoreIoc.Provider.Resolve<IDownloaderFactoryService>().Create<DownloadableSymbolSetInfo>();
            var result = await Core.Common.QuadaDor.TryOperation(() => CoreIoc.Provider.Resolve<QuadaDorApi>().GetSymbolSetsAsync(ct));
            if (result.Success)
            {
                var downloadableSetInfoList = new List<DownloadableSymbolSetPickerItemInfo>();
                // A null value from a successful call counts as an empty list. The list is kept
                // for TryAddToDownloadCollection.
                _downloadableSymbolSets = result.Value ?? Enumerable.Empty<DownloadableSymbolSetInfo>();
                foreach (var newSet in _downloadableSymbolSets)
                {
                    switch (newSet?.Guid)
                    {
                        case null:
                            continue;
                        // Case for symbol sets that have already been installed.
                        case not null when (installedLibs.FirstOrDefault(set => newSet.Guid.Equals(set.Guid)) is InstalledSymbolSetPickerItemInfo installedLib):
                            // An update is offered only when both version strings parse and the
                            // new one is strictly greater. For example, a new "2.1" against an
                            // installed "2.0.5" compares greater on the minor part, while "1.0"
                            // against "1.0" gives 0 and the set is skipped.
                            if (!Version.TryParse(newSet.Version, out var newVersion)
                                || !Version.TryParse(installedLib.LibraryProperties.Version, out var installedVersion)
                                || newVersion.CompareTo(installedVersion) <= 0) continue;

                            // The flag goes on the matching item in the live installed category,
                            // not on the lookup item from installedLibs, because only the live
                            // item is bound to the view.
                            var installedItem = InstalledSymbolSetPickerItems.FirstOrDefault(itemInfo => itemInfo.Guid == installedLib.Guid) as InstalledSymbolSetPickerItemInfo;
                            if (installedItem is not null)
                            {
                                InvokeOnMainThread(() => installedItem.DownloadItemInfo = newSet);
                            }
                            continue;
                        default:
                            // Building from the in-progress token, when there is one, lets the new
                            // item reflect a download that is already running.
                            var inProgressInstall = manager.GetInstallsInProgress()?.FirstOrDefault(token => token.ItemInfo.Equals(newSet));
                            DownloadableSymbolSetPickerItemInfo downloadItemInfo;
                            // The set with this name key becomes the "all" item, whose download
                            // callback starts the batch flow in
                            // OnDownloadableAllSymbolSetPickerItemInfo.
                            if (SymbolSetNameMapper.GetDisplayNameKey(newSet.Guid).Equals("PCSCountriesAll_NameKey"))
                            {
                                downloadItemInfo = inProgressInstall == null
                                    ? new DownloadableAllSymbolSetPickerItemInfo(newSet, OnDownloadAllSymbolSet)
                                    : new DownloadableAllSymbolSetPickerItemInfo(inProgressInstall, OnDownloadAllSymbolSet);
                            }
                            else
                            {
                                downloadItemInfo = inProgressInstall == null
                                    ? new DownloadableSymbolSetPickerItemInfo(newSet)
                                    : new DownloadableSymbolSetPickerItemInfo(inProgressInstall);
                            }
                            downloadableSetInfoList.Add(downloadItemInfo);
                            break;
                    }
                }
                // Sorting by display name here keeps the order that FindInsertionIndex later
                // assumes when it inserts items one at a time.
                downloadableSetInfoList = downloadableSetInfoList.OrderBy(item => item.DisplayName).ToList();
                return new SymbolSetCategory(SectionHeaderDownloadableSets, downloadableSetInfoList);
            }

            // On failure the category holds a single message item built from the error's message
            // key.
            var errorCategory = new SymbolSetCategory(SectionHeaderDownloadableSets, new List<MessagePickerItemInfo> { new(result.Error.ErrorMessageKey, false) });
            // A cancelled run does not register for reconnection, because a newer run is already
            // responsible for the category.
            if (ct.IsCancellationRequested)
            {
                return errorCategory;
            }
            // When errors happen because of connection issues, or timeout, listen for connection status to
            // restore in order to reset the UI state.
            _connectionService.StatusChanged += OnWebConnectionStatusChanged;
            return errorCategory;
        }

        private void InitDownloadableCategory()
        {
            InvokeOnMainThread(() =>
            {
                // The true flag on this message item differs from the false used for the other
                // message items; this item is replaced once the fetch completes.
                DownloadableSymbolSetPickerItems = new SymbolSetCategory(SectionHeaderDownloadableSets, new List<MessagePickerItemInfo> { new("GatheringAvailableSymbolSets", true) });
            });
        }

        private void OnSymbolSetUninstalled(ISymbolService symbolService, SymbolSetProperties symbolSetProperties)
        {
            InvokeOnMainThread(() =>
            {
                // An uninstalled set leaves the installed list and returns to the downloadable
                // list, but only if the last fetch offered it.
                RemoveFromCollection(symbolSetProperties.Guid, InstalledSymbolSetPickerItems);
                TryAddToDownloadCollection(symbolSetProperties.Guid);
            });
        }

        private void OnSymbolSetInstalled(ISymbolService symbolService, SymbolSetProperties symbolSetProperties)
        {
            InvokeOnMainThread(() =>
            {
                // A set is added to the installed list only when it was listed as downloadable. An
                // install of a set that was never shown there, such as an update of an installed
                // set, adds nothing.
                if (!RemoveFromCollection(symbolSetProperties.Guid, DownloadableSymbolSetPickerItems))
                {
                    return;
                }
                lock (_collectionLock)
                {
                    // This addition changes the mirrored collection, which writes the new
                    // installed order to the user's settings.
                    InstalledSymbolSetPickerItems.Add(new InstalledSymbolSetPickerItemInfo(symbolSetProperties));
                }
            });
        }

        private void OnCompositeSymbolSetInstalled(ISymbolService symbolService, List<SymbolSetProperties> symbolSets)
        {
            // Each set in a composite install is handled as a separate install, in list order.
            foreach (var symbolSetProperties in symbolSets)
            {
                OnSymbolSetInstalled(symbolService, symbolSetProperties);
            }
        }

        private async void OnWebConnectionStatusChanged(IWebConnectionStatusService sender, bool webConnectionAvailable)
        {
            // Reports of a lost connection are ignored; the handler acts only on the first report
            // that the connection is available.
            if (!webConnectionAvailable)
            {
                return;
            }
            _connectionService.StatusChanged -= OnWebConnectionStatusChanged;
            // The awaited method logs its own failures, so this async void handler gets no
            // exception from the fetch itself.
            await PopulateDownloadableCategory();
        }

        private void InstalledSymbolSetPropertiesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Stores the Guids of every item in the installed category in their current order.
            // Nothing is saved here; the value is only assigned to the settings object.
            _userService.CurrentUser.Settings.PreferredLibraryOrder = InstalledSymbolSetPickerItems.Select(i => i.Guid).ToList();
        }

        private bool RemoveFromCollection(Guid symbolSetId, ObservableCollection<SymbolSetPickerItemInfoBase> collection)
        {
            lock (_collectionLock)
            {
                // Only the first item with a matching Guid is removed, and it is disposed. The
                // method returns false when no item matches, and callers use that result.
                var itemInfoBase = collection.FirstOrDefault(item => item.Guid == symbolSetId);
                if (itemInfoBase is null)
                {
                    return false;
                }
                collection.Remove(itemInfoBase);
                itemInfoBase.Dispose();
            }
            return true;
        }

        private void TryAddToDownloadCollection(Guid guidForLibToAdd, IInstallToken? inProgressToken = null)
        {
            lock (_collectionLock)
            {
                // Looks the set up in the last fetched list, not in the service, so nothing is
                // added while that list is empty or the set is missing from it.
                var libToAdd = _downloadableSymbolSets.FirstOrDefault(info => info.Guid == guidForLibToAdd);
                if (libToAdd is null)
                {
                    return;
                }
                var item = inProgressToken is null
                    ? new DownloadableSymbolSetPickerItemInfo(libToAdd)
                    : new DownloadableSymbolSetPickerItemInfo(inProgressToken);
                // FindInsertionIndex is called while the lock is held, so the index is still valid
                // when Insert runs.
                var index = FindInsertionIndex(item);
                DownloadableSymbolSetPickerItems.Insert(index, item);
            }
        }

        private int FindInsertionIndex(DownloadableSymbolSetPickerItemInfo newItem)
        {
            var count = DownloadableSymbolSetPickerItems.Count;
            var index = 0;
            if(count == 0)
            {
                return index;
            }
            var currentItem = DownloadableSymbolSetPickerItems[0] as DownloadableSymbolSetPickerItemInfo;
            // Linear scan with a culture-sensitive comparison that stops at the first item whose
            // name is not smaller, or at the first item that is not a downloadable item. Example:
            // with items ["Alpha", "Delta"] and a new item "Beta", the scan stops at index 1.
            while ((currentItem is not null) && string.Compare(currentItem.DisplayName, newItem.DisplayName) < 0)
            {
                index = index + 1;
                // Running past the end makes currentItem null, which ends the loop and appends the
                // new item at index Count.
                currentItem = (index < DownloadableSymbolSetPickerItems.Count) ? DownloadableSymbolSetPickerItems[index] as DownloadableSymbolSetPickerItemInfo : null;
            }
            return index;
        }

        private async Task OnDownloadableAllSymbolSetPickerItemInfo(DownloadableAllSymbolSetPickerItemInfo allItemInfo)
        {
            const string pcsCountriesAllNameKey = "PCSCountriesAll_NameKey";

            // Counts installed sets whose name key has the country-set prefix. With none
            // installed, the "all" item runs its own download instead.
            var installedCount = InstalledSymbolSetPickerItems.Count(item => SymbolSetNameMapper.GetDisplayNameKey(item.Guid).StartsWith(SymbolSetNameMapper.PCSCountriesSetPrefix));
            if (installedCount > 0)
            {
                // refresh the available symbol sets, then update the installed ones.
                allItemInfo.OnInstallStateChanged(null, InstallState.Connecting);

                // The refetch updates the update info on installed items, so the Update commands
                // checked below reflect the latest versions.
                await PopulateDownloadableCategory();
                allItemInfo.OnInstallStateChanged(null, InstallState.DownloadQueued);

                foreach (var installedPickerItem in InstalledSymbolSetPickerItems)
                {
                    var setNameKey = SymbolSetNameMapper.GetDisplayNameKey(installedPickerItem.Guid);
                    if (!setNameKey.StartsWith(SymbolSetNameMapper.PCSCountriesSetPrefix))
                    {
                        continue;
                    }
                    // An installed set is updated only if its Update command can run, which
                    // depends on the update info set by the refetch.
                    if (installedPickerItem is InstalledSymbolSetPickerItemInfo installedAllItemInfo && installedAllItemInfo.Update.CanExecute())
                    {
                        installedAllItemInfo.Update.Execute();
                    }
                }

                // download the remaining country symbol sets, one after another.
                var downloadableItems = new List<DownloadableSymbolSetPickerItemInfo>();
                foreach (var downloadablePickerItem in DownloadableSymbolSetPickerItems)
                {
                    var setNameKey = SymbolSetNameMapper.GetDisplayNameKey(downloadablePickerItem.Guid);
                    // Skips the "all" item itself, so it is never queued as one of its own parts.
                    if (!setNameKey.StartsWith(SymbolSetNameMapper.PCSCountriesSetPrefix) || setNameKey.Equals(pcsCountriesAllNameKey))
                    {
                        continue;
                    }
                    if (downloadablePickerItem is DownloadableSymbolSetPickerItemInfo downloadableItemInfo && downloadableItemInfo.DownloadCommand.CanExecute())
                    {
                        downloadableItems.Add(downloadableItemInfo);
                    }
                }

                downloadableItems = downloadableItems.OrderBy(itemInfo => itemInfo.DisplayName).ToList();
                var downloadCount = downloadableItems.Count;
                // All but the last item start with no callback. Passing the "all" item's callback
                // only to the last one makes the "all" item's state follow that final download.
                for (var i = 0; i < downloadCount - 1; i++)
                {
                    downloadableItems[i].OnDownloadSymbolSet(null, false);
                }

                if (downloadCount > 0)
                {
                    downloadableItems[downloadCount - 1].OnDownloadSymbolSet(allItemInfo.OnInstallStateChanged, false);
                }
                else
                {
                    // When no country set is left to download, the "all" item is set back to
                    // AvailableForDownload so it does not stay at DownloadQueued.
                    allItemInfo.OnInstallStateChanged(null, InstallState.AvailableForDownload);
                }
            }
            else
            {
                // No country set is installed yet, so the "all" item handles the whole download
                // itself.
                allItemInfo.DownloadSymbolSet();
            }

        }
    }
}
