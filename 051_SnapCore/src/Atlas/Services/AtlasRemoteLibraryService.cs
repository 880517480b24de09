/*
 * Reads a signed-in user's remote library (activities, folders and activity sets) and downloads
 * single activities and thumbnails to local paths. Each public operation first runs
 * EnsurePrepared, which installs a required symbol set if it is absent and then waits until the
 * account's remote content copy is complete, recording the root folder id as it goes.
 * FetchAllContents calls the remote API once for each content kind and turns the results into
 * descriptors stamped with the user's email. DownloadActivity asks the server to convert the
 * activity if needed, then downloads thumbnails and the activity file and reports the outcome only
 * through its callback. A factory below builds the two HTTP client providers that the API object
 * uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Atlas.Interfaces;
using Snap.Core.Atlas.Interfaces.Internal;
using Snap.Core.Atlas.Models;
using Snap.Core.Atlas.Models.Internal;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;

namespace Snap.Core.Atlas.Services
{
    public sealed class AtlasRemoteLibraryService : IAtlasRemoteLibraryService, IAtlasLibraryItemDescriptorProvider, IDisposable
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Parsed once in the constructor from BoardmakerSymbolSetId and compared against installed
        /// and downloadable symbol sets.
        /// </summary>
        private readonly Guid _boardmakerSymbolSetGuid;
        private readonly IWebFileDownloadService _downloadService;
        private readonly IUser _user;

        // not final
        private IAppPaths _appPaths;
        /// <summary>
        /// Built in the constructor; Dispose disposes it and sets it to null.
        /// </summary>
        private AtlasRemoteLibraryApi _atlasRemoteLibraryApi;
        private IWebConnectionStatusService _connectionService;
        /// <summary>
        /// Reset to 0 at the start of every account association check and set only from a completed
        /// content copy, so it stays 0 until preparation has succeeded.
        /// </summary>
        private long _rootFolderId;
        private ISymbolService _symbolService;
        private const string BoardmakerSymbolSetId = "7B8F38D3-0A05-45DB-A0B7-376C14FB8E24";

        public AtlasRemoteLibraryService(IUser user, IWebFileDownloadService downloadService, IAtlasServicesHttpClientProviderFactory atlasServicesHttpClientProviderFactory)
        {
            // The logger comes from the static container rather than from a constructor parameter.
            _logger = CoreIoc.Provider.Resolve<ILogger<AtlasRemoteLibraryService>>();

            _user = user;
            _downloadService = downloadService;
            _boardmakerSymbolSetGuid = new Guid(BoardmakerSymbolSetId);
            // Both providers get GetAccessToken as their token callback, so they fetch the current
            // token on demand; it is null whenever no web connection is available.
            _atlasRemoteLibraryApi = new AtlasRemoteLibraryApi(atlasServicesHttpClientProviderFactory.CreateSnapServicesHttpClientProvider(GetAccessToken), atlasServicesHttpClientProviderFactory.CreateBmServicesHttpClientProvider(GetAccessToken));
        }

        /// <summary>
        /// This and the next two services are resolved from the container on first use and then
        /// cached in their fields through ??=.
        /// </summary>
        private IAppPaths AppPaths => _appPaths ??= CoreIoc.Provider.Resolve<IAppPaths>();

        private IWebConnectionStatusService ConnectionService => _connectionService ??= CoreIoc.Provider.Resolve<IWebConnectionStatusService>();

        private ISymbolService SymbolService => _symbolService ??= CoreIoc.Provider.Resolve<ISymbolService>();

        /// <summary>
        /// Returns null when a login prompt is allowed but does not produce a login, when
        /// preparation fails, or when all three content fetches fail; otherwise returns whatever
        /// was gathered, even if only part of it.
        /// </summary>
        public async Task<IEnumerable<IAtlasLibraryItemDescriptor>> FetchAllContents(bool allowLoginPrompt, Action<AtlasLibraryFetchState> fetchStateCallback, CancellationToken cancellationToken)
        {
            fetchStateCallback?.Invoke(AtlasLibraryFetchState.Authorizing);

            // With allowLoginPrompt false, no login is attempted and the method continues to
            // preparation regardless of the token.
            if (allowLoginPrompt && !await EnsureLoggedIn(cancellationToken))
            {
                return null;
            }

            if (!await EnsurePrepared(fetchStateCallback, cancellationToken))
            {
                return null;
            }

            var contentList = new List<IAtlasLibraryItemDescriptor>();
            // Every descriptor built below is stamped with this address as its owner; the other
            // fields are copied from the API results.
            string ownerEmailAddress = _user.Settings.MyTbdEmailAddress;

            fetchStateCallback?.Invoke(AtlasLibraryFetchState.Fetching);

            int failCount = 0;

            try
            {
                List<AtlasLibraryActivityDescriptor> activities = await _atlasRemoteLibraryApi.GetActivitiesAsync(cancellationToken);
                contentList.AddRange(
                    activities.Select(
                        (AtlasLibraryActivityDescriptor activity) =>
                            new AtlasLibraryActivityDescriptor(
                                activity.Id,
                                activity.ParentFolderId,
                                activity.Name,
                                activity.ThumbnailUri,
                                ownerEmailAddress,
                                activity.LastUpdatedEst)));
            }
            catch (Exception e)
            {
                // Each of the three fetch blocks adds at most one to failCount, so one failing
                // kind does not stop the other two.
                failCount++;
                _logger.LogError(e, "Failed to fetch activities.");
            }

            try
            {
                List<AtlasLibraryFolderDescriptor> folders = await _atlasRemoteLibraryApi.GetFoldersAsync(cancellationToken);
                contentList.AddRange(
                    folders.Select(
                        (AtlasLibraryFolderDescriptor folder) =>
                            new AtlasLibraryFolderDescriptor(
                                folder.Id,
                                folder.ParentFolderId,
                                folder.Name,
                                folder.ThumbnailUri,
                                ownerEmailAddress,
                                folder.ParentFolderName)));
            }
            catch (Exception e)
            {
                failCount++;
                _logger.LogError(e, "Failed to fetch folders.");
            }

            try
            {
                List<AtlasLibraryActivitySetDescriptor> activitySets = await _atlasRemoteLibraryApi.GetActivitySetsAsync(cancellationToken);
                // If activity sets come back null, nothing is added and this block does not count
                // as a failure.
                if (activitySets != null)
                {
                    contentList.AddRange(
                        activitySets.Select(
                            (AtlasLibraryActivitySetDescriptor activitySet) =>
                                new AtlasLibraryActivitySetDescriptor(activitySet.Id, activitySet.ParentFolderId, activitySet.Name, activitySet.ThumbnailUri, ownerEmailAddress)));
                    // Each set's activities are requested one set at a time, and their
                    // ParentFolderId is replaced with the set's Id so they appear nested under the
                    // set. If one of these requests throws, the sets and any activities already
                    // added stay in the list, the remaining sets are skipped, and the block counts
                    // as one failure.
                    foreach (AtlasLibraryActivitySetDescriptor activitySetDescriptor in activitySets)
                    {
                        ActivitySetActivityList activitySetActivityList = await _atlasRemoteLibraryApi.GetActivitySetActivitiesAsync(activitySetDescriptor.Id, cancellationToken);
                        contentList.AddRange(
                            activitySetActivityList.Activities.Select(
                                (AtlasLibraryActivityDescriptor activity) =>
                                    new AtlasLibraryActivityDescriptor(
                                        activity.Id,
                                        activitySetDescriptor.Id,
                                        activity.Name,
                                        activity.ThumbnailUri,
                                        ownerEmailAddress,
                                        activity.LastUpdatedEst)));
                    }
                }
            }
            catch (Exception e)
            {
                failCount++;
                _logger.LogError(e, "Failed to fetch activity sets.");
            }

            // Example: activities throw, folders succeed and sets throw, so failCount is 2 and the
            // list holding only folders is returned; null comes back only when failCount reaches
            // 3.
            return failCount == 3 ? null : contentList;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it or observe exceptions; success,
        /// failure and cancellation are reported only through callback, so a null callback leaves
        /// no way to learn the outcome.
        /// </summary>
        public async void DownloadActivity(AtlasLibraryActivity activity,
            Uri destinationActivityLocalUri,
            Uri destinationThumbnailLocalUri,
            IEnumerable<Tuple<Uri, Uri>> folderRemoteAndLocalThumbnailUris,
            CancellationToken cancellationToken,
            AtlasLibraryActivityMainThreadDownloadCallback callback = null)
        {
            long activityToDownloadId = activity.Id;
            Uri activityToDownloadThumbnailUri = activity.ThumbnailUri;
            try
            {
                if (!await EnsurePrepared(null, cancellationToken))
                {
                    callback?.OnOperationCompleted(false, new AtlasLibraryException($"Error attempting to download activity {activityToDownloadId}"));
                    return;
                }

                ActivityConversionStatus status;
                try
                {
                    // A throwing status query is taken to mean the activity has not been converted
                    // yet, which starts a conversion. If the second query after conversion throws,
                    // the outer catch reports it as a download error.
                    status = await _atlasRemoteLibraryApi.GetActivityConversionStatusAsync(activityToDownloadId, cancellationToken);
                }
                catch
                {
                    // ConvertActivity has already reported its failure through the callback, so
                    // this path only returns.
                    if (!await ConvertActivity(activityToDownloadId, cancellationToken, callback))
                    {
                        return;
                    }

                    status = await _atlasRemoteLibraryApi.GetActivityConversionStatusAsync(activityToDownloadId, cancellationToken);
                }

                string activityToDownloadSasUri = status.SasUri;

                if (callback != null)
                {
                    callback.DownloadState = AtlasLibraryActivityDownloadState.Downloading;
                }

                // Downloads run in sequence: folder thumbnails, then the activity thumbnail, then
                // the activity file. Only the last one gets true and the callback for progress;
                // the thumbnail downloads get the logger instead. The boolean results of
                // DownloadFile are not checked here.
                foreach ((Uri remoteUri, Uri localUri) in folderRemoteAndLocalThumbnailUris)
                {
                    await _downloadService.DownloadFile(remoteUri.OriginalString, localUri.OriginalString, cancellationToken, false, null, _logger);
                }

                await _downloadService.DownloadFile(activityToDownloadThumbnailUri.OriginalString, destinationThumbnailLocalUri.OriginalString, cancellationToken, false, null, _logger);

                await _downloadService.DownloadFile(activityToDownloadSasUri, destinationActivityLocalUri.OriginalString, cancellationToken, true, callback, null);
            }
            catch (OperationCanceledException e)
            {
                // Cancellation passes true as the first argument, while the failure paths in this
                // method pass false.
                callback?.OnOperationCompleted(true, e);
            }
            catch (Exception e)
            {
                callback?.OnOperationCompleted(false, new AtlasLibraryException($"Error attempting to download activity {activityToDownloadId}", e));
            }
        }

        public async Task<byte[]> GetThumbnailBytes(Uri remoteThumbnailUri, CancellationToken cancellationToken)
        {
            // A randomly named file in the app temp directory gives each call its own path.
            string tmpThumbnailPath = Path.Combine(AppPaths.TempDir, Path.GetRandomFileName());

            // Creates the empty target file and closes its handle at once, so the download writes
            // to a path that already exists.
            using (File.Create(tmpThumbnailPath))
            {
            }

            try
            {
                // A false result from the download service becomes a null return, not an
                // exception.
                if (!await _downloadService.DownloadFile(remoteThumbnailUri.OriginalString, tmpThumbnailPath, cancellationToken, false, null, _logger))
                {
                    return null;
                }

                return File.ReadAllBytes(tmpThumbnailPath);
            }
            finally
            {
                // Runs on success, on a null return and on an exception, so no temp file is left
                // behind.
                File.Delete(tmpThumbnailPath);
            }
        }

        public long GetRootFolderId()
        {
            return _rootFolderId;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        private async Task<bool> EnsureLoggedIn(CancellationToken cancellationToken)
        {
            // A non-empty token skips the login prompt. When offline, GetAccessToken returns null,
            // so the user login path is taken.
            if (!string.IsNullOrEmpty(await GetAccessToken(cancellationToken)))
            {
                return true;
            }

            return await _user.EnsureUserLoggedIn(cancellationToken);
        }

        /// <summary>
        /// Starts a server-side conversion and polls its status until it reads "Completed" or
        /// reports an error code. Returns false after telling the callback about the failure.
        /// </summary>
        private async Task<bool> ConvertActivity(long activityToDownloadId, CancellationToken cancellationToken, AtlasLibraryActivityMainThreadDownloadCallback callback = null)
        {
            if (callback != null)
            {
                callback.DownloadState = AtlasLibraryActivityDownloadState.Converting;
            }

            await _atlasRemoteLibraryApi.ConvertActivityAsync(activityToDownloadId, cancellationToken);
            int errorCode = 0;
            string status = string.Empty;
            // Only status queries that throw count against this limit. Successful queries that are
            // not yet "Completed" keep the loop going with no delay between polls.
            var maxRetryAttempts = 50;

            while (errorCode == 0 && status != "Completed")
            {
                ActivityConversionStatus conversionStatus;

                try
                {
                    conversionStatus = await _atlasRemoteLibraryApi.GetActivityConversionStatusAsync(activityToDownloadId, cancellationToken);
                }
                catch
                {
                    // Pre-decrement from 50 means the method gives up on the 50th query that
                    // throws.
                    if (--maxRetryAttempts == 0)
                    {
                        callback?.OnOperationCompleted(false, new AtlasLibraryException($"Reached max number of attempts trying to get activity URL for download for activity  {activityToDownloadId}"));
                        return false;
                    }

                    // Skipping the assignments leaves status and errorCode as they were, so the
                    // loop condition is checked against the last good values.
                    continue;
                }

                status = conversionStatus.Status;
                errorCode = conversionStatus.ErrorCode;
                if (errorCode != 0)
                {
                    callback?.OnOperationCompleted(false,
                        new AtlasLibraryException($"Error attempting to download activity {activityToDownloadId}: " +
                                                  $"ErrorCode={errorCode}, " +
                                                  $"Status={status}," +
                                                  $"StatusMessage={conversionStatus.StatusMessage}"));
                    return false;
                }

                // Progress is reported against a fixed total of 100.
                callback?.OnProgressChanged((long)conversionStatus.Progress, 100);
            }

            return true;
        }

        /// <summary>
        /// The symbol set check runs before account association, and association is not attempted
        /// if the symbol set step fails.
        /// </summary>
        private async Task<bool> EnsurePrepared(Action<AtlasLibraryFetchState> fetchStateCallback, CancellationToken cancellationToken)
        {
            if (!await EnsureSymbolSetPrepared(fetchStateCallback, cancellationToken))
            {
                return false;
            }
            if (!await EnsureAccountAssociationPrepared(fetchStateCallback, cancellationToken))
            {
                return false;
            }

            return true;
        }

        private async Task<bool> EnsureSymbolSetPrepared(Action<AtlasLibraryFetchState> fetchStateCallback, CancellationToken cancellationToken)
        {
            // If the set is already installed the method returns at once and no one-time-init
            // state is reported.
            if (SymbolService.LibrariesInstalled().FirstOrDefault((SymbolSetProperties ssp) => _boardmakerSymbolSetGuid.Equals(ssp.Guid)) != null)
            {
                //this step is done
                return true;
            }

            fetchStateCallback?.Invoke(AtlasLibraryFetchState.PerformingOneTimeInit);

            //look up remote symbol set
            IReadOnlyList<DownloadableSymbolSetInfo> symbolSets = (await QuadaDor.TryOperation(() => CoreIoc.Provider.Resolve<QuadaDorApi>().GetSymbolSetsAsync(cancellationToken))).Value;
            // A null Value from the lookup makes symbolSets null, and the null-conditional turns
            // that into a false return through the next check.
            DownloadableSymbolSetInfo boardmakerSymbolSetInfo = symbolSets?.FirstOrDefault((DownloadableSymbolSetInfo x) => x.Guid.Equals(_boardmakerSymbolSetGuid));
            if (boardmakerSymbolSetInfo == null)
            {
                return false;
            }

            // The completion source turns the callback-based install into something awaitable. Its
            // result is true unless the install reports cancellation.
            var tcs = new TaskCompletionSource<bool>();

            IInstallToken installToken = SymbolSetHelper.DownloadAndInstallSymbolSet(
                boardmakerSymbolSetInfo,
                null,
                (IInstallToken sender, bool wasCancelled) =>
                {
                    tcs.SetResult(!wasCancelled);
                });

            // The background poller cancels the install if the token fires before tcs completes;
            // if the token is already cancelled, it cancels immediately.
            PollForCancellation(
                cancellationToken,
                () => tcs.Task.IsCompleted,
                installToken.CancelInstallation);

            // Completes only when the install callback calls SetResult.
            return await tcs.Task;
        }

        private async Task<bool> EnsureAccountAssociationPrepared(Action<AtlasLibraryFetchState> fetchStateCallback, CancellationToken cancellationToken)
        {
            try
            {
                _rootFolderId = 0;
                ContentCopyResult contentCopyResult = await GetIsContentCopyDone(cancellationToken);
                if (contentCopyResult.Success)
                {
                    _rootFolderId = contentCopyResult.FolderId;
                    return true;
                }

                fetchStateCallback?.Invoke(AtlasLibraryFetchState.PerformingOneTimeInit);

                // After asking the server to integrate the user, the loop polls up to MAX_WAIT_SEC
                // times with a one-second delay, about a minute plus request time, before giving
                // up with false.
                await _atlasRemoteLibraryApi.IntegrateUserAsync(cancellationToken);

                const int MAX_WAIT_SEC = 60;
                for (int loopCount = 0; loopCount < MAX_WAIT_SEC; loopCount++)
                {
                    contentCopyResult = await GetIsContentCopyDone(cancellationToken);
                    if (contentCopyResult.Success)
                    {
                        _rootFolderId = contentCopyResult.FolderId;
                        return true;
                    }

                    // If the token is cancelled, this delay throws, and the catch below turns that
                    // into false.
                    await Task.Delay(1000, cancellationToken);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// A query that throws maps to not done. "Complete" maps to success with the server's
        /// folder id, "Failed" throws, and any other status maps to not done, so the caller keeps
        /// polling.
        /// </summary>
        private async Task<ContentCopyResult> GetIsContentCopyDone(CancellationToken cancellationToken)
        {
            ContentCopyStatus status;
            try
            {
                status = await _atlasRemoteLibraryApi.GetContentCopyStatusAsync(cancellationToken);
            }
            catch
            {
                return new ContentCopyResult { Success = false };
            }

            switch (status.Status)
            {
                case "Complete":
                    return new ContentCopyResult { Success = true, FolderId = status.FolderId };
                case "Failed":
                    throw new Exception("Failed copying content");
                default:
                    return new ContentCopyResult { Success = false };
            }
        }

        private async Task<string> GetAccessToken(CancellationToken cancellationToken)
        {
            // When offline this returns null without asking the user service for a token.
            if (!ConnectionService.IsWebConnectionAvailable())
            {
                return null;
            }

            UserLoginInfo tokenResult = (await _user.GetQuadaDorTokenAsync(cancellationToken))?.LatestLoginInfo;

            return tokenResult?.AccessToken;
        }

        /// <summary>
        /// Only the disposing path releases the API client. A second Dispose does nothing harmful
        /// because the field is already null.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            _atlasRemoteLibraryApi?.Dispose();
            _atlasRemoteLibraryApi = null;
        }

        /// <summary>
        /// Runs a background loop that checks terminationDelegate every frequencyMs milliseconds
        /// (200 by default). It exits once the delegate returns true, or calls cancelAction once
        /// when the token is cancelled.
        /// </summary>
        private void PollForCancellation(CancellationToken cancellationToken,
            Func<bool> terminationDelegate, Action cancelAction, int frequencyMs = 200)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                cancelAction();
                return;
            }

            Task.Run(async () =>
            {
                while (!terminationDelegate())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        cancelAction();
                        break;
                    }

                    try
                    {
                        // A cancelled delay throws TaskCanceledException; swallowing it lets the
                        // next loop pass see the cancellation and call cancelAction.
                        await Task.Delay(frequencyMs, cancellationToken);
                    }
                    catch (TaskCanceledException)
                    {
                    }
                }
            }).FireAndForget(_logger);
        }

        /// <summary>
        /// Result of one content-copy check; FolderId is meaningful only when Success is true.
        /// </summary>
        private struct ContentCopyResult
        {
            public bool Success { get; set; }
            public long FolderId { get; set; }
        }
    }

    /// <summary>
    /// Each call builds a new provider with its own typed logger, the shared global settings and
    /// the token callback it was given.
    /// </summary>
    public sealed class AtlasServicesHttpClientProviderFactory : IAtlasServicesHttpClientProviderFactory
    {
        private readonly IGlobalSettings _globalSettings;
        private readonly ILoggerFactory _loggerFactory;

        public AtlasServicesHttpClientProviderFactory(ILoggerFactory loggerFactory, IGlobalSettings globalSettings)
        {
            _loggerFactory = loggerFactory;
            _globalSettings = globalSettings;
        }

        public IAtlasSnapServicesHttpClientProvider CreateSnapServicesHttpClientProvider(Func<CancellationToken, Task<string>> getTokenAsync)
        {
            return new AtlasSnapServicesHttpClientProvider(_loggerFactory.CreateLogger<AtlasSnapServicesHttpClientProvider>(), _globalSettings, getTokenAsync);
        }

        public IAtlasBmServicesHttpClientProvider CreateBmServicesHttpClientProvider(Func<CancellationToken, Task<string>> getTokenAsync)
        {
            return new AtlasBmServicesHttpClientProvider(_loggerFactory.CreateLogger<AtlasBmServicesHttpClientProvider>(), _globalSettings, getTokenAsync);
        }
    }

}
