/*
 * Downloads and installs one symbol set through the install-state machine of InstallTokenBase,
 * with dependencies resolved from CoreIoc. The downloading state reads the binary URL and size
 * from the item. The file lands in a shared temp Symbols folder, named by the MD5 hash of the URL
 * plus an allowed extension. The installing state passes that same path to the symbol service and
 * sets Installed or InstallFailed. It then deletes the downloaded file and reports completion. The
 * path is rebuilt from the URL on each call, so every call for one item yields the same file.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using Snap.Core.Common;
using Snap.Core.IO;
using Snap.Core.Ioc;

namespace Snap.Core.Services.Impl
{
    public class SymbolSetInstallToken : InstallTokenBase
    {
        #region Properties

        private readonly ILogger _logger;
        private readonly IAppPaths _appPaths;
        private readonly IFileStore _fileStore;

        #endregion

        public SymbolSetInstallToken(DownloadableSymbolSetInfo symbolSetInfo)
          : base(symbolSetInfo)
        {
            _logger = CoreIoc.Provider.Resolve<ILogger<SymbolSetInstallToken>>();
            _appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
            _fileStore = CoreIoc.Provider.Resolve<IFileStore>();
        }

        protected override ILogger Logger => _logger;

        public override string GetDestinationFilePath(IDownloadableItemInfo info)
        {
            // An item that is not a symbol set gets an empty path.
            if (!(info is DownloadableSymbolSetInfo symbolSetInfo))
                return "";

            var destinationFolder = GetDestinationFolder(symbolSetInfo);
            // Creates the folder as a side effect of every call.
            _fileStore.EnsureFolderExists(destinationFolder);
            var extension = GetSupportedSymbolSetExtension(symbolSetInfo);
            // Hashing the URL makes the name repeatable; a URL ending in "/set.ZIP" gives the hash
            // followed by ".zip".
            var tempFileName = symbolSetInfo.SymbolSetBinaryUrl.GetMD5HashString() + extension;

            return _fileStore.PathCombine(destinationFolder, tempFileName);
        }

        private string GetSupportedSymbolSetExtension(DownloadableSymbolSetInfo symbolSetInfo)
        {
            // A relative or malformed URL fails here and yields no extension.
            var isUriValid = Uri.TryCreate(symbolSetInfo.SymbolSetBinaryUrl, UriKind.Absolute, out Uri result);

            if (isUriValid)
            {
                var normalizedExtension = NormalizePathExtension(Path.GetExtension(result.AbsolutePath));

                if (normalizedExtension != null)
                    return normalizedExtension;
            }

            return string.Empty;
        }

        private string NormalizePathExtension(string extension)
        {
            if (string.IsNullOrWhiteSpace(extension))
                return null;

            extension = extension.ToLowerInvariant();

            // Only these two extensions are kept; ".bin" or none returns null, which the caller
            // turns into an empty extension.
            if (extension != ".zip"
                && extension != ".db3")
                return null;

            return extension;
        }

        private string GetDestinationFolder(IDownloadableItemInfo itemInfo)
        {
            // The folder is the same for every item: TempDir combined with "Symbols".
            return _fileStore.PathCombine(_appPaths.TempDir, "Symbols");
        }

        protected override InstallStateBase FactoryInstallingState() => new DownloadableSymbolSetInfoInstallingState(this);

        protected override InstallStateBase FactoryDownloadingState() => new DownloadableSymbolSetInfoDownloadingState(this);

        protected override Task<bool> CanReachDownloadServer(int timeout, CancellationToken cancellationToken)
        {
            // An item that is not a symbol set is reported unreachable without any network check.
            if (!(ItemInfo is DownloadableSymbolSetInfo downloadableSymbol))
            {
                return Task.FromResult(false);
            }

            // Reachability is tested against the binary URL itself.
            return CoreIoc.Provider.Resolve<IWebConnectionStatusService>().CanReachHost(downloadableSymbol.SymbolSetBinaryUrl, timeout, cancellationToken);
        }

        #region Private class - Preparing/Downloading/Installing States

        private class DownloadableSymbolSetInfoInstallingState : InstallStateBase
        {
            private readonly ILogger<DownloadableSymbolSetInfoInstallingState> _logger;

            public DownloadableSymbolSetInfoInstallingState(InstallTokenBase parentToken) : base(parentToken)
            {
                _logger = CoreIoc.Provider.Resolve<ILogger<DownloadableSymbolSetInfoInstallingState>>();
            }

            public override InstallState State => InstallState.InstallInProgress;

            public override async Task Start()
            {
                var symbolService = CoreIoc.Provider.Resolve<ISymbolService>();
                // This state only works for symbol sets; any other item type throws before
                // anything is installed.
                if (!(_parentToken.ItemInfo is DownloadableSymbolSetInfo symbolSetInfo))
                {
                    throw new NotImplementedException($"Error: Cannot start installing symbol set. {_parentToken.ItemInfo.DisplayName} is NOT of type {typeof(DownloadableSymbolSetInfo)}");
                }

                var success = false;
                Exception exception = null;

                try
                {
                    // The library update runs on the thread pool, and ConfigureAwait(false) lets
                    // the rest of this method continue off the original context.
                    success = await Task.Run(() => symbolService.AddOrUpdateLibrary(symbolSetInfo.Guid, _parentToken.GetDestinationFilePath(symbolSetInfo), null)).ConfigureAwait(false);
                }
                catch(Exception e)
                {
                    // The exception is kept for the failure log; if the update merely returns
                    // false, the exception stays null.
                    exception = e;
                }

                if (success)
                    _parentToken.SetState(new InstalledState(_parentToken));
                else
                {
                    _logger.LogError(exception, "Failed to install symbol set");
                    _parentToken.SetState(new InstallFailedState(_parentToken));
                }

                // The downloaded file is deleted after both success and failure.
                _parentToken.DeleteDownloadedFile(_parentToken.ItemInfo);
                _parentToken.OnInstallCompleted(false);
            }
        }

        private class DownloadableSymbolSetInfoDownloadingState : DownloadingState
        {
            public DownloadableSymbolSetInfoDownloadingState(InstallTokenBase parentToken) : base(parentToken)
            {
            }

            protected override string GetDownloadUrl(IDownloadableItemInfo itemInfo)
            {
                if (!(itemInfo is DownloadableSymbolSetInfo symbolSet))
                {
                    // A non-symbol-set item gets an empty URL.
                    return "";
                }
                return symbolSet.SymbolSetBinaryUrl;
            }

            protected override long GetDownloadSize(IDownloadableItemInfo itemInfo)
            {
                if (!(itemInfo is DownloadableSymbolSetInfo symbolSet))
                {
                    // A non-symbol-set item reports a size of 0.
                    return 0;
                }
                return symbolSet.SymbolSetBinaryFileSizeInBytes;
            }
        }
        #endregion
    }
}
