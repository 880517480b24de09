/*
 * Keeps a writable copy of the bundled symbol color database in the user data folder, and asks the
 * remote symbol service whether color data is offered for download. The copy is made or refreshed
 * once, in the constructor, so RepositoryPath is fixed for the provider's lifetime.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Briteza.SymbolColoring.Sqlite;

namespace Snap.Core.Services.Impl
{
    public class SnapSymbolColorRepositoryProvider : ISnapSymbolColorRepositoryProvider
    {
        public SnapSymbolColorRepositoryProvider()
        {
            RepositoryPath = GetOrExtractColorDatabase();
        }

        public string RepositoryPath { get; }

        /// <summary>
        /// Returns false with null info when the service call fails or lists no color data entry;
        /// otherwise it returns the first color data entry, and the caller compares versions
        /// itself.
        /// </summary>
        public async Task<(bool, DownloadableSymbolSetDataInfo)> QueryForUpdate()
        {
            var quadaDor = CoreIoc.Provider.Resolve<QuadaDorApi>();
            var symbolSetDataResult =
                await QuadaDor.TryOperation(() => quadaDor.GetSymbolSetDataAsync());
            if (!symbolSetDataResult.Success)
            {
                return (false, null);
            }

            var colorSetData = symbolSetDataResult.Value.FirstOrDefault(
                data => data.DataType == SymbolSetDataType.ColorData);
            if (colorSetData == null)
            {
                return (false, null);
            }

            return (true, colorSetData);
        }

        string GetOrExtractColorDatabase()
        {
            System.Version GetRepoVersion(string path)
            {
                using (var repo = new SqliteSymbolColorRepository(CoreIoc.Provider.Resolve<SQLite.Net.Interop.ISQLitePlatform>(), path))
                {
                    // An unparseable version leaves version null.
                    System.Version.TryParse(repo.GetRepositoryVersion(), out var version);
                    return version;
                }
            }

            var appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
            var repoFileName = "symbols.clr";
            var symbolPaths = Path.Combine(appPaths.ReadonlyAppDataDir, "Symbols", repoFileName);
            var localPath = Path.Combine(appPaths.UserDataDir, "Symbols", repoFileName);
            // The first run copies the bundled file; later runs replace the local copy only when
            // the bundled one has a higher version, such as 2.1 over 2.0.
            if (!File.Exists(localPath))
            {
                File.Copy(symbolPaths, localPath);
            }
            else
            {
                // Any failure while reading versions or replacing the file is swallowed, and the
                // local path is still returned.
                try
                {
                    var symbolVersion = GetRepoVersion(symbolPaths);
                    var localVersion = GetRepoVersion(localPath);
                    if (symbolVersion > localVersion)
                    {
                        File.Delete(localPath);
                        File.Copy(symbolPaths, localPath);
                    }
                }
                catch
                {
                }
            }

            return localPath;
        }
    }
}
