/*
 * Exposes launch URIs for a fixed set of companion apps and launches apps through a platform
 * launcher resolved from the IoC container, which may be absent; every member checks for that null
 * and falls back instead of throwing. All launch overloads funnel into
 * LaunchApp(LaunchableApplication, bool), which raises AppWillLaunch first, then checks platform
 * support, closed-device availability and installation in that order, stopping at the first failed
 * check with a matching AppFailedToLaunch reason. A passing app is started through its own
 * LaunchDelegate if it has one, otherwise through the platform launcher, and the outcome raises
 * AppDidLaunch or AppFailedToLaunch.
 */
using Snap.Core.Common;
using Snap.Core.Ioc;
using System;
using System.Threading.Tasks;

namespace Snap.Core.Services.Impl
{
    public class AppLauncherService
    {
        /// <summary>
        /// Set once in the constructor and may stay null when no implementation is registered,
        /// which is why each member below uses a null-conditional call.
        /// </summary>
        private readonly IPlatformAppLauncher _platformLauncher;

        public AppLauncherService()
        {
            CoreIoc.Provider.TryResolve(out _platformLauncher);
        }

        public string SnapUri
        {
            // Each URI property returns an empty string rather than null when no platform launcher
            // exists, so callers need no null check.
            get { return _platformLauncher?.UriForSelf ?? "";
            }
        }

        public string StudentCenterUri
        {
            get
            {
                return _platformLauncher?.StudentCenterUri ?? "";
            }
        }

        public string CommunicatorUri
        {
            get
            {
                return _platformLauncher?.CommunicatorUri ?? "";
            }
        }

        public string GridUri
        {
            get
            {
                return _platformLauncher?.GridUri ?? "";
            }
        }

        public string TouchAdaptiveSettingsUri
        {
            get { return _platformLauncher?.TouchAdaptiveSettingsUri ?? ""; }
        }

        public string ReviewAppUri
        {
            get { return _platformLauncher?.ReviewAppUri ?? ""; }
        }

        public string ScreenMirrorUri
        {
            get { return _platformLauncher?.ScreenMirrorUri ?? ""; }
        }

        public string ComputerControlUri
        {
            get { return _platformLauncher?.ComputerControlUri ?? ""; }
        }

        public string EyeFxUri
        {
            get { return _platformLauncher?.EyeFxUri ?? ""; }
        }

        public string MicPrivacySettingAppUri => _platformLauncher?.MicPrivacySettingAppUri ?? "";

        public string CameraPrivacySettingAppUri => _platformLauncher?.CameraPrivacySettingAppUri ?? "";

        public string Boardmaker7Uri
        {
            get { return _platformLauncher?.Boardmaker7Uri ?? ""; }
        }

        public string TDBrowseUri
        {
            get { return _platformLauncher?.TDBrowseUri ?? ""; }
        }

        public string TDPhoneUri
        {
            get { return _platformLauncher?.TDPhoneUri ?? ""; }
        }

        public string TDSwitcherUri
        {
            get { return _platformLauncher?.TDSwitcherUri ?? ""; }
        }

        public string SensoryEyeFx2Uri
        {
            get { return _platformLauncher?.SensoryEyeFx2Uri ?? ""; }
        }

        public string TDTalkUri
        {
            get { return _platformLauncher?.TDTalkUri ?? ""; }
        }

        public string ShortcutsUri
        {
            get { return _platformLauncher?.ShortcutsUri ?? ""; }
        }

        public event AppLaunchEvent AppWillLaunch;
        public event AppLaunchEvent AppDidLaunch;

        public event AppFailedLaunchEvent AppFailedToLaunch;

        /// <summary>
        /// Without a platform launcher an app is reported as not installed.
        /// </summary>
        public Task<bool> IsAppInstalled(Uri appUri)
        {
            return _platformLauncher?.IsInstalled(appUri) ?? Task.FromResult(false);
        }

        public Task<bool> IsAvailableForPlatform(Uri appUri)
        {
            return _platformLauncher?.IsAvailableForPlatform(appUri) ?? Task.FromResult(false);
        }

        /// <summary>
        /// Unlike the other checks, this one defaults to true when there is no platform launcher,
        /// so closed-device rules are not enforced without one; forceAvailable skips the platform
        /// query entirely.
        /// </summary>
        public Task<bool> IsAvailableOnClosedDevice(Uri appUri, bool forceAvailable)
        {
            if (forceAvailable)
            {
                return Task.FromResult(true);
            }
            return _platformLauncher?.IsAvailableOnClosedDevice(appUri) ?? Task.FromResult(true);
        }

        /// <summary>
        /// Embedded launches pass minimizeCurrentApp = false, and the wrapper's delegate calls
        /// LaunchEmbeddedAsync, so LaunchApp takes the delegate branch instead of LaunchAsync.
        /// </summary>
        public Task<bool> LaunchAppEmbedded(Uri appUri, bool availableOnClosedDevice)
        {
            var app = new EmbeddedLaunchApplication(appUri, availableOnClosedDevice, () => _platformLauncher?.LaunchEmbeddedAsync(appUri) ?? Task.FromResult(false));
            return LaunchApp(app, false);
        }

        /// <summary>
        /// Convenience overload: minimizes the current app by default and, unless told otherwise,
        /// treats the app as unavailable on a closed device.
        /// </summary>
        public Task<bool> LaunchApp(Uri appUri, bool availableOnClosedDevice = false)
        {
            return LaunchApp(appUri, true, availableOnClosedDevice);
        }

        public Task<bool> LaunchApp(Uri appUri, bool minimizeCurrentApp, bool availableOnClosedDevice)
        {
            // The second argument is passed as null.
            return LaunchApp(new LaunchableCustomApplication(appUri, null, availableOnClosedDevice), minimizeCurrentApp);
        }

        public Task<bool> LaunchApp(LaunchableApplication launchable)
        {
            return LaunchApp(launchable, true);
        }

        public async Task<bool> LaunchApp(LaunchableApplication launchable, bool minimizeCurrentApp)
        {
            var uri = launchable.Uri;
            var path = new Uri(uri.GetLeftPart(UriPartial.Path));
            var isGazeEnabled = launchable.IsGazeEnabled;

            // Raised before any checks, so every AppWillLaunch is followed by exactly one
            // AppDidLaunch or AppFailedToLaunch.
            AppWillLaunch?.Invoke(launchable);
            // The checks run in sequence, so a platform-unsupported app is never asked about
            // closed-device availability or installation, and only the first failure is reported.
            var isPlatformSupported = await launchable.IsAvailableForPlatform();
            if (!isPlatformSupported)
            {
                AppFailedToLaunch?.Invoke(launchable, AppLaunchFailureReason.PlatformNotSupported);
                return false;
            }
            var isAvailableOnClosedDevice = await launchable.IsAvailableOnClosedDevice();
            if (!isAvailableOnClosedDevice)
            {
                AppFailedToLaunch?.Invoke(launchable, AppLaunchFailureReason.ClosedDevice);
                return false;
            }
            var isInstalled = await launchable.IsInstalled();
            if (!isInstalled)
            {
                AppFailedToLaunch?.Invoke(launchable, AppLaunchFailureReason.NotInstalled);
                return false;
            }
            // If there is neither a delegate nor a platform launcher, succeeded stays false and
            // the launch is reported with reason Unknown.
            var succeeded = false;
            var launchDelegate = launchable.LaunchDelegate;
            if (launchDelegate != null)
            {
                succeeded = await launchDelegate();
            }
            else if (_platformLauncher != null)
            {
                succeeded = await _platformLauncher.LaunchAsync(uri, minimizeCurrentApp);
            }

            if (succeeded)
            {
                AppDidLaunch?.Invoke(launchable);
            }
            else
            {
                AppFailedToLaunch?.Invoke(launchable, AppLaunchFailureReason.Unknown);
            }

            return succeeded;
        }

        /// <summary>
        /// Wraps a custom application so that LaunchApp uses the supplied delegate rather than the
        /// platform launcher's LaunchAsync.
        /// </summary>
        private class EmbeddedLaunchApplication : LaunchableCustomApplication
        {
            private readonly Func<Task<bool>> _launchDelegate;

            public EmbeddedLaunchApplication(Uri uri, bool allowOnClosedDevice, Func<Task<bool>> launchDelegate)
                : base(uri, null, allowOnClosedDevice)
            {
                _launchDelegate = launchDelegate;
            }

            public override Func<Task<bool>> LaunchDelegate { get { return _launchDelegate; } }
        }
    }
}
