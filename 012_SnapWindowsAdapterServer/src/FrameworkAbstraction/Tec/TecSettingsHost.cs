/*
 * Adapts the TEC SDK user profile and client to IFacClientSettingsHost. The constructor subscribes
 * to profile change and switch events and to the client's interaction-mode event, then seeds
 * cached Windows Control mode and tracked eye without raising events. Later profile events rerun
 * CheckSettings, which raises an event only for a cached value that actually changed. Interaction
 * mode is read live from the client rather than cached. GetSnapshot maps the current profile to
 * AdapterFacSettings, filling defaults for missing values, and wake-on-gaze comes from a registry
 * value.
 */
using System;
using System.Windows.Media;
using Microsoft.Win32;
using Snap.Windows.Adapter.Contracts.FAC;
using Tobii.TecSDK.Client;
using TecWindowsControlMode = Tobii.TecSDK.Client.WindowsControlMode;
using TecTrackedEye = Tobii.TecSDK.Client.TrackedEye;
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies.TecSDK.Settings;

namespace Snap.Windows.Adapter.Server.FrameworkAbstraction.Tec
{
    public class TecSettingsHost: TecSdkSettingsHostBase, IFacClientSettingsHost
    {
        public event EventHandler<AdapterInteractionMode> InteractionModeChanged;
        public event EventHandler<AdapterWindowsControlMode> WindowsControlModeChanged;
        public event EventHandler<AdapterTrackedEye> TrackedEyeChanged;

        /// <summary>
        /// These caches change only in CheckSettings; the WindowsControlMode setter writes the
        /// profile, not the cache.
        /// </summary>
        private AdapterTrackedEye _trackedEye;
        private AdapterWindowsControlMode _windowsControlMode;

        /// <summary>
        /// FacClient.Calibrate passes this user name as the profile to calibrate.
        /// </summary>
        public string CurrentEyeTrackingProfile => Settings.CurrentUser.Name;

        public AdapterWindowsControlMode WindowsControlMode
        {
            get => _windowsControlMode;
            set
            {
                // Read-modify-write of the whole profile; if WindowsControlSettings is null, the
                // profile is written back unchanged.
                var profile = Settings.CurrentUser.GetProfile();
                if (profile.WindowsControlSettings != null)
                {
                    // Any value other than MouseEmulation is stored as touch and scroll.
                    profile.WindowsControlSettings.WindowsControlMode = value == AdapterWindowsControlMode.MouseEmulation ? TecWindowsControlMode.MouseAndKeyboard : TecWindowsControlMode.ToucheAndScroll;
                }
                Settings.CurrentUser.UpdateProfile(profile);
            }
        }

        /// <summary>
        /// The mapping is lossy: setting any value other than Off or Paused stores AutoSelect.
        /// </summary>
        AdapterInteractionMode IFacClientSettingsHost.InteractionMode
        {
            get => ToAdapter(TecClient.InteractionMode);
            set => TecClient.InteractionMode = FromAdapter(value);
        }
        
        public AdapterTrackedEye TrackedEye => _trackedEye;
        
        /// <summary>
        /// Reads the registry on every access.
        /// </summary>
        public bool IsWakeOnGazeEnabled => IsSleepOnGazeEnabled();
        public bool IsWindowsControlModeSupported(AdapterWindowsControlMode mode) => true;

        public AdapterFacSettings GetSnapshot()
        {
            var userSettings = Settings.CurrentUser.GetProfile();
            var color = userSettings.InteractionSettings.FeedbackSettings.FeedbackColor ?? Colors.Black;
            var snapshot = new AdapterFacSettings
            {
                DwellTime = (int?)userSettings.InteractionSettings.DwellTime?.TotalMilliseconds ?? 1000,
                MinBlinkTime = userSettings.InteractionSettings.BlinkSettings.MinBlinkDurationMs ?? 200,
                MaxBlinkTime = userSettings.InteractionSettings.BlinkSettings.MaxBlinkDurationMs ?? 4000,
                SwitchPressDuration = userSettings.InteractionSettings.SwitchSettings.ClickPressDurationMs ?? 0,
                SwitchRepeatDuration = userSettings.InteractionSettings.SwitchSettings.ClickRepeatDurationMs ?? 0,
                FeedbackColorArgb = color.A << 24 | color.R << 16 | color.G << 8 | color.B,
                FeedbackRadius = userSettings.InteractionSettings.FeedbackSettings.FeedbackSize ?? 30.0,
                PreventReselection = null,
                ActivationMethod = ToAdapter(userSettings.InteractionSettings.ActivationMethod.GetValueOrDefault()),
                DwellFeedbackType = ToAdapter(userSettings.InteractionSettings.FeedbackSettings.DwellFeedbackType ?? DwellFeedbackType.Clock),
                StaticFeedbackType = ToAdapter(userSettings.InteractionSettings.FeedbackSettings.StaticFeedbackType.GetValueOrDefault()),
                SwitchKey = null,
                OffscreenSleepOnGazeEnabled = IsSleepOnGazeEnabled(),
                OffscreenMenuEnabled = userSettings.SystemMenuSettings.SystemControlWindowDockSide != null,
            };
            // Catches explicit zero or negative sizes, which the null fallback above does not.
            if (snapshot.FeedbackRadius <= 0.0)
            {
                snapshot.FeedbackRadius = 30.0;
            }
            return snapshot;
        }

        /// <summary>
        /// Removes the profile handlers added in the constructor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Settings.CurrentUser.UserProfileChanged -= OnUserProfileChanged;
                Settings.CurrentUser.UserProfileSwitched -= OnUserProfileSwitched;
            }
        }

        public TecSettingsHost() : base()
        {
            Settings.CurrentUser.UserProfileChanged += OnUserProfileChanged;
            Settings.CurrentUser.UserProfileSwitched += OnUserProfileSwitched;
            TecClient.InteractionModeChanged += OnInteractionModeChanged;
            // Caches start at enum defaults, so this first pass seeds them silently rather than
            // reporting start-up values as changes.
            CheckSettings(true);
        }

        /// <summary>
        /// An event is raised only when a mapped value differs from the cache, so profile updates
        /// that touch other settings stay silent. Missing WindowsControlSettings reads as
        /// GazeSelection.
        /// </summary>
        private void CheckSettings(bool suppressChangeEvent)
        {
            var current = Settings.CurrentUser.GetProfile();
            var windowsControlSettings = current.WindowsControlSettings;
            
            // Only MouseAndKeyboard maps to MouseEmulation; every other stored mode, and missing
            // settings, read as GazeSelection.
            var windowsControlMode = windowsControlSettings != null && windowsControlSettings.WindowsControlMode == TecWindowsControlMode.MouseAndKeyboard ? AdapterWindowsControlMode.MouseEmulation : AdapterWindowsControlMode.GazeSelection;
            if (windowsControlMode != _windowsControlMode)
            {
                _windowsControlMode = windowsControlMode;
                if (!suppressChangeEvent)
                {
                    WindowsControlModeChanged?.Invoke(this, _windowsControlMode);
                }
            }
            
            var trackedEye = ToAdapter(current.TrackedEye);
            if (trackedEye != _trackedEye)
            {
                _trackedEye = trackedEye;
                if (!suppressChangeEvent)
                {
                    TrackedEyeChanged?.Invoke(this, _trackedEye);
                }
            }
        }

        private void OnUserProfileSwitched(object sender, UserProfileSwitchedEventArgs e)
        {
            CheckSettings(false);
        }

        private void OnUserProfileChanged(object sender, UserProfileChangedEventArgs e)
        {
            CheckSettings(false);
        }

        private void OnInteractionModeChanged(object sender, InteractionModeChangedEventArgs args)
        {
            InteractionModeChanged?.Invoke(this, ToAdapter(args.InteractionMode));
        }

        private static bool IsSleepOnGazeEnabled()
        {
            // A missing key, an empty or whitespace value, or text bool.TryParse rejects all yield
            // false; parsing ignores case, so "True" and "true" both enable it.
            var controlCenterKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Tobii\I-Series\Control Center");
            if (controlCenterKey is null)
            {
                return false;
            }

            var sleepOnGazeText = (string)controlCenterKey.GetValue(@"SleepOnGazeEnabled");
            if (string.IsNullOrWhiteSpace(sleepOnGazeText))
            {
                return false;
            }
            var parsedResult = bool.TryParse(sleepOnGazeText, out var sleepOnGaze);
            if (!parsedResult)
            {
                return false;
            }
            return sleepOnGaze;
        }

        /// <summary>
        /// Every mode other than Keyboard and Scanning, AutoSelect included, becomes AutoSelect.
        /// The contract has no keyboard or scanning mode: they go as Off and Paused.
        /// </summary>
        private static AdapterInteractionMode ToAdapter(InteractionMode mode)
        {
            switch (mode)
            {
                case InteractionMode.Keyboard:
                    return AdapterInteractionMode.Off;
                case InteractionMode.Scanning:
                    return AdapterInteractionMode.Paused;
                default:
                    return AdapterInteractionMode.AutoSelect;
            }
        }

        /// <summary>
        /// Inverts ToAdapter for Off and Paused; every other adapter value becomes AutoSelect.
        /// </summary>
        private static InteractionMode FromAdapter(AdapterInteractionMode mode)
        {
            switch (mode)
            {
                case AdapterInteractionMode.Off:
                    return InteractionMode.Keyboard;
                case AdapterInteractionMode.Paused:
                    return InteractionMode.Scanning;
                default:
                    return InteractionMode.AutoSelect;
            }
        }

        /// <summary>
        /// Any TEC value besides Both, Right and Left maps to None.
        /// </summary>
        private static AdapterTrackedEye ToAdapter(TecTrackedEye trackedEye)
        {
            switch (trackedEye)
            {
                case TecTrackedEye.Both:
                    return AdapterTrackedEye.Both;
                case TecTrackedEye.Right:
                    return AdapterTrackedEye.Right;
                case TecTrackedEye.Left:
                    return AdapterTrackedEye.Left;
                default:
                    return AdapterTrackedEye.None;
            }
        }

        /// <summary>
        /// Unmatched values map to Invalid instead of throwing. The same holds for the
        /// feedback-type mappings below.
        /// </summary>
        private static AdapterActivationMethod ToAdapter(ActivationMethod activationMethod)
        {
            switch (activationMethod)
            {
                case ActivationMethod.Dwell:
                    return AdapterActivationMethod.Dwell;
                // InstantDwell collapses into Dwell, so the snapshot cannot tell the two apart.
                case ActivationMethod.InstantDwell:
                    return AdapterActivationMethod.Dwell;
                case ActivationMethod.Blink:
                    return AdapterActivationMethod.Blink;
            }

            return AdapterActivationMethod.Invalid;
        }

        private static AdapterDwellFeedbackType ToAdapter(DwellFeedbackType feedbackType)
        {
            switch (feedbackType)
            {
                case DwellFeedbackType.None:
                    return AdapterDwellFeedbackType.Invisible;
                case DwellFeedbackType.Clock:
                    return AdapterDwellFeedbackType.Clock;
                case DwellFeedbackType.Point:
                    return AdapterDwellFeedbackType.ShrinkingDot;
            }

            return AdapterDwellFeedbackType.Invalid;
        }

        private static AdapterStaticFeedbackType ToAdapter(StaticFeedbackType feedbackType)
        {
            switch (feedbackType)
            {
                // Ring and Point both become PulsatingDot.
                case StaticFeedbackType.Ring:
                    return AdapterStaticFeedbackType.PulsatingDot;
                case StaticFeedbackType.Point:
                    return AdapterStaticFeedbackType.PulsatingDot;
            }

            return AdapterStaticFeedbackType.Invalid;
        }
    }
}
