/*
 * Finds which people appear in a symbol and which of its colors can be replaced. A SQLite color
 * database is used when its file exists, with an EMF/WMF image analyzer as the fallback for
 * people. Both finders are created on first use. A background task started by the constructor may
 * download a newer database and swap it in. _syncLock guards that swap, and clearing _repoFinder
 * makes the next lookup open the new file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Utilities;
using Briteza.SymbolColoring;
using Briteza.SymbolColoring.Emf;
using Briteza.SymbolColoring.Interfaces;
using Briteza.SymbolColoring.Sqlite;

namespace Snap.Core.Services.Impl
{
    public class SnapSymbolPeopleColorInfoProvider : ISnapSymbolPeopleColorInfoProvider, IColorReplacementInfoProvider
    {
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<SnapSymbolPeopleColorInfoProvider>>();
        private ISymbolPeopleFinder _analyzer;
        private ISymbolPeopleFinder _repoFinder;
        private ISnapSymbolColorRepositoryProvider _repositoryProvider;

        /// <summary>
        /// Held by both lookup methods while they use the repository finder, and by the update
        /// while it replaces the database file.
        /// </summary>
        private object _syncLock = new object();

        public SnapSymbolPeopleColorInfoProvider() : this(null)
        {
        }

        public SnapSymbolPeopleColorInfoProvider(ISnapSymbolColorRepositoryProvider repositoryProvider)
        {
            _repositoryProvider = repositoryProvider;

            // The update runs in the background; its failures go to FireAndForget with the logger,
            // not to the caller.
            TryUpdateColorRepository().FireAndForget(_logger);
        }

        ISymbolPeopleFinder RepoFinder => _repoFinder ?? (_repoFinder = FactoryRepoFinder());
        ISymbolPeopleFinder Analyzer => _analyzer ?? (_analyzer = FactoryPeopleAnalyzer());

        public ISymbolColorInfo GetSymbolColorInfo(string identifier, byte[] symbolData)
        {
            // Identifiers carry a library prefix; what remains after removing it must parse as an
            // integer symbol id, or the result is null.
            if (int.TryParse(identifier.Replace(LibrarySymbolImageConstants.SymbolIdentifierPrefix, ""), out var id))
            {
                lock (_syncLock)
                {
                    var people = RepoFinder.GetPeopleForSymbol(id, symbolData);
                    // A null list means the repository has no entry, and the analyzer is tried. An
                    // empty list means the symbol is known to have no people, and null is returned
                    // without analysis.
                    if (people != null)
                    {
                        return people.Count > 0 ? new SymbolColorInfo(id, people) : null;
                    }
                }

                // Unlike the repository result, any non-null analyzer list, even an empty one,
                // yields a SymbolColorInfo.
                var analyzerPeople = Analyzer.GetPeopleForSymbol(id, symbolData);
                if (analyzerPeople != null)
                {
                    return new SymbolColorInfo(id, analyzerPeople);
                }
            }

            return null;
        }

        public IColorReplacementInfo GetColorReplacementInfo(string identifier, byte[] symbolData)
        {
            lock (_syncLock)
            {
                // Replacement colors come only from the SQLite repository; with the stub finder
                // this always returns null.
                if (RepoFinder is SqliteSymbolColorRepository repo &&
                    int.TryParse(identifier.Replace(LibrarySymbolImageConstants.SymbolIdentifierPrefix, ""),
                        out var id))
                {
                    var info = repo.GetSymbolColorReplacement(id);
                    if (info != null)
                    {
                        return new SymbolColorReplacementInfo(identifier, info.Colors);
                    }
                }
            }

            return null;
        }

        ISymbolPeopleFinder FactoryRepoFinder()
        {
            // Without a provider the path is empty, which File.Exists rejects, so the stub is
            // used.
            var path = _repositoryProvider?.RepositoryPath ?? "";

            if (File.Exists(path))
            {
                return new SqliteSymbolColorRepository(CoreIoc.Provider.Resolve<SQLite.Net.Interop.ISQLitePlatform>(), path);
            }

            // The stub returns null for every symbol, which sends all people lookups to the
            // analyzer.
            return new StubPeopleFinder();
        }

        ISymbolPeopleFinder FactoryPeopleAnalyzer()
        {
            return new EmfWmfSymbolPeopleAnalyzer(new PCSColorPalette());
        }

        private Task TryUpdateColorRepository()
        {
            if (_repositoryProvider == null)
            {
                return Task.CompletedTask;
            }

            // a Delay before we check for updates, it makes evident the reason to wait for
            // the app to start
            return Task.Run(async () =>
            {
                await Task.Delay(TimeSpan.FromMinutes(5));

                // After the five minute wait, only a SQLite-backed repository is considered for
                // update.
                if (!(RepoFinder is SqliteSymbolColorRepository colorRepo))
                {
                    return;
                }

                var (foundToUpdate, download) = await _repositoryProvider.QueryForUpdate();
                if (!foundToUpdate)
                {
                    return;
                }

                // If either version fails to parse the update is abandoned, and only a strictly
                // newer download continues.
                if (!Version.TryParse(colorRepo.GetRepositoryVersion(), out var currentVersion)
                    || !Version.TryParse(download.Version, out var newVersion))
                {
                    return;
                }

                if (currentVersion >= newVersion)
                    return;

                var webConn = CoreIoc.Provider.Resolve<IWebConnectionStatusService>();
                var downloader = CoreIoc.Provider.Resolve<IWebFileDownloadService>();
                var canReach = await webConn.CanReachHost(download.BinaryUrl, 3000);
                if (!canReach)
                {
                    return;
                }

                var destinationPath = _repositoryProvider.RepositoryPath;
                var colorDbName = Path.GetFileName(destinationPath);

                // The download goes to a Symbols folder under the temp directory; a leftover file
                // there is removed first.
                var downloadPath = Path.Combine(
                    CoreIoc.Provider.Resolve<IAppPaths>().TempDir,
                    "Symbols", colorDbName);
                if (File.Exists(downloadPath))
                {
                    File.Delete(downloadPath);
                }

                var operation = await downloader.DownloadFile(
                    download.BinaryUrl,
                    downloadPath,
                    System.Threading.CancellationToken.None,
                    resumeIfFileExists: false,
                    progressCallback: null,
                    logger: _logger);
                if (!operation)
                {
                    return;
                }

                lock (_syncLock)
                {
                    // The current database is backed up before the repository is disposed, so a
                    // failed move can be undone.
                    var backupFile = destinationPath + ".bck";
                    File.Copy(destinationPath, backupFile);
                    try
                    {
                        // Disposing comes before the delete so the repository no longer holds the
                        // file. Clearing _repoFinder makes the next RepoFinder access open
                        // whatever file is at destinationPath.
                        colorRepo.Dispose();
                        _repoFinder = null;

                        if (File.Exists(destinationPath))
                                File.Delete(destinationPath);

                        File.Move(downloadPath, destinationPath);
                    }
                    catch (Exception e)
                    {
                        _logger.LogWarning(e, "Failed to move the color database file after download, reverting to previous version");
                        // Restores the previous database from the backup; the backup is deleted in
                        // every case afterwards.
                        File.Copy(backupFile, destinationPath);
                    }
                    finally
                    {
                        File.Delete(backupFile);
                    }
                }
            });
        }

        private class StubPeopleFinder : ISymbolPeopleFinder
        {
            public System.Collections.Generic.IReadOnlyList<ISymbolPerson> GetPeopleForSymbol(int symbolId, byte[] symbolData)
            {
                return null;
            }
        }
    }
}
