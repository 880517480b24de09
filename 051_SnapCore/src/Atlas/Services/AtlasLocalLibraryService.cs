/*
 * Keeps a per-user offline library on disk: a JSON manifest of activity and folder descriptors,
 * with activity files and thumbnails in sibling folders under the user's folder. Every change
 * follows the same path. FetchAllContents reads and filters the manifest and points each item at
 * its local files, the caller edits that list, and WriteLocalItems rewrites the whole manifest.
 * AddOrUpdateActivity also starts a background size check that evicts the least recently accessed
 * cached activities through DeleteItem and raises LocalActivityRemoved on the main thread. Dispose
 * cancels that background work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Snap.Core.Atlas.Interfaces;
using Snap.Core.Atlas.Interfaces.Internal;
using Snap.Core.Atlas.Models;
using Snap.Core.Atlas.Models.Internal;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Utilities;

namespace Snap.Core.Atlas.Services
{
    public sealed class AtlasLocalLibraryService : IAtlasLocalLibraryService, IAtlasLibraryItemDescriptorProvider, IDisposable
    {
        /// <summary>
        /// Upper bound for the sum of FileStore.GetSize over cached activity files;
        /// CleanUpLocalCache evicts until the total is at or below it.
        /// </summary>
        const int MaxCacheSize = 1_000_000_000;
        readonly ILogger _logger;
        readonly IUser _user;
        readonly JsonSerializerSettings _jsonSettings;
        /// <summary>
        /// Cancelled in Dispose so a fire-and-forget cleanup started by AddOrUpdateActivity stops
        /// with the service.
        /// </summary>
        readonly CancellationTokenSource _lifetimeCts;
        readonly string _userPath;
        /// <summary>
        /// These two are resolved from CoreIoc on first use through the properties below, not in
        /// the constructor.
        /// </summary>
        IMainThreadDispatcher _dispatcher;
        IFileStore _fileStore;

        public AtlasLocalLibraryService(IUser user)
        {
            _logger = CoreIoc.Provider.Resolve<ILogger<AtlasLocalLibraryService>>();
            _user = user;

            _userPath = user.Descriptor.UserFolderPath;

            // Create local root folder and ensure all content is in place.
            Directory.CreateDirectory(LocalRootPath);

            Directory.CreateDirectory(ActivityDirPath);
            Directory.CreateDirectory(ThumbnailDirPath);

            // Creates an empty manifest when none exists, so later reads always find a file;
            // FetchAllContents treats a null parse result as an empty library.
            if (!File.Exists(ManifestPath))
            {
                using (File.Create(ManifestPath))
                {
                }
            }

            // Used only when reading the manifest in FetchAllContents.
            _jsonSettings = new JsonSerializerSettings
            {
                ContractResolver = new AtlasLibraryItemDefaultContractResolver(),
                Converters = new List<JsonConverter>
                {
                    new AtlasLibraryItemConverter()
                }
            };


            _lifetimeCts = new CancellationTokenSource();
        }

        string LocalRootPath => Path.Combine(_userPath, "BoardmakerLocalData");

        string ManifestPath => Path.Combine(LocalRootPath, "manifest.json");

        string ActivityDirPath => Path.Combine(LocalRootPath, "Activities");

        string ThumbnailDirPath => Path.Combine(LocalRootPath, "Thumbnails");

        IFileStore FileStore => _fileStore ?? (_fileStore = CoreIoc.Provider.Resolve<IFileStore>());

        IMainThreadDispatcher Dispatcher => _dispatcher ?? (_dispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>());

        public event AtlasActivityEventHandler LocalActivityRemoved;


        /// <summary>
        /// Completes synchronously: the login flag and token are not consulted, and the callback
        /// only receives Fetching. A missing or unreadable manifest yields an empty list without
        /// path setup. Items whose OwnerEmailAddress differs from the current user's setting are
        /// dropped, so every caller works only on that user's entries.
        /// </summary>
        public Task<IEnumerable<IAtlasLibraryItemDescriptor>> FetchAllContents(bool allowLoginPrompt, Action<AtlasLibraryFetchState> fetchStateCallback, CancellationToken cancellationToken)
        {
            fetchStateCallback?.Invoke(AtlasLibraryFetchState.Fetching);

            IEnumerable<IAtlasLibraryItemDescriptor> manifest = new List<IAtlasLibraryItemDescriptor>();
            if (!FileStore.TryReadTextFile(ManifestPath, out string json))
            {
                return Task.FromResult(manifest);
            }

            // The Where is lazy over an already built list, so the descriptor objects that
            // InitializeLocalItemPaths updates are the same ones callers see when they enumerate
            // the returned sequence.
            manifest = JsonConvert.DeserializeObject<List<IAtlasLibraryItemDescriptor>>(json, _jsonSettings)
                ?.Where(i => string.Equals(i.OwnerEmailAddress, _user.Settings.MyTbdEmailAddress))
                ?? new List<IAtlasLibraryItemDescriptor>();

            // Initialize file paths for local items.
            InitializeLocalItemPaths(manifest);

            return Task.FromResult(manifest);
        }

        /// <summary>
        /// Reloads the manifest and replaces any entry with the activity's Id by the given
        /// activity, appended at the end. It then does the same for each parent folder, so no Id
        /// appears twice. Example: manifest [A1, F1] with an updated A1 and parents [F1] becomes
        /// [A1', F1']. parentFolderList is enumerated directly, so it must not be null.
        /// </summary>
        public async Task AddOrUpdateActivity(IAtlasLibraryActivity activity, IEnumerable<IAtlasLibraryFolderDescriptor> parentFolderList, CancellationToken cancellationToken)
        {
            List<IAtlasLibraryItemDescriptor> contents = (await FetchAllContents(false, null, cancellationToken))?.ToList();

            if (contents == null)
            {
                return;
            }

            // Locate existing activity for replacement.
            IAtlasLibraryItemDescriptor existing = contents.FirstOrDefault(i => i.Id == activity.Id);

            if (existing != null)
            {
                contents.Remove(existing);
            }

            contents.Add(activity);

            foreach (IAtlasLibraryFolderDescriptor folder in parentFolderList)
            {
                IAtlasLibraryItemDescriptor existingFolder = contents.FirstOrDefault(f => f.Id == folder.Id);
                if (existingFolder != null)
                {
                    contents.Remove(existingFolder);
                }

                contents.Add(folder);
            }

            WriteLocalItems(contents);

            // Kick off LRU cache cleanup, but do not wait for it to complete.
            CleanUpLocalCache(_lifetimeCts.Token).FireAndForget(_logger);
        }

        /// <summary>
        /// Matches by Id in a freshly loaded manifest, so the passed descriptor may be a stale
        /// copy; an unknown Id is a no-op. Files are removed with the Try methods before the
        /// manifest is rewritten.
        /// </summary>
        public async Task DeleteItem(IAtlasLibraryItemDescriptor item, CancellationToken cancellationToken)
        {
            List<IAtlasLibraryItemDescriptor> contents = (await FetchAllContents(false, null, cancellationToken))?.ToList();

            IAtlasLibraryItemDescriptor toDelete = contents?.FirstOrDefault(a => a.Id.Equals(item.Id));

            if (toDelete == null)
            {
                return;
            }

            // By now ThumbnailUri has been rewritten by InitializeLocalItemPaths to the local
            // Thumbnails path, so this deletes the cached image.
            FileStore.TryDeleteFile(toDelete.ThumbnailUri?.OriginalString);

            if (toDelete.ItemType == AtlasLibraryItemType.Activity)
            {
                // Only activities have a local .bpf file; folders have only a thumbnail.
                Uri activityUri = GetLocalUriForItem(toDelete);
                FileStore.TryDeleteFile(activityUri?.OriginalString);
            }

            // Locate parent folder and check if it's now empty; if so, delete the parent folder.
            contents.Remove(toDelete);

            // The list is passed by ref after the item's removal, so empty ancestor folders are
            // pruned from it before a single write.
            RecursiveMaybeDeleteParentFolder(toDelete, ref contents);

            WriteLocalItems(contents);
        }

        /// <summary>
        /// Reads from the URI's LocalPath and returns null when the file can't be read.
        /// </summary>
        public byte[] GetThumbnailBytes(Uri localThumbnailUri)
        {
            return FileStore.TryReadBinaryFile(localThumbnailUri.LocalPath, out byte[] bytes) ? bytes : null;
        }

        public Uri GetLocalUriForItem(IAtlasLibraryItemDescriptor itemDescriptor)
        {
            if (itemDescriptor == null)
            {
                return null;
            }

            // Example: Id 7 maps to Activities/7.bpf under the local root, whether or not the file
            // exists.
            string fileName = $"{itemDescriptor.Id}.bpf";
            return new Uri(Path.Combine(ActivityDirPath, fileName));
        }

        public Uri GetLocalThumbnailUriForItem(IAtlasLibraryItemDescriptor itemDescriptor)
        {
            if (itemDescriptor?.ThumbnailUri == null)
            {
                return null;
            }

            // Keeps only the lowercased extension of the source name and prefixes the item Id. For
            // example, a thumbnail named pic.PNG on item 42 becomes Thumbnails/42.png; a name
            // without an extension yields just the Id.
            string fileExt = Path.GetExtension(Path.GetFileName(itemDescriptor.ThumbnailUri.OriginalString)).ToLower();
            string fileName = $"{itemDescriptor.Id}{fileExt}";
            return new Uri(Path.Combine(ThumbnailDirPath, fileName));
        }


        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Only instances of the concrete AtlasLibraryItemDescriptor type are updated. ThumbnailUri
        /// becomes the local path, or null when the item had none, and activities also get their
        /// LocalUri.
        /// </summary>
        private void InitializeLocalItemPaths(IEnumerable<IAtlasLibraryItemDescriptor> items)
        {
            foreach (IAtlasLibraryItemDescriptor item in items)
            {
                if (!(item is AtlasLibraryItemDescriptor i))
                {
                    continue;
                }

                i.ThumbnailUri = GetLocalThumbnailUriForItem(item);

                if (i is AtlasLibraryActivity a)
                {
                    a.LocalUri = GetLocalUriForItem(a);
                }
            }
        }

        /// <summary>
        /// Sums the file sizes of evictable activities and, only when the total exceeds
        /// MaxCacheSize, deletes them starting with the oldest AccessedUtcTicks until it fits.
        /// Example: sizes 400M (oldest), 500M and 300M total 1.2e9; removing the oldest leaves
        /// 800M, so the loop stops after one deletion.
        /// </summary>
        async Task CleanUpLocalCache(CancellationToken cancellationToken)
        {
            List<IAtlasLibraryActivity> cachedActivies = await CollectCachedActivities(cancellationToken);

            if (cachedActivies.Count == 0)
            {
                return;
            }

            long sizeOnDisk = cachedActivies.Sum(activity => FileStore.GetSize(activity.LocalUri.OriginalString));

            if (sizeOnDisk <= MaxCacheSize)
            {
                return;
            }

            // Ascending order puts the smallest tick value, the earliest access, at index 0.
            List<IAtlasLibraryActivity> leastRecentlyUsedActivities = cachedActivies.OrderBy(a => a.AccessedUtcTicks).ToList();

            while (sizeOnDisk > MaxCacheSize && leastRecentlyUsedActivities.Any())
            {
                IAtlasLibraryActivity activityToDelete = leastRecentlyUsedActivities[0];
                sizeOnDisk -= FileStore.GetSize(activityToDelete.LocalUri.OriginalString);

                // Since we might kick off lifetimes for some UI state that requires main thread awareness
                // on their dispose, we do the CD event call on main thread.
                Dispatcher.RequestMainThreadAction(() => { LocalActivityRemoved?.Invoke(activityToDelete); });
                // Each eviction reloads and rewrites the manifest through DeleteItem and may prune
                // emptied parent folders; the local list entry is removed afterwards so the loop
                // advances.
                await DeleteItem(activityToDelete, cancellationToken);
                leastRecentlyUsedActivities.Remove(activityToDelete);
            }
        }

        /// <summary>
        /// Locates all cached/recent activities that do not have the AvailableOffline bit set.
        /// </summary>
        async Task<List<IAtlasLibraryActivity>> CollectCachedActivities(CancellationToken cancellationToken)
        {
            var cachedActivities = new List<IAtlasLibraryActivity>();

            List<IAtlasLibraryItemDescriptor> contents = (await FetchAllContents(false, null, CancellationToken.None))?.ToList();

            if (contents == null)
            {
                return cachedActivities;
            }

            // Activities marked AvailableOffline or not in the Local state are never eviction
            // candidates.
            cachedActivities.AddRange(contents.OfType<IAtlasLibraryActivity>()
                .Where(a => !a.AvailableOffline && a.State == AtlasLibraryActivityState.Local));

            return cachedActivities;
        }

        /// <summary>
        /// Walks upward from a removed item. It stops if any remaining item still has the same
        /// ParentFolderId, or if the parent is absent from the list. Otherwise it removes the
        /// parent and its thumbnail and repeats with the parent as the removed item.
        /// </summary>
        void RecursiveMaybeDeleteParentFolder(IAtlasLibraryItemDescriptor deletedItem, ref List<IAtlasLibraryItemDescriptor> contents)
        {
            if (deletedItem == null)
            {
                return;
            }

            // If the parent folder have other items apart from the activity being deleted, we simply stop here.
            if (contents.Any(i => i.ParentFolderId == deletedItem.ParentFolderId))
            {
                return;
            }

            IAtlasLibraryItemDescriptor parentFolder = contents.FirstOrDefault(i => i.Id == deletedItem.ParentFolderId);
            // If the parent folder is not found, we reached a dead end, stop here.
            if (parentFolder == null)
            {
                return;
            }

            // If the parent folder is reached, it's empty and it's not the root folder, so we delete the parent folder and recurse.
            if (parentFolder.ParentFolderId == 0)
            {
                return;
            }

            FileStore.TryDeleteFile(parentFolder.ThumbnailUri?.OriginalString);
            contents.Remove(parentFolder);
            RecursiveMaybeDeleteParentFolder(parentFolder, ref contents);
        }

        /// <summary>
        /// Replaces the entire manifest with the given list, so anything a caller omits is gone
        /// from disk.
        /// </summary>
        void WriteLocalItems(List<IAtlasLibraryItemDescriptor> items)
        {
            // Write updated manifest to disk.
            string json = JsonConvert.SerializeObject(items, Formatting.Indented);
            FileStore.WriteFile(ManifestPath, json);
        }

        /// <summary>
        /// Only the lifetime token is cancelled and released; the resolved services are left
        /// untouched.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            _lifetimeCts?.Cancel();
            _lifetimeCts?.Dispose();
        }
    }
}
