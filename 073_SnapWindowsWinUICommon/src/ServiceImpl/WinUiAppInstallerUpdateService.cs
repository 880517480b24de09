using Windows.ApplicationModel;
using Windows.Data.Xml.Dom;
using Windows.Foundation;
using Windows.Management.Deployment;

using Microsoft.Extensions.Logging;

using MvvmCross.ViewModels;

using Snap.Core.Ioc;
using Snap.Core.Services;

using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Snap.Windows.WinUI.Common.ServiceImpl;

/// <summary>
/// Generic package update service-checker for app installer sources (e.g. UWP apps, and WinUI 3 packaged, unpackaged, and self-contained apps). 
/// Handles the Windows-specific magic for you.
/// <para/>See https://learn.microsoft.com/en-us/windows/msix/app-installer/update-packaged-desktop-apps-net
/// </summary>
/// <remarks>
/// On WinUI3 self-contained (non-MSIX packaged), it's necessary to add a registry key update mechanism must be enabled:
/// <code>
/// All appinstaller based updaters must enable eventing updates through the registry.
/// Once this key is set, clean uninstall of the app is broken. The key can be deleted to restore the behavior.
/// This key needs to be set AFTER the initial creation of the package or callback will fail.
/// This key does not impact the detection of the update through polling.
///
/// REG ADD "HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\InstallService\Tasks\µwaw_PACKAGE_FAMILY_NAME_Update" /V AppInstallerUri /T REG_SZ /D URL_OF_.appinstaller_file
/// </code>
/// </remarks>
// Note: not using Windows App SDK DeploymentManager.CheckUpdateAvailabilityAsync() as this requires deployment view controls that are WinUI 3/WAS 1.4 only and incompatible with WinUI 2.
public abstract class WinUiAppInstallerUpdateService : MvxNotifyPropertyChanged, IAppUpdateService
{
    /// <summary>
    /// Compared with the battery provider's value as a percentage, so updates are refused below 10%
    /// charge.
    /// </summary>
    private const float MinBatteryLevelForUpdate = 10; // %ge

    private readonly ILogger _logger;
    private readonly Func<Task<Uri>> _appInstallerFileUriProvider;

    private readonly Lazy<IAppPaths> _appPaths;
    private readonly Func<float> _batteryLevelProvider;
    private readonly Lazy<IWebFileDownloadService> _downloadService;
    private readonly Lazy<IWebConnectionStatusService> _webConnectionStatusService;

    /// <summary>
    /// The services are resolved on first use, so the service can be built before they are registered.
    /// </summary>
    protected WinUiAppInstallerUpdateService(ILogger logger, Func<Task<Uri>> appInstallerFileUriProvider, Func<float> batteryLevelProvider)
    {
        _logger = logger;
        _appInstallerFileUriProvider = appInstallerFileUriProvider;
        _batteryLevelProvider = batteryLevelProvider;
        _appPaths = new Lazy<IAppPaths>(() => CoreIoc.Provider.Resolve<IAppPaths>());
        _downloadService = new Lazy<IWebFileDownloadService>(() => CoreIoc.Provider.Resolve<IWebFileDownloadService>());
        _webConnectionStatusService = new Lazy<IWebConnectionStatusService>(() => CoreIoc.Provider.Resolve<IWebConnectionStatusService>());
    }

    /// <summary>
    /// Gets the version of the app update available, or null if none is available.
    /// </summary>
    public async Task<Version> GetLatestVersionAsync(CancellationToken ct = default)
    {
        try
        {
            // A random name under the temp dir keeps concurrent checks apart. The finally block
            // deletes the file whatever the outcome.
            var downloadedFile = Path.Combine(_appPaths.Value.TempDir, Path.GetRandomFileName());
            try
            {
                var source = await _appInstallerFileUriProvider();
                // ConfigureAwait(false) means the rest of this method may run off the UI thread,
                // so it must not touch UI state.
                var downloadFileResult = await _downloadService.Value.DownloadFile(
                    source.AbsoluteUri,
                    downloadedFile,
                    ct,
                    resumeIfFileExists: false).ConfigureAwait(continueOnCapturedContext: false);

                // A failed download leaves nothing to parse. Null tells callers that no newer
                // version is known.
                if (!downloadFileResult)
                {
                    _logger.LogError("WinUI app update check: Could not download app installer file.");
                    return null;
                }

                var fileContent = File.ReadAllText(downloadedFile);
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(fileContent);
                // Only the first AppInstaller element is used. Its Version attribute is the
                // version the manifest offers.
                var appInstallerElement = xmlDoc.GetElementsByTagName(@"AppInstaller")
                    .FirstOrDefault();
                if (appInstallerElement == null)
                {
                    _logger.LogError("WinUI app update check: Downloaded app installer file did not include an 'AppInstaller' element, so could not be processed correctly.");
                    return null;
                }

                var versionStr = appInstallerElement.Attributes?.GetNamedItem(@"Version")?.InnerText;
                if (string.IsNullOrEmpty(versionStr))
                {
                    _logger.LogError("WinUI app update check: App installer file's AppInstaller element did not contain a 'Version' attribute, so could not be processed correctly.");
                    return null;
                }

                return new Version(versionStr);
            }
            finally
            {
                // File.Delete does not throw for a missing file, which is the case when the
                // download never created it.
                File.Delete(downloadedFile);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "WinUI app update check: Error occurred.");
            return null;
        }
    }

    /// <summary>
    /// Determine if an app update is available.
    /// </summary>
    public async Task<bool> IsUpdateAvailableAsync(CancellationToken ct = default)
    {
        // A failed check counts as "no update" rather than an error.
        var toVersion = await GetLatestVersionAsync(ct);
        if (toVersion == null)
        {
            return false;
        }

        return CanUpdateToVersion(toVersion);
    }

    /// <summary>
    /// Update the application to the latest available version.
    /// </summary>
    public async Task PerformUpdateAsync(IOperationProgressCallback progressCallback, CancellationToken ct = default)
    {
        // These preconditions are checked before anything is started. Failures reach the caller
        // through the callback, not as exceptions.
        if (!_webConnectionStatusService.Value.IsWebConnectionAvailable())
        {
            progressCallback?.OnOperationCompleted(false, new UpdateFailedException(@"App updated failed - no network connection", AppUpdateError.NoNetworkConnectionAvailable));
            return;
        }

        if (Math.Abs(_batteryLevelProvider()) < MinBatteryLevelForUpdate)
        {
            progressCallback?.OnOperationCompleted(false, new UpdateFailedException(@"App updated failed - insufficient battery", AppUpdateError.LowBattery));
            return;
        }

        var manager = new PackageManager();

        try
        {
            // Tell the OS to start the app up after the app updater process is complete and the app process shuts down
            // Note: the call to RegisterApplicationRestart should be made as soon as possible after your app's startup to ensure it doesn't miss a termination.
            var flags = RelaunchHelper.RestartFlags.RESTART_NO_CRASH | RelaunchHelper.RestartFlags.RESTART_NO_HANG | RelaunchHelper.RestartFlags.RESTART_NO_REBOOT;
            // Restart is registered before the install starts, because ForceTargetAppShutdown ends
            // this process. RESTART_NO_PATCH is left out, so the restart applies when the process
            // is ended for an update.
            RelaunchHelper.RegisterApplicationRestart(null, flags);

            // Tell OS to start app updater
            var uri = await _appInstallerFileUriProvider();
            // Not awaited: this method returns once the handlers are attached, and the outcome
            // arrives only through Completed.
            var op = manager.AddPackageByAppInstallerFileAsync(
                uri,
                AddPackageByAppInstallerOptions.ForceTargetAppShutdown,
                null);

            // Last percentage passed to the callback; used to throttle progress reports.
            var lastProgressCallbackPct = 0u;
            op.Progress = (info, deploymentProgress) =>
            {
                // Cancellation is only noticed when a progress event arrives. After Cancel,
                // Completed reports status Canceled.
                if (ct.IsCancellationRequested)
                {
                    op.Cancel();
                    return;
                }

                if (info.Status == AsyncStatus.Error)
                {
                    _logger.LogError(info.ErrorCode, "Error during app udate process. Exception was:");
                    return;
                }

                if (progressCallback == null)
                {
                    return;
                }

                // For example, with ProgressFrequencyRatio 0.05 a report is sent only after a rise
                // of at least 5 points, giving 0, 5, 10 and so on.
                var pctDiff = deploymentProgress.percentage - lastProgressCallbackPct;
                if (pctDiff < progressCallback.ProgressFrequencyRatio * 100.0f)
                {
                    return;
                }

                progressCallback.OnProgressChanged(deploymentProgress.percentage, 100);
                lastProgressCallbackPct = deploymentProgress.percentage;
            };
            // With no callback, the outcome is not reported anywhere.
            op.Completed = (info, status) =>
            {
                if (progressCallback == null)
                {
                    return;
                }

                switch (status)
                {
                    case AsyncStatus.Completed:
                        // The first argument is the cancelled flag; false with no exception means
                        // success.
                        progressCallback.OnOperationCompleted(false, null);
                        break;

                    case AsyncStatus.Canceled:
                        progressCallback.OnOperationCompleted(true, null);
                        break;

                    case AsyncStatus.Error:
                        var exc = new UpdateFailedException(@"App update failed", info.ErrorCode, AppUpdateError.Unknown);
                        _logger.LogError(exc, "App update failed");
                        progressCallback.OnOperationCompleted(false, exc);
                        break;
                }
            };
        }
        catch (TaskCanceledException)
        {
            progressCallback?.OnOperationCompleted(true, null);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "App update failed. Exception was:");
            progressCallback?.OnOperationCompleted(false, new UpdateFailedException(@"App update failed", ex, AppUpdateError.Unknown));
        }
    }

    protected virtual bool CanUpdateToVersion(Version updateVersion)
    {
        var currentPackageAppVersion = Package.Current.Id.Version;
        var currentVersion = new Version(
            currentPackageAppVersion.Major,
            currentPackageAppVersion.Minor,
            currentPackageAppVersion.Build,
            currentPackageAppVersion.Revision);

        return updateVersion > currentVersion;
    }

    private class RelaunchHelper
    {
        /// <summary>
        /// Registers the active instance of an application for restart.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        internal static extern uint RegisterApplicationRestart(
            string pwzCommandLine,
            RestartFlags dwFlags);

        /// <summary>
        /// Values match the Win32 RESTART_* constants. [Flags] lets them be combined with |.
        /// </summary>
        [Flags]
        internal enum RestartFlags
        {
            NONE = 0,
            RESTART_NO_CRASH = 1,
            RESTART_NO_HANG = 2,
            RESTART_NO_PATCH = 4,
            RESTART_NO_REBOOT = 8,
        }
    }
}
