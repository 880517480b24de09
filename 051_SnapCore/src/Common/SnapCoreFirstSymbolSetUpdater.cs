/*
 * Installs an extended symbol set in the background at startup if it is not already present.
 * DoActionAsync starts the work and returns at once. The work waits three minutes, creates a
 * SymbolSetAutoUpdater kept for disposal, and checks the installed libraries for the set's Guid.
 * If the set is missing, it fetches the available sets and hands the matching one to the
 * installer.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Services;
using Snap.Core.Utilities;

namespace Snap.Core.Common
{
    public sealed class SnapCoreFirstSymbolSetUpdater : IAsyncStartupAction, IDisposable
    {
        private static readonly Guid SnapExtendedSymbolsGuid = new Guid("7A1A3C6F-2D73-43A5-B4A6-852CB0862E7A");
        private readonly ILogger _logger;
        private readonly QuadaDorApi _quadaDorApi;
        private readonly ISymbolService _symbolService;
        private SymbolSetAutoUpdater _updater;

        public SnapCoreFirstSymbolSetUpdater(
            ILogger<SnapCoreFirstSymbolSetUpdater> logger,
            QuadaDorApi quadaDorApi,
            ISymbolService symbolService)
        {
            _logger = logger;
            _quadaDorApi = quadaDorApi;
            _symbolService = symbolService;
        }

        /// <summary>
        ///     Starts installing the extended symbol set in the background
        /// </summary>
        public Task DoActionAsync()
        {
            // The task is handed to FireAndForget with the logger instead of being awaited, so
            // startup does not wait for the delay or the download.
            InstallExtendedSymbolSetAsync(_quadaDorApi, _symbolService).FireAndForget(_logger);
            return Task.CompletedTask;
        }

        /// <summary>
        ///     Downloads and installs the extended symbol set if it is not installed yet
        /// </summary>
        private async Task InstallExtendedSymbolSetAsync(QuadaDorApi quadaDorApi, ISymbolService symbolService)
        {
            await Task.Delay(TimeSpan.FromMinutes(3)).ConfigureAwait(false);

            _updater = new SymbolSetAutoUpdater(quadaDorApi, symbolService);
            if (symbolService.LibrariesInstalled().Any(x => x.Guid.Equals(SnapExtendedSymbolsGuid)))
                return;

            var extendedSymbolSet = (await QuadaDor.TryOperation(() => quadaDorApi.GetSymbolSetsAsync()).ConfigureAwait(false))
                .Value.FirstOrDefault(x => x.Guid.Equals(SnapExtendedSymbolsGuid));

            SymbolSetHelper.DownloadAndInstallSymbolSet(extendedSymbolSet, null);
        }

        public void Dispose()
        {
            // _updater is set only after the delay, so it may still be null here.
            _updater?.Dispose();
            _updater = null;
            GC.SuppressFinalize(this);
        }
    }
}
