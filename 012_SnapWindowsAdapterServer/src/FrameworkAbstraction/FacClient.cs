/*
 * Wraps the eye-tracking framework's HostManager singleton behind a small API for settings,
 * applets, calibration and mode-change events. Initialize creates the manager with this client as
 * its ILog, then brings up the settings host, the applet host and the eye-tracking host in that
 * order, stopping early if a step yields nothing. Other members read HostManager.Instance
 * directly, so they rely on Initialize having created it. Settings calls go through
 * TryGetSettingsHost and applet calls through the TryGet…Applet helpers, each of which returns
 * false unless its host is initialized. Settings-host events are re-raised from Initialize until
 * Dispose.
 */
using System;
using Snap.Windows.Adapter.Contracts.FAC;
using Snap.Windows.Adapter.Server.Utilities;
using TobiiPeltemex.FrameworkAbstraction.Client;
using TobiiPeltemex.FrameworkAbstraction.Client.Interfaces;
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies;
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies.Applet;
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies.Applet.TrackStatus;
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies.Applet.WindowControlSettings;
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies.Applet.WindowsControl;
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies.EyeTracking;
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies.EyeTracking.RegionInteraction.Config;

namespace Snap.Windows.Adapter.Server.FrameworkAbstraction
{
    internal class FacClient : ILog
    {
        /// <summary>
        /// Passed both to calibration and to the track status applet launch.
        /// </summary>
        private const string SnapUri = "com.tobiipeltemex.snap:";

        /// <summary>
        /// Created on first use and shared by every instance of the class.
        /// </summary>
        private static ILogger _logger;
        private static ILogger Logger => _logger ?? (_logger = NLogProvider.GetLogFor<FacClient>());

        /// <summary>
        /// Set only when SuppressWindowsControl itself shut down a running applet, so
        /// un-suppressing relaunches nothing the user closed.
        /// </summary>
        private bool _hasSuppressedWindowsControl;

        #region ILog implementation

        /// <summary>
        /// The ILog members forward framework messages to NLog; HostManager receives this object as
        /// its ILog in Initialize.
        /// </summary>
        void ILog.Debug(string message) => Logger.Debug(message);

        void ILog.Error(string message, Exception ex) => Logger.Error(ex, message);

        /// <summary>
        /// Fatal messages are written at Error level.
        /// </summary>
        void ILog.Fatal(string message, Exception ex) => Logger.Error(ex, message);

        void ILog.Info(string message) => Logger.Info(message);

        void ILog.Warn(string message, Exception ex) => Logger.Warn(ex, message);

        #endregion

        /// <summary>
        /// Raised with this client as sender, forwarding the settings host's events.
        /// </summary>
        public event EventHandler<AdapterInteractionMode> InteractionModeChanged;
        public event EventHandler<AdapterWindowsControlMode> WindowsControlModeChanged;
        public event EventHandler<AdapterTrackedEye> TrackedEyeChanged;

        public void Initialize()
        {
            const string applicationName = "TD Snap";
            const string clientPassword = "<client-password>";
            // Creating the manager must come first; every later step reads HostManager.Instance.
            HostManager.Create(applicationName, clientPassword, this);

            var frameworkHostManager = HostManager.Instance;
            if (frameworkHostManager == null)
            {
                Logger.Error("Failed to initialize FacHostManager. Host Manager instance is null.");
                return;
            }
            // The factory type chooses the engine-specific settings host.
            frameworkHostManager.InitializeSettingsHost<FacClientSettingsHostFactory>();
            IFacClientSettingsHost fasSettingsHost;
            // Returning here skips the applet and eye-tracking hosts, so applet-based calls later
            // report false or do nothing.
            if (!TryGetSettingsHost(out fasSettingsHost))
            {
                Logger.Error("Failed to initialize FacHostManager. SettingsHost is null.");
                return;
            }

            // Matched by the unsubscriptions in Dispose.
            fasSettingsHost.InteractionModeChanged += OnSettingsHostInteractionModeChanged;
            fasSettingsHost.WindowsControlModeChanged += OnSettingsWindowsControlModeChanged;
            fasSettingsHost.TrackedEyeChanged += OnSettingsTrackedEyeChanged;

            frameworkHostManager.InitializeAppletHost();

            frameworkHostManager.InitializeEyeTrackingHost(new UnboundRegionInteractionConfig());
            var eyeTracker = frameworkHostManager.EyeTrackingHost;
            // Only logs; this is the last initialization step, so nothing is skipped.
            if (eyeTracker == null)
            {
                Logger.Error("Failed to initialize FacHostManager. EyeTrackingHost is null.");
                return;
            }
        }

        /// <summary>
        /// Event handlers are removed before the manager is disposed.
        /// </summary>
        public void Dispose()
        {
            IFacClientSettingsHost fasSettingsHost;
            if (TryGetSettingsHost(out fasSettingsHost))
            {
                fasSettingsHost.InteractionModeChanged -= OnSettingsHostInteractionModeChanged;
                fasSettingsHost.WindowsControlModeChanged -= OnSettingsWindowsControlModeChanged;
                fasSettingsHost.TrackedEyeChanged -= OnSettingsTrackedEyeChanged;
            }

            // Keeps Instance.Dispose from running when no manager was created.
            if (HostManager.IsCreated)
            {
                HostManager.Instance.Dispose();
            }
        }

        /// <summary>
        /// With no settings host initialized, each getter returns a fixed value: the enum default
        /// here, On for interaction mode, None for tracked eye, and false for wake on gaze.
        /// The setters then do nothing.
        /// </summary>
        public AdapterWindowsControlMode GetWindowsControlMode() =>
            TryGetSettingsHost(out IFacClientSettingsHost host) ? host.WindowsControlMode : default(AdapterWindowsControlMode);

        /// <summary>
        /// Without a settings host the value is dropped silently.
        /// </summary>
        public void SetWindowsControlMode(AdapterWindowsControlMode mode)
        {
            if (TryGetSettingsHost(out IFacClientSettingsHost host))
            {
                host.WindowsControlMode = mode;
            }
        }

        /// <summary>
        /// Falls back to AutoSelect when no settings host is initialized.
        /// </summary>
        public AdapterInteractionMode GetInteractionMode() =>
            TryGetSettingsHost(out IFacClientSettingsHost host) ? host.InteractionMode : AdapterInteractionMode.AutoSelect;

        public void SetInteractionMode(AdapterInteractionMode mode)
        {
            if (TryGetSettingsHost(out IFacClientSettingsHost host))
            {
                host.InteractionMode = mode;
            }
        }

        /// <summary>
        /// Falls back to None when no settings host is initialized.
        /// </summary>
        public AdapterTrackedEye GetTrackedEye() =>
            TryGetSettingsHost(out IFacClientSettingsHost host) ? host.TrackedEye : AdapterTrackedEye.None;

        /// <summary>
        /// Falls back to false when no settings host is initialized.
        /// </summary>
        public bool IsWakeOnGazeEnabled() =>
            TryGetSettingsHost(out IFacClientSettingsHost host) ? host.IsWakeOnGazeEnabled : false;

        public bool IsBlinkActivationSupported()
        {
            // With no eye-tracking host blink is reported as supported; otherwise only the
            // EyeAssist engine reports it unsupported.
            var eyeTrackingHost = HostManager.Instance.EyeTrackingHost;
            if (eyeTrackingHost == null)
            {
                return true;
            }
            return eyeTrackingHost.EngineType != EngineType.EyeAssist;
        }

        /// <summary>
        /// Needs the applet host to be initialized and the applet to report itself installed.
        /// </summary>
        public bool IsWindowsControlSupported() =>
            TryGetWindowsControlApplet(out IWindowsControlApplication applet) && applet.IsInstalled;

        public bool IsWindowsControlModeSupported(AdapterWindowsControlMode mode)
        {
            IFacClientSettingsHost host;
            // False without a settings host; otherwise the host decides, and TecSettingsHost
            // accepts every mode.
            return TryGetSettingsHost(out host) && host.IsWindowsControlModeSupported(mode);
        }

        // Suppress Windows Control when OSK displayed, so it won't be labeled as a virtual keyboard
        public void SuppressWindowsControl(bool suppress)
        {
            if (!TryGetWindowsControlApplet(out IWindowsControlApplication applet))
                return;

            // Only a running applet is shut down, and only then is the flag set.
            if (suppress && applet.IsRunning)
            {
                applet.Shutdown();
                _hasSuppressedWindowsControl = true;
            }
            // Example: suppress(true) on a running applet shuts it down and sets the flag;
            // suppress(false) relaunches it and clears the flag; a second suppress(false) does
            // nothing.
            if (!suppress && _hasSuppressedWindowsControl)
            {
                applet.Launch();
                _hasSuppressedWindowsControl = false;
            }
        }

        public void SetIsEnabled(bool enabled)
        {
            // Null-conditionals make this a no-op when there is no eye-tracking host or tracker.
            HostManager.Instance.EyeTrackingHost?.EyeTracker?.SetIsEnabled(enabled);
        }

        public void Calibrate()
        {
            // The settings host supplies the profile name calibration runs against, so without it
            // nothing happens.
            if (!TryGetSettingsHost(out IFacClientSettingsHost fasHost))
                return;

            HostManager.Instance.EyeTrackingHost?.Calibration?.Calibrate(fasHost.CurrentEyeTrackingProfile, SnapUri);
        }

        public void ShowTrackStatusWindow()
        {
            if (TryGetTrackStatusApplet(out ITrackStatusApplet applet))
            {
                applet.LaunchWithUri(SnapUri);
            }
        }

        public void OpenSettingsApplication()
        {
            if (TryGetWindowsControlSettingsApplet(out IWindowsControlSettingsApplication applet))
            {
                applet.Launch();
            }
        }

        /// <summary>
        /// Null signals that no settings host exists, as opposed to a snapshot of default values.
        /// </summary>
        public AdapterFacSettings? GetSettingsSnapshot() =>
            TryGetSettingsHost(out IFacClientSettingsHost host) ? host.GetSnapshot() : (AdapterFacSettings?)null;

        private bool TryGetSettingsHost(out IFacClientSettingsHost host)
        {
            host = null;
            if (!HostManager.Instance.IsSettingsHostInitialized)
                return false;

            // A direct cast, so a settings host not implementing IFacClientSettingsHost throws
            // here; TecSettingsHost implements it.
            host = (IFacClientSettingsHost)HostManager.Instance.SettingsHost;
            return true;
        }

        /// <summary>
        /// The result says only whether the applet host is initialized; the applet comes from an
        /// as-cast and is null when the lookup does not match the interface.
        /// </summary>
        private bool TryGetWindowsControlApplet(out IWindowsControlApplication applet)
        {
            applet = null;
            if (!HostManager.Instance.IsAppletHostInitialized)
                return false;

            var host = HostManager.Instance.AppletHost;
            applet = host.GetApplet(AppletType.WindowsControl) as IWindowsControlApplication;

            return true;
        }

        /// <summary>
        /// Same pattern as TryGetWindowsControlApplet, for the track status applet.
        /// </summary>
        private bool TryGetTrackStatusApplet(out ITrackStatusApplet applet)
        {
            applet = null;
            if (!HostManager.Instance.IsAppletHostInitialized)
                return false;

            var host = HostManager.Instance.AppletHost;
            applet = host.GetApplet(AppletType.TrackStatus) as ITrackStatusApplet;
            return true;
        }

        /// <summary>
        /// Same pattern again, for the Windows Control settings applet.
        /// </summary>
        private bool TryGetWindowsControlSettingsApplet(out IWindowsControlSettingsApplication applet)
        {
            applet = null;
            if (!HostManager.Instance.IsAppletHostInitialized)
                return false;

            var host = HostManager.Instance.AppletHost;
            applet = host.GetApplet(AppletType.WindowsControlSettings) as IWindowsControlSettingsApplication;
            return true;
        }

        /// <summary>
        /// Re-raising with this client as sender hides the engine-specific host from listeners.
        /// </summary>
        private void OnSettingsHostInteractionModeChanged(object sender, AdapterInteractionMode mode)
        {
            InteractionModeChanged?.Invoke(this, mode);
        }

        private void OnSettingsWindowsControlModeChanged(object sender, AdapterWindowsControlMode mode)
        {
            WindowsControlModeChanged?.Invoke(this, mode);
        }

        private void OnSettingsTrackedEyeChanged(object sender, AdapterTrackedEye trackedEye)
        {
            TrackedEyeChanged?.Invoke(this, trackedEye);
        }
    }
}
