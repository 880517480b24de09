using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite.Net.Attributes;
using Snap.Core.Ioc;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Services;
using Snap.Core.Services.Impl;

namespace Snap.Core.Common;

public static class SymbolSetHelper
{
    /// <summary>
    /// Fetches the downloadable list only when the page set names at least one symbol set. Each id
    /// is then installed unless it is already installed or already downloading. The install tokens
    /// are not kept, so the method returns without waiting for the installs.
    /// </summary>
    public static async Task DownloadRelevantSymbolSetsAsync(IPageSetDescriptor pageSet)
    {
        var symbolSetIds =
            CoreIoc.Provider.Resolve<IBundledPageSetService>().GetRelevantSymbolSetIds(pageSet.ContentIdentifier);
        if (symbolSetIds.Any())
        {
            var downloadableSymbolSetInfo = await QuadaDor
                .TryOperation(() => CoreIoc.Provider.Resolve<QuadaDorApi>().GetSymbolSetsAsync());
            // When the list can't be fetched, nothing is installed and no error reaches the
            // caller.
            if (downloadableSymbolSetInfo.Success)
            {
                var downloader = CoreIoc.Provider.Resolve<IDownloaderFactoryService>()
                    .Create<DownloadableSymbolSetInfo>();
                var installedSymbolSets = CoreIoc.Provider.Resolve<ISymbolService>().LibrariesInstalled();
                foreach (var id in symbolSetIds)
                {
                    // don't download if already installed or in progress
                    if (installedSymbolSets.Any(set => set.Guid.Equals(id)) ||
                        downloader.GetInstallsInProgress().Any(token =>
                            token.ItemInfo is DownloadableSymbolSetInfo info && info.Guid.Equals(id)))
                        continue;

                    // Ids missing from the downloadable list are skipped without notice.
                    var downloadableSymbolSet = downloadableSymbolSetInfo.Value.FirstOrDefault(x => x.Guid.Equals(id));
                    if (downloadableSymbolSet is not null)
                        downloader.InstallItemAsync(downloadableSymbolSet, null,
                            (sender, cancelled) => { UpdateCurrentUserPreferredLibraryOrder(downloadableSymbolSet); });
                }
            }
        }
    }

    /// <summary>
    /// Starts installing the symbol set, or attaches the handlers to an install of it already in progress.
    /// </summary>
    /// <returns>The install token already in progress for the symbol set, or the one for the newly started install</returns>
    public static IInstallToken
        DownloadAndInstallSymbolSet(DownloadableSymbolSetInfo desiredSymbolSetInfo,
            OnInstallStateChangedHandler stateChangedHandler = null,
            OnInstallCompletedHandler installCompletedHandler = null)
    {
        var downloader = CoreIoc.Provider.Resolve<IDownloaderFactoryService>()
            .Create<DownloadableSymbolSetInfo>();
        // handle any existing install requests for id
        var installToken = downloader.GetInstallsInProgress().FirstOrDefault(token =>
            token.ItemInfo is DownloadableSymbolSetInfo info && info.Guid.Equals(desiredSymbolSetInfo.Guid));
        // Attaching to the running install avoids a second download. The preferred-order update
        // then comes from that install's own completion handler.
        if (installToken is not null)
        {
            // meaning we are in the midst of installing the requested symbol set
            if (stateChangedHandler is not null)
                installToken.StateChanged += stateChangedHandler;
            if (installCompletedHandler is not null)
                installToken.InstallCompleted += installCompletedHandler;
            return installToken;
        }

        // start a new install request
        return downloader.InstallItemAsync(desiredSymbolSetInfo, stateChangedHandler,
            (sender, cancelled) =>
            {
                // important operation that we are taking responsibility for
                UpdateCurrentUserPreferredLibraryOrder(desiredSymbolSetInfo);

                // now call the callers installCompletedHandler
                installCompletedHandler?.Invoke(sender, cancelled);
            });
    }

    /// <summary>
    /// Sets named in the preferred order come first, in that order. Unlisted sets sort at
    /// int.MaxValue and keep their installed order, because OrderBy is stable. Example: order [B,
    /// A] with installed [A, C, B] gives B, A, C. The result is deferred, so it reflects the state
    /// at enumeration.
    /// </summary>
    public static IEnumerable<SymbolSetProperties> GetOrderedSymbolSetsForCurrentUser(
        ISymbolService symbolService = null, IUser currentUser = null)
    {
        symbolService ??= CoreIoc.Provider.Resolve<ISymbolService>();
        currentUser ??= CoreIoc.Provider.Resolve<IUserService>().CurrentUser;

        var installedSymbolSet = symbolService.LibrariesInstalled();
        if (currentUser is null)
            return installedSymbolSet;

        // A missing order leaves every set at int.MaxValue, so the installed order is returned
        // unchanged.
        var libraryOrder = currentUser.Settings.PreferredLibraryOrder ?? new List<Guid>();
        return installedSymbolSet.OrderBy(item =>
        {
            var index = libraryOrder.IndexOf(item.Guid);
            if (index < 0)
                index = int.MaxValue;
            return index;
        });
    }

    private static void UpdateCurrentUserPreferredLibraryOrder(DownloadableSymbolSetInfo symbolSet)
    {
        var user = CoreIoc.Provider.Resolve<IUserService>().CurrentUser;
        if (user is null)
            return;

        // The stored order is rebuilt only from installed sets, so saved ids of sets not installed
        // are dropped when it is written.
        var orderedIDs = GetOrderedSymbolSetsForCurrentUser(null, user).Select(ss => ss.Guid).ToList();
        // A guid not already among the installed sets (a cancelled install) is appended last.
        if (!orderedIDs.Contains(symbolSet.Guid))
        {
            orderedIDs.Add(symbolSet.Guid);
        }
        user.Settings.PreferredLibraryOrder = orderedIDs;
    }
}
