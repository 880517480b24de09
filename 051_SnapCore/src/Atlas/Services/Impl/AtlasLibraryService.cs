using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Briteza.Atlas.Interfaces;
using Briteza.LanguageModel.Core;
using Snap.Core.Atlas.Interfaces;
using Snap.Core.Atlas.Interfaces.Internal;
using Snap.Core.Atlas.Models;
using Snap.Core.Atlas.Models.Internal;
using Snap.Core.Common;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;

namespace Snap.Core.Atlas.Services.Impl
{
    /// <summary>
    /// The user's activity library: joins the server's items with the offline copy, keeps one shared
    /// object per activity so every view sees its download state, downloads activities into the
    /// offline copy, and builds the players, keeping one cached player alive between visits.
    /// </summary>
    public sealed class AtlasLibraryService : IAtlasLibraryService, IDisposable
    {
        /// <summary>
        /// Resolution of the screenshot kept of the cached player.
        /// </summary>
        const float ScreenshotDpi = 96f;

        readonly ILogger _logger;
        readonly IUser _user;
        readonly IAtlasRemoteLibraryService _remoteLibraryService;
        readonly IAtlasLocalLibraryService _localLibraryService;
        readonly IBritezaAtlasPlayerFactory _playerFactory;
        readonly CancellationTokenSource _lifetimeCts = new CancellationTokenSource();

        /// <summary>
        /// One object per activity id, handed to every caller, so download state and progress set
        /// here reach all views bound to it.
        /// </summary>
        readonly Dictionary<long, AtlasLibraryActivity> _activities = new Dictionary<long, AtlasLibraryActivity>();

        /// <summary>
        /// The library's items as last fetched; reused by fetches that allow the search cache.
        /// </summary>
        List<IAtlasLibraryItemDescriptor> _itemCache;

        /// <summary>
        /// The items of the last fetch, from the server or the offline copy.
        /// </summary>
        List<IAtlasLibraryItemDescriptor> _items = new List<IAtlasLibraryItemDescriptor>();
        IFileStore _fileStore;
        IBritezaAtlasPlayer _cachedPlayer;
        IAtlasLibraryActivity _cachedPlayerActivity;
        IBritezaImage _cachedPlayerScreenshot;

        public AtlasLibraryService(IUser user, IAtlasRemoteLibraryService remoteLibraryService, IAtlasLocalLibraryService localLibraryService, IBritezaAtlasPlayerFactory playerFactory)
        {
            _logger = CoreIoc.Provider.Resolve<ILogger<AtlasLibraryService>>();
            _user = user;
            _remoteLibraryService = remoteLibraryService;
            _localLibraryService = localLibraryService;
            _playerFactory = playerFactory;

            _localLibraryService.LocalActivityRemoved += OnLocalActivityRemoved;
        }

        public event AtlasActivityDownloadedEventHandler ActivityDownloaded;

        public event AtlasActivityEventHandler CachedPlayerActivityUpdated;

        IFileStore FileStore => _fileStore ??= CoreIoc.Provider.Resolve<IFileStore>();

        IBritezaAtlasFontService FontService => new SnapAtlasFontService(CoreIoc.Provider.Resolve<IFontService>());

        IBritezaAtlasLauncherService LauncherService => new SnapAtlasLauncherService(CoreIoc.Provider.Resolve<AppLauncherService>(), _logger);

        public long GetRootFolderId()
        {
            return _remoteLibraryService.GetRootFolderId();
        }

        /// <summary>
        /// Lists the folder's items, folders first, then by name in the given language. Activity sets
        /// are shown as folders. Activities are listed whatever showActivities says: the library
        /// page passes false and still opens the activities it lists.
        /// </summary>
        public async Task<AtlasLibraryFolderInfo> FetchFolderInfo(long folderId, bool showActivities, bool useSearchCache, CultureInfo language, Action<AtlasLibraryFetchState> fetchStateCallback, CancellationToken cancellationToken)
        {
            List<IAtlasLibraryItemDescriptor> items = await FetchItems(useSearchCache, fetchStateCallback, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            IAtlasLibraryFolder folder;
            IAtlasLibraryItemDescriptor folderDescriptor = items.FirstOrDefault(i => i.Id == folderId && i.ItemType != AtlasLibraryItemType.Activity);
            if (folderDescriptor != null)
            {
                folder = ToLibraryItem(folderDescriptor) as IAtlasLibraryFolder;
            }
            else if (folderId == GetRootFolderId())
            {
                // The root folder is not one of the listed items.
                folder = new AtlasLibraryFolder(folderId, 0, string.Empty, null, _user.Settings.MyTbdEmailAddress, string.Empty);
            }
            else
            {
                throw new AtlasLibraryItemNotFoundException($"Folder {folderId} is not in the library");
            }

            CompareInfo compareInfo = (language ?? CultureInfo.CurrentCulture).CompareInfo;
            List<IAtlasLibraryItem> contents = items
                .Where(i => i.ParentFolderId == folderId)
                .Select(ToLibraryItem)
                .OrderBy(i => i.ItemType == AtlasLibraryItemType.Activity)
                .ThenBy(i => i.Name, Comparer<string>.Create((a, b) => compareInfo.Compare(a, b, CompareOptions.IgnoreCase)))
                .ToList();

            return new AtlasLibraryFolderInfo(folder, contents);
        }

        public async Task<IAtlasLibraryActivity> FetchActivity(long activityId, Action<AtlasLibraryFetchState> fetchStateCallback, CancellationToken cancellationToken)
        {
            List<IAtlasLibraryItemDescriptor> items = await FetchItems(true, fetchStateCallback, cancellationToken);

            IAtlasLibraryItemDescriptor descriptor = items.FirstOrDefault(i => i.Id == activityId && i.ItemType == AtlasLibraryItemType.Activity);
            if (descriptor == null)
            {
                throw new AtlasLibraryItemNotFoundException($"Activity {activityId} is not in the library");
            }

            return (IAtlasLibraryActivity)ToLibraryItem(descriptor);
        }

        /// <summary>
        /// The offline copy of the thumbnail is used where there is one; otherwise it is fetched from
        /// the server. Null when the item has no thumbnail.
        /// </summary>
        public async Task<IBritezaImage> GetThumbnailForItem(IAtlasLibraryItem item, CancellationToken cancellationToken)
        {
            byte[] bytes = null;

            Uri localThumbnailUri = _localLibraryService.GetLocalThumbnailUriForItem(item);
            if (localThumbnailUri != null && FileStore.Exists(localThumbnailUri.LocalPath))
            {
                bytes = _localLibraryService.GetThumbnailBytes(localThumbnailUri);
            }

            if (bytes == null && item?.ThumbnailUri != null && !item.ThumbnailUri.IsFile)
            {
                bytes = await _remoteLibraryService.GetThumbnailBytes(item.ThumbnailUri, cancellationToken);
            }

            return bytes == null ? null : new UserImage(bytes);
        }

        public void DownloadActivity(IAtlasLibraryActivity activity, CancellationToken cancellationToken)
        {
            AtlasLibraryActivity libraryActivity = GetSharedActivity(activity);
            if (libraryActivity.DownloadInProgress)
            {
                return;
            }

            List<IAtlasLibraryFolderDescriptor> parentFolders = GetParentFolders(libraryActivity);
            Uri activityLocalUri = _localLibraryService.GetLocalUriForItem(libraryActivity);
            Uri thumbnailLocalUri = _localLibraryService.GetLocalThumbnailUriForItem(libraryActivity);
            List<Tuple<Uri, Uri>> folderThumbnailUris = parentFolders
                .Where(f => f.ThumbnailUri != null && !f.ThumbnailUri.IsFile)
                .Select(f => Tuple.Create(f.ThumbnailUri, _localLibraryService.GetLocalThumbnailUriForItem(f)))
                .ToList();

            libraryActivity.DownloadPercent = 0;
            libraryActivity.State = AtlasLibraryActivityState.DownloadInProgress;

            var callback = new AtlasLibraryActivityMainThreadDownloadCallback(
                libraryActivity,
                (a, downloadState, unitsReceived, totalUnits) =>
                {
                    a.DownloadPercent = totalUnits > 0 ? (int)(unitsReceived * 100 / totalUnits) : 0;
                },
                (a, wasCancelled, error) => OnDownloadCompleted(a, activityLocalUri, parentFolders, wasCancelled, error));

            _remoteLibraryService.DownloadActivity(libraryActivity, activityLocalUri, thumbnailLocalUri, folderThumbnailUris, cancellationToken, callback);
        }

        /// <summary>
        /// Keeps the activity out of the cache eviction (or hands it back to it); an activity asked
        /// for offline use that is not downloaded yet is downloaded.
        /// </summary>
        public void MarkActivityAvailableOffline(long activityId, bool availableOffline)
        {
            if (!_activities.TryGetValue(activityId, out AtlasLibraryActivity activity))
            {
                return;
            }

            activity.AvailableOffline = availableOffline;

            if (activity.State == AtlasLibraryActivityState.Local)
            {
                _localLibraryService.AddOrUpdateActivity(activity, GetParentFolders(activity), _lifetimeCts.Token).FireAndForget(_logger);
            }
            else if (availableOffline && activity.State == AtlasLibraryActivityState.New)
            {
                DownloadActivity(activity, _lifetimeCts.Token);
            }
        }

        public IAtlasLibraryActivity GetCachedPlayerActivity()
        {
            return _cachedPlayerActivity;
        }

        public IBritezaImage GetCachedPlayerScreenshot()
        {
            return _cachedPlayerScreenshot;
        }

        /// <summary>
        /// A cache player for the activity already in the cached player is that same player, bound to
        /// the new host; any other activity replaces the cached player.
        /// </summary>
        public IBritezaAtlasPlayer FactoryPlayer(IBritezaAtlasPlayerDelegate playerDelegate, IBritezaAtlasRenderer renderer, IAtlasPlayerPlatformService platformService, ILanguageModel languageModel, IAtlasLibraryActivity activity, bool usesCachePlayer)
        {
            // The offline copy evicts the least recently opened activities first.
            activity.AccessedUtcTicks = DateTime.UtcNow.Ticks;
            if (activity.State == AtlasLibraryActivityState.Local)
            {
                _localLibraryService.AddOrUpdateActivity(activity, GetParentFolders(activity), _lifetimeCts.Token).FireAndForget(_logger);
            }

            if (usesCachePlayer && _cachedPlayer != null)
            {
                if (_cachedPlayerActivity?.Id == activity.Id)
                {
                    RecyclePlayer(_cachedPlayer, playerDelegate, renderer, platformService, languageModel);
                    return _cachedPlayer;
                }

                ReleaseCachedPlayer();
            }

            // The engine's prediction, symbols, speech and settings are the user's, in the page's
            // language.
            IBritezaAtlasPlayer player = _playerFactory.Create(
                playerDelegate,
                renderer,
                platformService?.VideoPlayerService,
                new SnapAtlasPredictionService(languageModel),
                new SnapAtlasLanguageModel(_user, languageModel),
                new SnapAtlasTranslationService(languageModel),
                platformService?.OnScreenKeyboardController,
                platformService?.TextCaretService,
                platformService?.MousePointerService,
                new SnapAtlasSoundManager(languageModel),
                new SnapAtlasSettings(_user.Settings),
                FontService,
                LauncherService,
                new SnapAtlasNotificationService(CoreIoc.Provider.Resolve<IUINotificationPublishingService>()),
                new SnapAtlasLogger(_logger));

            using (Stream projectStream = FileStore.OpenRead(activity.LocalUri.LocalPath))
            {
                player.OpenProject(projectStream);
            }

            if (usesCachePlayer)
            {
                _cachedPlayer = player;
                _cachedPlayerActivity = activity;
                _cachedPlayerScreenshot = null;
                CachedPlayerActivityUpdated?.Invoke(activity);
            }

            return player;
        }

        public void RecyclePlayer(IBritezaAtlasPlayer player, IBritezaAtlasPlayerDelegate playerDelegate, IBritezaAtlasRenderer renderer, IAtlasPlayerPlatformService platformService, ILanguageModel languageModel)
        {
            player.RecycleWith(
                playerDelegate,
                renderer,
                platformService?.VideoPlayerService,
                platformService?.OnScreenKeyboardController,
                platformService?.TextCaretService,
                platformService?.MousePointerService,
                new SnapAtlasTranslationService(languageModel),
                FontService,
                LauncherService);
        }

        /// <summary>
        /// The cached player stays alive, silenced, and leaves a screenshot of where it stopped;
        /// any other player is disposed.
        /// </summary>
        public void DisposePlayer(IBritezaAtlasPlayer player)
        {
            if (player == null)
            {
                return;
            }

            if (!ReferenceEquals(player, _cachedPlayer))
            {
                player.Dispose();
                return;
            }

            player.HaltAllSounds();
            byte[] screenshot = player.GetScreenshot(ScreenshotDpi);
            _cachedPlayerScreenshot = screenshot == null ? null : new UserImage(screenshot);
            CachedPlayerActivityUpdated?.Invoke(_cachedPlayerActivity);
        }

        public void Dispose()
        {
            _localLibraryService.LocalActivityRemoved -= OnLocalActivityRemoved;

            // Cancel comes before Dispose so downloads started here observe the cancellation.
            _lifetimeCts.Cancel();
            _lifetimeCts.Dispose();

            _cachedPlayer?.Dispose();
            _cachedPlayer = null;
            _cachedPlayerActivity = null;
            _cachedPlayerScreenshot = null;
        }

        /// <summary>
        /// The server's items, or the offline copy when the server gives none (offline, or every
        /// request failed). Activities are joined with their offline state.
        /// </summary>
        async Task<List<IAtlasLibraryItemDescriptor>> FetchItems(bool useSearchCache, Action<AtlasLibraryFetchState> fetchStateCallback, CancellationToken cancellationToken)
        {
            if (useSearchCache && _itemCache != null)
            {
                return _itemCache;
            }

            List<IAtlasLibraryItemDescriptor> localItems = (await _localLibraryService.FetchAllContents(false, null, cancellationToken))?.ToList()
                                                           ?? new List<IAtlasLibraryItemDescriptor>();
            List<IAtlasLibraryItemDescriptor> items = (await _remoteLibraryService.FetchAllContents(true, fetchStateCallback, cancellationToken))?.ToList();

            if (items == null)
            {
                if (localItems.Count == 0)
                {
                    throw new AtlasLibraryException("The library could not be fetched and there is no offline copy");
                }

                items = localItems;
            }
            else
            {
                _itemCache = items;
            }

            _items = items;

            foreach (IAtlasLibraryActivity localActivity in localItems.OfType<IAtlasLibraryActivity>())
            {
                IAtlasLibraryItemDescriptor item = items.FirstOrDefault(i => i.Id == localActivity.Id && i.ItemType == AtlasLibraryItemType.Activity);
                if (item == null)
                {
                    continue;
                }

                AtlasLibraryActivity activity = (AtlasLibraryActivity)ToLibraryItem(item);
                if (activity.DownloadInProgress)
                {
                    continue;
                }

                activity.AvailableOffline = localActivity.AvailableOffline;
                activity.AccessedUtcTicks = Math.Max(activity.AccessedUtcTicks, localActivity.AccessedUtcTicks);
                activity.LocalUri = localActivity.LocalUri;
                // An activity changed on the server since its download is downloaded again.
                activity.State = localActivity.State == AtlasLibraryActivityState.Local && activity.LastUpdatedEst <= localActivity.LastUpdatedEst
                    ? AtlasLibraryActivityState.Local
                    : AtlasLibraryActivityState.New;
            }

            // Activities no longer in the library are marked so views holding them can tell.
            foreach (AtlasLibraryActivity activity in _activities.Values)
            {
                activity.IsValid = items.Any(i => i.Id == activity.Id && i.ItemType == AtlasLibraryItemType.Activity);
            }

            return items;
        }

        IAtlasLibraryItem ToLibraryItem(IAtlasLibraryItemDescriptor descriptor)
        {
            switch (descriptor)
            {
                case IAtlasLibraryActivityDescriptor activityDescriptor:
                    if (_activities.TryGetValue(activityDescriptor.Id, out AtlasLibraryActivity activity))
                    {
                        if (!ReferenceEquals(activity, activityDescriptor))
                        {
                            // Only the descriptor's fields are copied; the local state stays.
                            activity.CopyFrom(new AtlasLibraryActivityDescriptor(activityDescriptor));
                        }

                        return activity;
                    }

                    activity = new AtlasLibraryActivity(activityDescriptor);
                    _activities[activity.Id] = activity;
                    return activity;
                case IAtlasLibraryFolder folder:
                    return folder;
                case IAtlasLibraryFolderDescriptor folderDescriptor:
                    return new AtlasLibraryFolder(folderDescriptor);
                case IAtlasLibraryActivitySetDescriptor activitySetDescriptor:
                    return new AtlasLibraryFolder(activitySetDescriptor);
                default:
                    return null;
            }
        }

        AtlasLibraryActivity GetSharedActivity(IAtlasLibraryActivity activity)
        {
            if (activity is AtlasLibraryActivity libraryActivity && _activities.TryGetValue(activity.Id, out AtlasLibraryActivity shared) && ReferenceEquals(shared, libraryActivity))
            {
                return libraryActivity;
            }

            return (AtlasLibraryActivity)ToLibraryItem(activity);
        }

        /// <summary>
        /// The folders (and activity sets, as folders) from the item up to the root, as far as they
        /// are known.
        /// </summary>
        List<IAtlasLibraryFolderDescriptor> GetParentFolders(IAtlasLibraryItemDescriptor item)
        {
            var parentFolders = new List<IAtlasLibraryFolderDescriptor>();
            long parentFolderId = item.ParentFolderId;
            IAtlasLibraryItemDescriptor parent;
            while ((parent = _items.FirstOrDefault(i => i.Id == parentFolderId && i.ItemType != AtlasLibraryItemType.Activity)) != null
                   && parentFolders.All(f => f.Id != parent.Id))
            {
                parentFolders.Add((IAtlasLibraryFolderDescriptor)ToLibraryItem(parent));
                parentFolderId = parent.ParentFolderId;
            }

            return parentFolders;
        }

        void OnDownloadCompleted(AtlasLibraryActivity activity, Uri activityLocalUri, List<IAtlasLibraryFolderDescriptor> parentFolders, bool wasCancelled, Exception error)
        {
            if (wasCancelled || error != null)
            {
                activity.State = AtlasLibraryActivityState.New;
                activity.DownloadPercent = 0;
                ActivityDownloaded?.Invoke(activity,
                    wasCancelled ? null : new BritezaError("AtlasError_Unknown", new AtlasLibraryActivityDownloadException($"Error downloading activity {activity.Id}", error)),
                    wasCancelled);
                return;
            }

            activity.LocalUri = activityLocalUri;
            activity.AccessedUtcTicks = DateTime.UtcNow.Ticks;
            activity.DownloadPercent = 100;
            activity.State = AtlasLibraryActivityState.Local;
            _localLibraryService.AddOrUpdateActivity(activity, parentFolders, _lifetimeCts.Token).FireAndForget(_logger);

            ActivityDownloaded?.Invoke(activity, null, false);
        }

        /// <summary>
        /// An activity evicted from the offline copy must be downloaded again; a cached player
        /// running it is let go.
        /// </summary>
        void OnLocalActivityRemoved(IAtlasLibraryActivity removedActivity)
        {
            if (_activities.TryGetValue(removedActivity.Id, out AtlasLibraryActivity activity) && !activity.DownloadInProgress)
            {
                activity.State = AtlasLibraryActivityState.New;
                activity.LocalUri = null;
            }

            if (_cachedPlayerActivity?.Id == removedActivity.Id)
            {
                ReleaseCachedPlayer();
                CachedPlayerActivityUpdated?.Invoke(null);
            }
        }

        void ReleaseCachedPlayer()
        {
            _cachedPlayer?.Dispose();
            _cachedPlayer = null;
            _cachedPlayerActivity = null;
            _cachedPlayerScreenshot = null;
        }
    }
}
