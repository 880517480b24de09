using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using static Snap.Core.EntityModel.Migration;
using Snap.Core.IO;
using Snap.Core.Services;
using Snap.Core.Ioc;

namespace Snap.Core.Sync.Impl
{
    /// <summary>
    /// Handles PageSet synchronization between client and server.
    /// </summary>
    public static class SyncEngine
    {
        #region Public Methods

        /// <summary>
        /// Sychronizes a PageSet between the server and the client. This will create a new change set of the
        /// local changes made to the PageSet since last sync, retrieve the server changes made since last sync
        /// (whether made by the current user on another device, or another user altogether) and apply both sets of
        /// changes to the client PageSet.
        /// </summary>
        /// <param name="pageSet">The client PageSet to synchronize.</param>
        /// <param name="syncServer">The sync server to syncronize with (see the documentation for the
        /// <see cref="ISyncServer" /> interface for more information).</param>
        /// <param name="userId">The ASL user id of the current user.</param>
        /// <param name="deviceInfoText">A string containing device information for this device.</param>
        /// <param name="callback">If specified, callback notifications are sent as a sync progresses.</param>
        /// <param name="appPaths">If specified, this overrides the default implementation of <see cref="IAppPaths" />.</param>
        /// <param name="logAction">If specified, this action is called for debug logging as the sync proceeds.</param>
        /// <param name="cancellationToken">An optional cancellation token to cancel the sync at any time.</param>
        /// <returns>The result of the sync operation.</returns>
        public static async Task<SyncResult> Synchronize(
            PageSet pageSet,
            ISyncServer syncServer,
            string userId,
            string deviceInfoText,
            ISyncCallback callback = null,
            IAppPaths appPaths = null,
            IFileStore fileStore = null,
            Action<string> logAction = null,
            CancellationToken cancellationToken = default)
        {
            // Dependencies not passed in come from the container, so callers and tests can supply
            // their own.
            if (appPaths == null)
            {
                appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
            }

            if (fileStore == null)
            {
                fileStore = CoreIoc.Provider.Resolve<IFileStore>();
            }

            // Captured up front because the pull step opens a second PageSet on this path to apply
            // changes.
            var pageSetPath = pageSet.FilePath;

            var operationResult =
                await SnapSyncClient.TrySyncOperation(() => SnapSyncClient.GetChangeSetInfo(pageSet, syncServer, cancellationToken, true));

            // Cancellation wins over failure: a cancelled run reports no error even if the server
            // call also failed. The same rule holds for every early return below.
            if (cancellationToken.IsCancellationRequested || !operationResult.Success)
            {
                return new SyncResult(
                    SyncOperationType.None,
                    cancellationToken.IsCancellationRequested,
                    cancellationToken.IsCancellationRequested ? null : operationResult.Error);
            }

            var syncChangeSetInfo = operationResult.Value;

            if (syncChangeSetInfo == null)
            {
                // This is the first time this device is attempting to synchronize this PageSet
                // with the server, so push the entire PageSet to it.
                logAction?.Invoke("Adding PageSet to repo.");

                var pushError = await SnapSyncClient.TrySyncOperation(() =>
                    SnapSyncClient.PushNewDocument(
                        userId,
                        pageSet,
                        pageSetPath,
                        syncServer,
                        cancellationToken));

                return new SyncResult(
                    SyncOperationType.NewDocument,
                    cancellationToken.IsCancellationRequested,
                    cancellationToken.IsCancellationRequested ? null : pushError);
            }

            if (syncChangeSetInfo.SyncChangeStatus == SyncChangeStatus.UpToDate)
            {
                // This is the easy case - the server has already been synchronized with
                // this device, so there's nothing either local or remote to send.
                logAction?.Invoke("PageSet already synchronized.");
                return new SyncResult();
            }

            // Server tokens are what the server still needs, so they are logged as Push. Client
            // tokens are what this device still needs, so they are logged as Pull. The strings are
            // only built when a logger exists.
            if (logAction != null)
            {
                LogChanges(syncChangeSetInfo.ServerChangeSetTokens.GroupBy(t => t.Deleted).ToDictionary(
                    g => g.Key,
                    g => new List<string>(g.Select(t => $"[{t.SyncIdentifier.Type}] {t.Description} ({t.SyncIdentifier.UniqueId})"))),
                    SyncOperationType.Push,
                    logAction);
                LogChanges(syncChangeSetInfo.ClientChangeSetTokens.GroupBy(t => t.Deleted).ToDictionary(
                    g => g.Key,
                    g => new List<string>(g.Select(t => $"[{t.SyncIdentifier.Type}] {t.Description} ({t.SyncIdentifier.UniqueId})"))),
                    SyncOperationType.Pull,
                    logAction);
            }

            // With 3 server tokens and 0 client tokens this is push only and operationType is
            // Push. With 3 and 2 it is PushPull.
            var push = syncChangeSetInfo.ServerChangeSetTokens.Count > 0;
            var pull = syncChangeSetInfo.ClientChangeSetTokens.Count > 0;
            // Only a run that both pushes and pulls stamps the pushed change set with a fresh UTC
            // sync value. A push-only run reuses the page set's current value. When both happen,
            // the pull below is based on exactly this value.
            var pushSyncValue = push && pull ? new SyncValue(DateTime.UtcNow) : pageSet.SyncValue;

            if (!(push || pull))
            {
                // The sync values don't agree but there are no actual changes between client and server,
                // So generate a new sync value and store it now to save time on the next sync.
                // The sync values do not agree because server rejected our previous new sync value as 
                // potentially problematic due to differing clocks between server and client.
                // Now the server is aware of the problem so the date is accepted as is.
                pageSet.UpdateSyncValue(new SyncValue(DateTime.UtcNow));

                // Sync data is cleared only once client and server agree: here, after a push-only
                // run, and after a pulled change set is applied. Every failure returns before
                // clearing, so the next run sees the same pending changes.
                pageSet.Execute(SyncData.Clear);

                logAction?.Invoke("PageSet already synchronized. Client/server PageSet SyncValues don't match but there are not detected changes.");
                return new SyncResult();
            }

            var operationType = push && pull
                ? SyncOperationType.PushPull
                : pull ? SyncOperationType.Pull : SyncOperationType.Push;

            if (push)
            {
                // Random names keep concurrent or leftover temp files from colliding. The finally
                // deletes both whether the push succeeds, fails or throws.
                var serverChangeSetPath = System.IO.Path.Combine(appPaths.TempDir, System.IO.Path.GetRandomFileName() + ".scs");
                var compressedServerChangeSetPath = System.IO.Path.Combine(appPaths.TempDir, System.IO.Path.GetRandomFileName() + ".gz");

                try
                {
                    // The change set covers the server tokens and takes the server from its
                    // current sync value to pushSyncValue.
                    PageSet.ChangeSet.Factory(
                        serverChangeSetPath,
                        pageSet,
                        syncChangeSetInfo.ServerChangeSetTokens,
                        syncChangeSetInfo.CurrentSyncValue,
                        pushSyncValue,
                        pageSet.FriendlyName,
                        userId,
                        deviceInfoText);

                    // The callback sees the uncompressed file, before it is deflated.
                    if (callback != null)
                    {
                        callback.OnAboutToPush(serverChangeSetPath);
                    }

                    SyncUtilities.DeflateFile(serverChangeSetPath, compressedServerChangeSetPath, true);

                    // For a push, the vacuum decision uses the compressed change set size. For a
                    // pull, it uses the inflated file.
                    if (SyncUtilities.ShouldVacuumSyncDocument(fileStore.GetSize(compressedServerChangeSetPath)))
                    {
                        pageSet.Execute(db => db.Execute("VACUUM"));
                    }

                    // The server is handed a factory rather than an open stream, so the file is
                    // opened only when it is read. FileMode.Open requires the deflated file to
                    // exist by then.
                    System.IO.Stream StreamFunc() => new System.IO.FileStream(compressedServerChangeSetPath, System.IO.FileMode.Open);

                    // The sync value from GetChangeSetInfo is sent as the base the change set was
                    // built on.
                    Task PushServerChangeSet() => syncServer.PushChanges(
                                                       pageSet.UniqueId.ToString(),
                                                       syncChangeSetInfo.CurrentSyncValue.ToString(),
                                                       StreamFunc,
                                                       cancellationToken);

                    BritezaError pushError = null;

                    // Closing the PageSet allows the change set factory to commit the session in order to edit the changeset
                    // and we have to make sure all references held internally are gone at close time.
                    await pageSet.ExecuteClosed(async () => { pushError = await SnapSyncClient.TrySyncOperation(PushServerChangeSet); });

                    // A failed or cancelled push returns before any pull, so local sync data is
                    // left as it was.
                    if (cancellationToken.IsCancellationRequested || pushError != null)
                    {
                        return new SyncResult(
                            operationType,
                            cancellationToken.IsCancellationRequested,
                            cancellationToken.IsCancellationRequested ? null : pushError);
                    }

                    // When a pull follows, clearing waits until the pulled change set has been
                    // applied.
                    if (!pull)
                    {
                        pageSet.Execute(SyncData.Clear);
                    }
                }
                finally
                {
                    fileStore.DeleteFile(compressedServerChangeSetPath);
                    fileStore.DeleteFile(serverChangeSetPath);
                }
            }

            if (pull)
            {
                var clientChangeSetTokensBytes = SyncableItemTokenSerialization.Deflate(
                    SyncableItemTokenSerialization.SerializeTokens(syncChangeSetInfo.ClientChangeSetTokens.ToArray()),
                    true);
                // After a push the server sits at pushSyncValue, so the pull must start from that
                // value. Without a push, the server is still at the value GetChangeSetInfo
                // reported.
                var expectedSyncValue = push ? pushSyncValue : syncChangeSetInfo.CurrentSyncValue;
                var compressedClientChangeSetPath = System.IO.Path.Combine(appPaths.TempDir, System.IO.Path.GetRandomFileName() + ".gz");

                // CreateNew throws if the file already exists. The random name is what makes it
                // new.
                System.IO.Stream StreamFunc() => new System.IO.FileStream(compressedClientChangeSetPath, System.IO.FileMode.CreateNew);

                var pullError = await SnapSyncClient.TrySyncOperation(() => syncServer.PullChanges(
                                                                            pageSet.UniqueId.ToString(),
                                                                            expectedSyncValue.ToString(),
                                                                            clientChangeSetTokensBytes,
                                                                            pageSet.SyncValue.ToString(),
                                                                            StreamFunc,
                                                                            cancellationToken));

                if (cancellationToken.IsCancellationRequested || pullError != null)
                {
                    return new SyncResult(
                        operationType,
                        cancellationToken.IsCancellationRequested,
                        cancellationToken.IsCancellationRequested ? null : pullError);
                }

                var clientChangeSetPath = System.IO.Path.Combine(appPaths.TempDir, System.IO.Path.GetRandomFileName() + ".scs");

                try
                {
                    SyncUtilities.InflateFile(compressedClientChangeSetPath, clientChangeSetPath);

                    if (callback != null)
                    {
                        callback.OnAboutToPull(clientChangeSetPath);
                    }

                    // Checked before anything is applied. An invalid or newer-format change set
                    // leaves the local page set untouched and returns an error, and the finally
                    // still removes both temp files.
                    var validation = PageSetUtilities.ValidatePageSetVersion(clientChangeSetPath, out _);
                    switch (validation)
                    {
                        case PageSetUtilities.PageSetVersionValidationResult.Invalid:
                            return new SyncResult(
                                operationType,
                                false,
                                new BritezaError("SyncError_Unknown", null));
                        case PageSetUtilities.PageSetVersionValidationResult.NewerVersion:
                            return new SyncResult(
                                operationType,
                                false,
                                new BritezaError("SyncError_ClientVersion", null));
                        default:
                                using (var changeSet = PageSet.ChangeSet.Open(clientChangeSetPath))
                                {
                                    // The change set is applied through a separate PageSet opened
                                    // on the saved path. It and the change set are disposed before
                                    // the temp files are deleted.
                                    using (var pageSetDb = new PageSet(pageSetPath, null, null))
                                    {
                                        try
                                        {
                                            // Only a SyncException becomes an error result. Any
                                            // other exception propagates to the caller, and the
                                            // temp files are still deleted.
                                            changeSet.ApplyTo(pageSetDb);
                                        }
                                        catch (SyncException e)
                                        {
                                            logAction?.Invoke($"Error applying change set to page set: {e.Message}");
                                            return new SyncResult(operationType, false, new BritezaError("SyncError_Unknown", e));
                                        }

                                        // Cleared only after a successful apply, so an apply error
                                        // leaves the pending changes in place.
                                        pageSetDb.Execute(SyncData.Clear);

                                        if (SyncUtilities.ShouldVacuumSyncDocument(fileStore.GetSize(clientChangeSetPath)))
                                        {
                                            pageSetDb.Execute(db => db.Execute("VACUUM"));
                                        }
                                    }
                                }

                                break;
                    }
                }
                finally
                {
                    fileStore.DeleteFile(compressedClientChangeSetPath);
                    fileStore.DeleteFile(clientChangeSetPath);
                }
            }

            // Reached only when every requested direction has completed.
            return new SyncResult(operationType, false);
        }

        /// <summary>
        /// Forces the device's copy onto the server. Unlike Synchronize it never pulls: it compares
        /// all local item tokens with the server's current tokens and pushes whatever
        /// ComputeServerKingMeTokens returns.
        /// </summary>
        public static async Task<SyncResult> KingMe(
            PageSet pageSet,
            ISyncServer syncServer,
            string userId,
            string deviceInfoText,
            ISyncCallback callback = null,
            IAppPaths appPaths = null,
            IFileStore fileStore = null,
            Action<string> logAction = null,
            CancellationToken cancellationToken = default)
        {
            if (appPaths == null)
            {
                appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
            }

            if (fileStore == null)
            {
                fileStore = CoreIoc.Provider.Resolve<IFileStore>();
            }

            var pageSetPath = pageSet.Execute(db => db.DatabasePath);

            var infoResult = await SnapSyncClient.TrySyncOperation(() =>
                SnapSyncClient.GetChangeSetInfo(pageSet, syncServer, cancellationToken, false));

            if (cancellationToken.IsCancellationRequested || !infoResult.Success)
            {
                return new SyncResult(
                    SyncOperationType.None,
                    cancellationToken.IsCancellationRequested,
                    cancellationToken.IsCancellationRequested ? null : infoResult.Error);
            }

            var syncChangeSetInfo = infoResult.Value;

            if (syncChangeSetInfo == null)
            {
                // This is the first time this device is attempting to synchronize this PageSet
                // with the server, so push the entire PageSet to it.
                logAction?.Invoke("Adding PageSet to repo.");

                var pushError = await SnapSyncClient.TrySyncOperation(() =>
                    SnapSyncClient.PushNewDocument(
                        userId,
                        pageSet,
                        pageSetPath,
                        syncServer,
                        cancellationToken));

                return new SyncResult(
                    SyncOperationType.NewDocument,
                    cancellationToken.IsCancellationRequested,
                    cancellationToken.IsCancellationRequested ? null : pushError);
            }

            if (syncChangeSetInfo.SyncChangeStatus == SyncChangeStatus.UpToDate)
            {
                // This is the easy case - the server has already been synchronized with
                // this device, so there's nothing either local or remote to send.
                logAction?.Invoke("PageSet already synchronized.");
                return new SyncResult(SyncOperationType.None, false);
            }
            
            // The server's current tokens arrive compressed. They are inflated and deserialized
            // below, mirroring how pull tokens are serialized and deflated.
            var currentTokensResult =
                await SnapSyncClient.TrySyncOperation(() =>
                    syncServer.GetDocumentCurrentTokensAsync(
                        pageSet.UniqueId.ToString(),
                        syncChangeSetInfo.CurrentSyncValue.ToString(),
                        cancellationToken));

            if (cancellationToken.IsCancellationRequested || !currentTokensResult.Success)
            {
                return new SyncResult(
                    SyncOperationType.None,
                    cancellationToken.IsCancellationRequested,
                    cancellationToken.IsCancellationRequested ? null : currentTokensResult.Error);
            }
            
            var currentTokens = SyncableItemTokenSerialization.DeserializeTokens(
                SyncableItemTokenSerialization.Inflate(currentTokensResult.Value));

            var kingMeTokens =
                ClientCentricSyncModel.ComputeServerKingMeTokens(
                    pageSet.GetSyncableItemTokens(),
                    currentTokens);
            
            // The token comparison does not take the cancellation token, so cancellation is
            // checked again once it finishes.
            if (cancellationToken.IsCancellationRequested)
            {
                return new SyncResult(SyncOperationType.None, true);
            }

            if (logAction != null)
            {
                LogChanges(kingMeTokens.GroupBy(t => t.Deleted).ToDictionary(
                        g => g.Key,
                        g => new List<string>(g.Select(t => $"[{t.SyncIdentifier.Type}] {t.Description} ({t.SyncIdentifier.UniqueId})"))),
                    SyncOperationType.Push,
                    logAction);
            }

            var push = kingMeTokens.Count > 0;

            // This is called before the no-push check, so an unchanged page set gets a new
            // timestamp here even when nothing is pushed. The branch below then replaces that
            // value again.
            SyncValue GetPushSyncValue()
            {
                // If there are no dirty items, don't change the sync hash - this keeps the
                // sync down to a minimum for king me if no updates are needed.
                if (!pageSet.GetDirtySyncableItemTokens().ToList().Any())
                {
                    pageSet.UpdateSyncValue(new SyncValue(DateTime.UtcNow, pageSet.SyncValue.SyncHash));
                }

                return pageSet.SyncValue;
            }

            var pushSyncValue = GetPushSyncValue();

            if (!push)
            {
                // The sync values don't agree but there are no actual changes between client and server,
                // So generate a new sync value and store it now to save time on the next sync.
                // The sync values do not agree because server rejected our previous new sync value as 
                // potentially problematic due to differing clocks between server and client.
                // Now the server is aware of the problem so the date is accepted as is.
                pageSet.UpdateSyncValue(new SyncValue(DateTime.UtcNow));

                pageSet.Execute(SyncData.Clear);

                return new SyncResult(SyncOperationType.None, false);
            }

            var serverChangeSetPath = System.IO.Path.Combine(appPaths.TempDir, $"{System.IO.Path.GetRandomFileName()}.scs");
            var compressedServerChangeSetPath = System.IO.Path.Combine(appPaths.TempDir, $"{System.IO.Path.GetRandomFileName()}.gz");

            try
            {
                // Built from the king-me tokens instead of the server change set tokens. The
                // server's current sync value is still the base.
                PageSet.ChangeSet.Factory(
                    serverChangeSetPath,
                    pageSet,
                    kingMeTokens,
                    syncChangeSetInfo.CurrentSyncValue,
                    pushSyncValue,
                    pageSet.FriendlyName,
                    userId,
                    deviceInfoText);

                SyncUtilities.DeflateFile(serverChangeSetPath, compressedServerChangeSetPath, true);

                if (SyncUtilities.ShouldVacuumSyncDocument(fileStore.GetSize(compressedServerChangeSetPath)))
                {
                    pageSet.Execute(db => db.Execute("VACUUM"));
                }

                System.IO.Stream StreamFunc() => new System.IO.FileStream(compressedServerChangeSetPath, System.IO.FileMode.Open);

                Task PushServerChangeSet() => syncServer.PushChanges(
                    pageSet.UniqueId.ToString(),
                    syncChangeSetInfo.CurrentSyncValue.ToString(),
                    StreamFunc,
                    cancellationToken);


                BritezaError pushError = null;

                // Closing the PageSet allows the change set factory to commit the session in order to edit the changeset
                // and we have to make sure all references held internally are gone at close time.
                await pageSet.ExecuteClosed(async () => { pushError = await SnapSyncClient.TrySyncOperation(PushServerChangeSet); });

                if (cancellationToken.IsCancellationRequested || pushError != null)
                {
                    return new SyncResult(
                        SyncOperationType.Push,
                        cancellationToken.IsCancellationRequested,
                        cancellationToken.IsCancellationRequested ? null : pushError);
                }
                
                // There is no pull here, so sync data is cleared right after a successful push.
                pageSet.Execute(SyncData.Clear);
            }
            finally
            {
                fileStore.DeleteFile(compressedServerChangeSetPath);
                fileStore.DeleteFile(serverChangeSetPath);
            }

            return new SyncResult(SyncOperationType.Push, false);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Keys are the tokens' Deleted flag: true entries are logged as DELETE and false entries
        /// as UPDATE, with deletes first. An empty dictionary logs nothing, not even the operation
        /// header.
        /// </summary>
        private static void LogChanges(
            IReadOnlyDictionary<bool, List<string>> changeDictionary,
            SyncOperationType operation,
            Action<string> logAction)
        {
            if (changeDictionary.Count == 0)
            {
                return;
            }

            logAction?.Invoke($"{operation}:");
            if (changeDictionary.ContainsKey(true))
            {
                foreach (var deletedObject in changeDictionary[true])
                {
                    logAction?.Invoke($"\tDELETE: {deletedObject}");
                }
            }
            if (changeDictionary.ContainsKey(false))
            {
                foreach (var deletedObject in changeDictionary[false])
                {
                    logAction?.Invoke($"\tUPDATE: {deletedObject}");
                }
            }
        }

        #endregion Private Methods
    }
}
