/*
 * Exposes the EyeAssist engine's settings through the adapter's settings contract by reading and
 * writing the engine's SettingsProvider and turning its values and enums into the Adapter types.
 * The constructor takes the provider and a user-profile observer from the engine and subscribes to
 * the provider's global pause change. Dispose removes that subscription; until then the provider
 * keeps a reference to this host. Interaction mode is the only setting that is both read and
 * written, and it lives entirely in the global pause flag. GetSnapshot copies the other settings
 * into one AdapterFacSettings, while window-control mode and tracked eye are fixed values whose
 * change events are never raised.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using System.Windows.Media;
using Snap.Windows.Adapter.Contracts.FAC;
using TobiiPeltemex.EyeAssist.Client.Interaction;
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies;
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies.EyeAssist;
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies.EyeAssist.Settings;
using TobiiPeltemex.EyeAssist.Client.Settings;
using Tobii.Interaction;

namespace Snap.Windows.Adapter.Server.FrameworkAbstraction.EyeAssist
{
    public class EyeAssistSettingsHost : EyeAssistSettingsHostBase, IFacClientSettingsHost
    {
        /// <summary>
        /// Source of CurrentEyeTrackingProfile; created once from the engine's EyeX states and read
        /// again on every access.
        /// </summary>
        private readonly EngineStateObserver<string> _profileObserver;
        private readonly SettingsProvider _settingsProvider;

        /// <summary>
        /// The engine must be non-null because its members are read directly; the handler is
        /// attached to the same provider instance that Dispose later detaches from.
        /// </summary>
        public EyeAssistSettingsHost(EyeAssistEngine engine)
        {
            _settingsProvider = engine.SettingsProvider;
            _settingsProvider.GlobalPauseChanged += OnGlobalPauseChanged;
            _profileObserver = engine.EyeXHost.States.CreateUserProfileNameObserver();
        }

        /// <summary>
        /// Raised only from OnGlobalPauseChanged, always with On or Off; a write to InteractionMode
        /// reaches subscribers only through the provider's GlobalPauseChanged.
        /// </summary>
        public event EventHandler<AdapterInteractionMode> InteractionModeChanged;
        /// <summary>
        /// Both accessors ignore the handler, so subscribing has no effect and the event is never
        /// raised; the mode stays fixed at Unknown.
        /// </summary>
        public event EventHandler<AdapterWindowsControlMode> WindowsControlModeChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Handlers are dropped as for WindowsControlModeChanged, because TrackedEye is always
        /// None.
        /// </summary>
        public event EventHandler<AdapterTrackedEye> TrackedEyeChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Returns an empty string when the observer or its current value is null, so callers never
        /// receive null.
        /// </summary>
        public string CurrentEyeTrackingProfile => _profileObserver?.CurrentValue?.Value ?? string.Empty;

        /// <summary>
        /// Always Unknown; assigned values are ignored.
        /// </summary>
        public AdapterWindowsControlMode WindowsControlMode { get => AdapterWindowsControlMode.Unknown; set { } }
        public AdapterInteractionMode InteractionMode
        {
            // Reports only On or Off, never Paused.
            get => _settingsProvider.GlobalPause ? AdapterInteractionMode.Off : AdapterInteractionMode.On;
            set
            {
                // Paused has no state of its own in the pause flag and is treated as Off, so it
                // pauses interaction and reads back as Off.
                if (value == AdapterInteractionMode.Paused)
                {
                    value = AdapterInteractionMode.Off;
                }
                // Any value other than Off, including On or an unlisted value, clears the pause
                // flag.
                _settingsProvider.GlobalPause = value == AdapterInteractionMode.Off;
            }
        }
        public AdapterTrackedEye TrackedEye => AdapterTrackedEye.None;
        /// <summary>
        /// Reads the same flag that GetSnapshot copies into OffscreenSleepOnGazeEnabled.
        /// </summary>
        public bool IsWakeOnGazeEnabled => _settingsProvider.EyeTrackingWakeOnGazeEnabled;

        /// <summary>
        /// Only Unknown is supported, matching the fixed WindowsControlMode.
        /// </summary>
        public bool IsWindowsControlModeSupported(AdapterWindowsControlMode mode)
        {
            if (mode == AdapterWindowsControlMode.Unknown)
            {
                return true;
            }

            return false;
        }

        public AdapterFacSettings GetSnapshot()
        {
            // Parses the stored feedback color string with the WPF color converter, which accepts
            // forms such as a color name or #AARRGGBB hex; the string is parsed again on every
            // snapshot.
            Color color = (Color)ColorConverter.ConvertFromString(_settingsProvider.DwellFeedbackColor);

            // FeedbackColorArgb packs the bytes A, R, G, B from high to low. For example,
            // #80FF0000 puts A=0x80 in bits 24-31 and R=0xFF in bits 16-23, which gives
            // 0x80FF0000. Any alpha of 128 or more makes the int negative. PreventReselection is
            // the inverse of continuous dwell activation.
            AdapterFacSettings snapshot = new AdapterFacSettings
            {
                DwellTime = _settingsProvider.GlobalInteractionDwellTime,
                MinBlinkTime = _settingsProvider.GlobalBlinkMinClosedDuration,
                MaxBlinkTime = _settingsProvider.GlobalBlinkMaxClosedDuration,
                SwitchPressDuration = _settingsProvider.GlobalSwitchClickPressDuration,
                SwitchRepeatDuration = _settingsProvider.GlobalSwitchClickRepeatDuration,
                FeedbackColorArgb = (((int)color.A << 24) | ((int)color.R << 16) | ((int)color.G << 8) | ((int)color.B)),
                FeedbackRadius = _settingsProvider.DwellFeedbackSize,
                PreventReselection = !_settingsProvider.ContinuousDwellActivationEnabled,
                ActivationMethod = ToAdapter(_settingsProvider.GlobalActivationMethod),
                DwellFeedbackType = ToAdapter(_settingsProvider.DwellFeedbackType),
                StaticFeedbackType = ToAdapter(_settingsProvider.StaticFeedbackType),
                SwitchKey = ToAdapter(_settingsProvider.GlobalSwitchActivationKeyboardKey),
                OffscreenSleepOnGazeEnabled = _settingsProvider.EyeTrackingWakeOnGazeEnabled,
                OffscreenMenuEnabled = _settingsProvider.OffscreenMenuEnabled
            };

            // A stored size of zero or below becomes a radius of 30 in the snapshot only; the
            // provider's value is left unchanged.
            if (snapshot.FeedbackRadius <= 0)
            {
                snapshot.FeedbackRadius = 30;
            }

            return snapshot;
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // When disposing is false nothing is done; otherwise the pause handler is detached so
            // the provider stops calling into this host.
            if (disposing && (_settingsProvider != null))
            {
                _settingsProvider.GlobalPauseChanged -= OnGlobalPauseChanged;
            }
        }

        /// <summary>
        /// Applies the same rule as the InteractionMode getter: a paused flag gives Off and a
        /// cleared flag gives On, so Paused is never reported.
        /// </summary>
        private void OnGlobalPauseChanged(object sender,
            SettingsChangedEventArgs<bool> args)
        {
            AdapterInteractionMode interactionMode = args.NewValue ? AdapterInteractionMode.Off : AdapterInteractionMode.On;
            InteractionModeChanged?.Invoke(this, interactionMode);
        }

        /// <summary>
        /// Unlisted methods report Invalid, the same as Disabled.
        /// </summary>
        private static AdapterActivationMethod ToAdapter(ActivationMethod activationMethod)
        {
            switch (activationMethod)
            {
                case ActivationMethod.Disabled:
                    return AdapterActivationMethod.Invalid;
                case ActivationMethod.Dwell:
                    return AdapterActivationMethod.Dwell;
                case ActivationMethod.Blink:
                    return AdapterActivationMethod.Blink;
                case ActivationMethod.SwitchPress:
                    return AdapterActivationMethod.Switch;
                default:
                    return AdapterActivationMethod.Invalid;
            }
        }

        /// <summary>
        /// Unlisted feedback types report Invalid.
        /// </summary>
        private static AdapterDwellFeedbackType ToAdapter(DwellFeedbackType feedbackType)
        {
            switch (feedbackType)
            {
                case DwellFeedbackType.DwellOnly:
                    return AdapterDwellFeedbackType.Clock;
                case DwellFeedbackType.DwellWithGaze:
                    return AdapterDwellFeedbackType.ShrinkingDot;
                case DwellFeedbackType.Gaze:
                    return AdapterDwellFeedbackType.Invisible;
                default:
                    return AdapterDwellFeedbackType.Invalid;
            }

        }

        /// <summary>
        /// Transparent maps to Invisible; Invalid is only for unlisted values.
        /// </summary>
        private static AdapterStaticFeedbackType ToAdapter(StaticFeedbackType feedbackType)
        {
            switch (feedbackType)
            {
                case StaticFeedbackType.Transparent:
                    return AdapterStaticFeedbackType.Invisible;
                case StaticFeedbackType.Visible:
                    return AdapterStaticFeedbackType.PulsatingDot;
                default:
                    return AdapterStaticFeedbackType.Invalid;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1502:AvoidExcessiveComplexity", Justification = "Mapping needs all values.")]
        private static AdapterSwitchKey ToAdapter(Key key)
        {
            switch (key)
            {
                case Key.Up:
                    return AdapterSwitchKey.Up;
                case Key.Down:
                    return AdapterSwitchKey.Down;
                case Key.Left:
                    return AdapterSwitchKey.Left;
                case Key.Right:
                    return AdapterSwitchKey.Right;
                case Key.Tab:
                    return AdapterSwitchKey.Tab;
                case Key.Space:
                    return AdapterSwitchKey.Space;
                case Key.Enter:
                    return AdapterSwitchKey.Enter;
                case Key.D0:
                    return AdapterSwitchKey.Zero;
                case Key.D1:
                    return AdapterSwitchKey.One;
                case Key.D2:
                    return AdapterSwitchKey.Two;
                case Key.D3:
                    return AdapterSwitchKey.Three;
                case Key.D4:
                    return AdapterSwitchKey.Four;
                case Key.D5:
                    return AdapterSwitchKey.Five;
                case Key.D6:
                    return AdapterSwitchKey.Six;
                case Key.D7:
                    return AdapterSwitchKey.Seven;
                case Key.D8:
                    return AdapterSwitchKey.Eight;
                case Key.D9:
                    return AdapterSwitchKey.Nine;
                case Key.F12:
                    return AdapterSwitchKey.F12;
                // Any key not listed, such as a letter key, maps to Enter, so the result cannot
                // tell an actual Enter key from an unsupported one.
                default:
                    return AdapterSwitchKey.Enter;
            }
        }
    }
}
