/*
 * Connects the app's eye-gaze interfaces to an eye-control adapter service, an interaction library
 * and a stream engine. It reports whether the tracker is connected, exposes windows-control and
 * legacy settings through the adapter, and answers two custom URIs. It also acts as a calibration
 * service whose own calibration calls do nothing. A background thread pumps the interaction
 * library and hands connection changes to the UI dispatcher queue, where the connection flag,
 * track box, eye-position stream and region monitor are updated. Region monitoring follows the
 * current user's access method state and its bound gaze settings. Monitor, adapter and
 * stream-engine events are raised again on the dispatcher queue.
 */
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.Win32;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels.Utilities;
using Snap.Windows.Adapter.Client;
using Snap.Windows.Adapter.Contracts.FAC;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Briteza.HardwareInfo;
using Tobii.InteractionLib;
using user32 = PInvoke.User32;
using windows = global::Windows;

namespace Snap.Windows.WinUI.Common.EyeTracking
{
    /// <summary>
    /// Apart from the interaction-library thread, state changes are meant to run on the dispatcher
    /// queue. Connection results, monitor events, adapter mode changes and eye positions are all
    /// posted there with TryEnqueue.
    /// </summary>
    public sealed class WinUiEyeControlWrapper : IEyeControlWrapper, IUriHandler, ICalibrationService, IDisposable
    {
        const string _streamEngineLicenseFile = "se_license_key_tobiipeltemex_professional_permanent";
        /// <summary>
        /// CanHandleUri and HandleUri test these with Contains on the absolute URI, so a URI that
        /// holds one of these strings anywhere inside it matches.
        /// </summary>
        const string _togglePauseUri = "com.tobiipeltemex.snap:/eyegaze/togglepause";
        const string _toggleTrackStatusUri = "com.tobiipeltemex.snap:/eyegaze/toggletrackstatus";
        const string _streamEngineLicenseFolder = "StreamEngineLicense";

        /// <summary>
        /// The eight corners of the unit cube, with every coordinate 0 or 1. It is used as the
        /// track box while the tracker is connected.
        /// </summary>
        static readonly EyeGazeTrackBox _defaultTrackBox = new EyeGazeTrackBox(new EyeGaze3dPoint(0f, 1f, 0f),
                new EyeGaze3dPoint(1f, 1f, 0f),
                new EyeGaze3dPoint(0f, 0f, 0f),
                new EyeGaze3dPoint(1f, 0f, 0f),
                new EyeGaze3dPoint(0f, 1f, 1f),
                new EyeGaze3dPoint(1f, 1f, 1f),
                new EyeGaze3dPoint(0f, 0f, 1f),
                new EyeGaze3dPoint(1f, 0f, 1f));

        /// <summary>
        /// LaunchApplet tells requests apart by comparing the incoming Uri with each applet's Uri.
        /// </summary>
        static readonly TrackStatusApplet _trackStatusApplet = new TrackStatusApplet();
        static readonly CalibrateApplet _calibrateApplet = new CalibrateApplet();
        static readonly EyeGazeSettingsApplet _settingsApplet = new EyeGazeSettingsApplet();
        static readonly SimpleOneWayBindingDescription<WinUiEyeControlWrapper, IUser> _userBindingDescription;
        static readonly SimpleOneWayBindingDescription<WinUiEyeControlWrapper, UserSettings> _userSettingsBindingDescription;

        /// <summary>
        /// Builds the one-way binding descriptions once for all instances. The user's
        /// AccessMethodState feeds the private AccessMethodState property. Three user settings feed
        /// MinBlinkTime, MaxBlinkTime and ActivationMethod, and each of those setters can rebuild
        /// the region monitor.
        /// </summary>
        static WinUiEyeControlWrapper()
        {
            var userBindingDescription = new SimpleOneWayBindingDescription<WinUiEyeControlWrapper, IUser>();
            userBindingDescription.Add(to => to.AccessMethodState, from => from.AccessMethodState);
            _userBindingDescription = userBindingDescription;

            var userSettingsBindingDescription = new SimpleOneWayBindingDescription<WinUiEyeControlWrapper, UserSettings>();
            userSettingsBindingDescription.Add(to => to.MinBlinkTime, from => from.GazeSelectionMinBlinkTime);
            userSettingsBindingDescription.Add(to => to.MaxBlinkTime, from => from.GazeSelectionMaxBlinkTime);
            userSettingsBindingDescription.Add(to => to.ActivationMethod, from => from.GazeSelectionActivationMethod);
            _userSettingsBindingDescription = userSettingsBindingDescription;
        }

        /// <summary>
        /// Not null only while EyePositionAvailable has subscribers and the engine opened without
        /// an error.
        /// </summary>
        TobiiStreamEngine _streamEngine;
        readonly IInteractionLib _intLib;
        /// <summary>
        /// Runs IntLibThreadProc. Dispose sets _intLibStopEvent and joins this thread before it
        /// disposes _intLib.
        /// </summary>
        readonly Thread _intLibThread;
        readonly ManualResetEvent _intLibStopEvent;
        readonly Window _window;
        readonly DispatcherQueue _dispatcherQueue;
        readonly IDisposable _currentUserSubscription;
        SimpleOneWayBindingContext<WinUiEyeControlWrapper, IUser> _userBinding;
        SimpleOneWayBindingContext<WinUiEyeControlWrapper, UserSettings> _userSettingsBindingContext;
        IUser _user;
        AccessMethodState _accessMethodState;
        EyeGazeTrackBox? _trackBox;
        string _seLicense;
        bool _isDisposed;
        IAdapterServiceClient _facAdapter;
        IHardwareInfo _hardwareInfo;
        DwellRegionMonitor _regionMonitor;
        GazeSelectionActivationMethod _activationMethod;
        int _minBlinkTime;
        int _maxBlinkTime;

        public event EventHandler<bool> OnEyeTrackerConnectionStateChanged;
        event EventHandler<WindowsControlMode> _onWindowsControlModeChanged;

        /// <summary>
        /// The adapter's event is hooked only while this event has at least one handler. The first
        /// add subscribes and the removal of the last handler unsubscribes, so the adapter holds no
        /// reference here when nobody listens.
        /// </summary>
        public event EventHandler<WindowsControlMode> OnWindowsControlModeChanged
        {
            add
            {
                var setupFacEvent = (_onWindowsControlModeChanged == null);
                _onWindowsControlModeChanged += value;
                if (setupFacEvent)
                {
                    FacAdapter.Fac_WindowsControlModeChanged += OnFacWindowsControlModeChanged;
                }
            }
            remove
            {
                _onWindowsControlModeChanged -= value;
                if (_onWindowsControlModeChanged == null)
                {
                    FacAdapter.Fac_WindowsControlModeChanged -= OnFacWindowsControlModeChanged;
                }
            }
        }

        public event EventHandler<RegionEventArgs> OnInteractionRegionEnter;
        public event EventHandler<RegionEventArgs> OnInteractionRegionLeave;
        public event EventHandler<RegionEventArgs> OnInteractionRegionActivate;

        public bool IsEyeTrackerConnected { get; private set; }
        /// <summary>
        /// Depends only on the hardware type, which is resolved once and cached by HardwareInfo.
        /// Six listed types return true and every other type returns false.
        /// </summary>
        public bool IsWakeOnGazeSupported => HardwareInfo.HardwareType switch
        {
            HardwareType.C15 => true,
            HardwareType.I15 => true,
            HardwareType.I16 => true,
            HardwareType.T30 => true,
            HardwareType.TdI13 => true,
            HardwareType.TdPilot => true,
            _ => false,
        };
        public bool IsWakeOnGazeEnabled => FacAdapter.Fac_IsWakeOnGazeEnabled;

        /// <summary>
        /// Never true while a tracker is connected. Otherwise it reads the last known tracker from
        /// the current user's registry. A missing key or a blank value gives false. A value that
        /// starts with "IS4" (ordinal, case-sensitive) gives false, and any other value gives true.
        /// </summary>
        public bool IsEyeTrackerDeprecated
        {
            get
            {
                if (IsEyeTrackerConnected)
                {
                    return false;
                }

                var subkey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Tobii\Eye Control Suite");
                if (subkey == null)
                {
                    return false;
                }

                string value = (string)subkey.GetValue("EyeTrackerMonitorKnownTracker");
                if (string.IsNullOrWhiteSpace(value))
                {
                    return false;
                }

                return !value.StartsWith("IS4", StringComparison.Ordinal);
            }
        }

        public bool IsWindowsControlSupported => FacAdapter.Fac_IsWindowsControlSupported;

        /// <summary>
        /// Converted in both directions by AdapterToSnap and SnapToAdapter. Snap's Invalid and the
        /// adapter's None stand for each other.
        /// </summary>
        public WindowsControlMode WindowsControlMode
        {
            get => AdapterToSnap(FacAdapter.Fac_WindowsControlMode);
            set => FacAdapter.Fac_WindowsControlMode = SnapToAdapter(value);
        }

        public void SuppressWindowsControl(bool suppress) => FacAdapter.Fac_SuppressWindowsControl(suppress);

        public bool IsWindowsControlTypeSupported(WindowsControlMode windowsControlMode) =>
            FacAdapter.Fac_IsWindowsControlModeSupported(SnapToAdapter(windowsControlMode));

        public bool IsBlinkActivationSupported() => FacAdapter.Fac_IsBlinkActivationSupported;

        public void SetIsEnabled(bool enabled) => FacAdapter.Fac_SetIsEnabled(enabled);

        /// <summary>
        /// Both region calls do nothing while no monitor is running, so regions given during that
        /// time are not kept for a later monitor.
        /// </summary>
        public void SetInteractionRegions(GazeSelectionInteractionRegion[] regions) => _regionMonitor?.SetInteractionRegions(regions);

        public void ClearAllInteractionRegions() => _regionMonitor?.ClearAllInteractionRegions();

        /// <summary>
        /// The calibrate and settings applets hand off to the adapter and return true. Track status
        /// returns ToggleTrackStatus's result. An unrecognised URI does nothing and still returns
        /// true.
        /// </summary>
        public Task<bool> LaunchApplet(Uri appletUri)
        {
            if (appletUri == _calibrateApplet.Uri)
            {
                FacAdapter.Fac_Calibrate();
            }
            else if (appletUri == _trackStatusApplet.Uri)
            {
                return Task.FromResult(ToggleTrackStatus());
            }
            else if (appletUri == _settingsApplet.Uri)
            {
                FacAdapter.Fac_OpenSettingsApplication();
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Both checks return true for any URI.
        /// </summary>
        public Task<bool> IsAppletAvailableForPlatform(Uri appletUri) => Task.FromResult(true);

        public Task<bool> IsAppletInstalled(Uri appletUri) => Task.FromResult(true);

        /// <summary>
        /// Returns null when the adapter has no settings snapshot. FeedbackRadius is halved on the
        /// way through, so 40 becomes 20.0. Enum values go through the AdapterToSnap overloads,
        /// which fall back to None, Invalid or null for unlisted values.
        /// </summary>
        public LegacyEyeControlSettings GetLegacySettings()
        {
            var facSettings = FacAdapter.Fac_GetSettingsSnapshot();
            if (!facSettings.HasValue)
            {
                return null;
            }

            return new LegacyEyeControlSettings(
                facSettings.Value.DwellTime,
                facSettings.Value.MinBlinkTime,
                facSettings.Value.MaxBlinkTime,
                facSettings.Value.SwitchPressDuration,
                facSettings.Value.SwitchRepeatDuration,
                facSettings.Value.FeedbackColorArgb,
                facSettings.Value.FeedbackRadius / 2d,
                facSettings.Value.PreventReselection,
                AdapterToSnap(facSettings.Value.ActivationMethod),
                AdapterToSnap(facSettings.Value.DwellFeedbackType),
                AdapterToSnap(facSettings.Value.StaticFeedbackType),
                AdapterToSnap(facSettings.Value.SwitchKey),
                facSettings.Value.OffscreenSleepOnGazeEnabled,
                facSettings.Value.OffscreenMenuEnabled);
        }

        public bool CanHandleUri(Uri uri) => uri.AbsoluteUri.Contains(_togglePauseUri) || uri.AbsoluteUri.Contains(_toggleTrackStatusUri);

        /// <summary>
        /// Pause toggling needs a running region monitor, which exists only while the tracker is
        /// connected, the user uses gaze selection and the state is Initialized or Paused.
        /// Initialized pauses the user's access method and Paused starts it. Any other state, or a
        /// null user or access method, does nothing.
        /// </summary>
        public void HandleUri(Uri uri)
        {
            if (uri.AbsoluteUri.Contains(_togglePauseUri))
            {
                if (_regionMonitor == null)
                {
                    return;
                }

                if (_accessMethodState == AccessMethodState.Initialized)
                {
                    _user?.AccessMethod?.Pause();
                }
                else if (_accessMethodState == AccessMethodState.Paused)
                {
                    _user?.AccessMethod?.Start();
                }
            }
            else if (uri.AbsoluteUri.Contains(_toggleTrackStatusUri))
            {
                ToggleTrackStatus();
            }
        }

        public event CalibrationServiceAvailabilityChanged AvailabilityChanged;
        public event GazePointAvailable GazePointAvailable;
        event EyePositionAvailable _onEyePositionAvailable;

        /// <summary>
        /// The first subscriber opens the stream engine and removing the last one closes it.
        /// Connection changes in IntLibThreadProc also reopen or close the engine while subscribers
        /// exist.
        /// </summary>
        public event EyePositionAvailable EyePositionAvailable
        {
            add
            {
                var setupStreamEngineEvents = (_onEyePositionAvailable == null);
                _onEyePositionAvailable += value;
                if (setupStreamEngineEvents)
                {
                    RegisterForStreamEngineEyePositionEvents();
                }
            }
            remove
            {
                _onEyePositionAvailable -= value;
                if (_onEyePositionAvailable == null)
                {
                    UnRegisterForStreamEngineEyePositionEvents();
                }
            }
        }

        /// <summary>
        /// Availability is the tracker connection. The screen size is always empty.
        /// </summary>
        public bool IsAvailable => IsEyeTrackerConnected;
        public SizeF ScreenSizeMM => SizeF.Empty;

        /// <summary>
        /// Set to _defaultTrackBox while connected and cleared on disconnect and in Dispose.
        /// </summary>
        public EyeGazeTrackBox? GetTrackBox() => _trackBox;

        /// <summary>
        /// This class does not run calibration itself. These members return false, null or an empty
        /// list. Calibration is reached through LaunchApplet, which calls the adapter.
        /// </summary>
        public bool CalibratePoint(float x, float y) => false;
        public bool RemoveCalibrationPoint(float x, float y) => false;
        public Task<byte[]> RetrieveCalibrationData() => Task.FromResult<byte[]>(null);
        public Task<bool> ComputeAndApplyCalibration() => Task.FromResult(false);

        public Task<System.Collections.Generic.List<EyeGazeCalibrationPointData>> ComputeCalibrationResult(EnabledEye enabledEye, byte[] calibrationData)
            => Task.FromResult(new System.Collections.Generic.List<EyeGazeCalibrationPointData>());

        public Task<bool> LoadEyeTrackerProfile() => Task.FromResult(false);
        public Task<bool> PersistEyeTrackerProfile() => Task.FromResult(false);
        public void SetConfigurationMode(bool configuring) { }
        public bool StartCalibration() => false;
        public bool StopCalibration() => false;

        /// <summary>
        /// Order matters here. The interaction library must exist before the thread starts pumping
        /// it. The user subscription is made before the current user is read, so a change between
        /// the two steps still arrives. Registering as a URI handler comes last, once all state is
        /// set up.
        /// </summary>
        public WinUiEyeControlWrapper(IUserService userService, OpenUriHandler openUriHandler, Window window, DispatcherQueue dispatcherQueue)
        {
            _window = window;
            _dispatcherQueue = dispatcherQueue;

            GazePointAvailable?.Invoke(default);

            _intLib = InteractionLibFactory.CreateInteractionLib(FieldOfUse.Interactive, IntLibLoggerCallback, LoggingLevel.Warning);
            int screenWidth = user32.GetSystemMetrics(user32.SystemMetric.SM_CXSCREEN);
            int screenHeight = user32.GetSystemMetrics(user32.SystemMetric.SM_CYSCREEN);
            // The display area is the primary screen's pixel size from SM_CXSCREEN and
            // SM_CYSCREEN, for example 1920 by 1080, with zero offsets and a zero origin offset.
            _intLib.CoordinateTransformAddOrUpdateDisplayArea(screenWidth, screenHeight, 0, 0, 0, 0, "");
            _intLib.CoordinateTransformSetOriginOffset(0, 0);

            _intLibStopEvent = new ManualResetEvent(false);
            _intLibThread = new Thread(IntLibThreadProc);
            _intLibThread.IsBackground = true;
            _intLibThread.Start();

            // No user is set yet, so this stops monitoring, which does nothing while no monitor
            // exists.
            UpdateRegionMonitoring();

            _currentUserSubscription = userService.SafeWeakSubscribe<IUser>(nameof(IUserService.CurrentUser), OnCurrentUserChanged);
            SetUser(userService.CurrentUser);

            openUriHandler.RegisterHandler(this);
        }

        /// <summary>
        /// A second call returns at once. The monitor is stopped before the interaction library it
        /// uses is disposed. The stop event is set and the thread joined before _intLib.Dispose, so
        /// WaitAndUpdate is not running while the library is disposed.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            MaybeStopRegionMonitoring();
            _trackBox = default;

            UnRegisterForStreamEngineEyePositionEvents();
            _intLibStopEvent.Set();
            _intLibThread.Join();

            _intLib.Dispose();
            _intLibStopEvent.Dispose();
            _currentUserSubscription.Dispose();
            _userBinding?.Dispose();
            _userBinding = null;
            _userSettingsBindingContext?.Dispose();
            _userSettingsBindingContext = null;

            _isDisposed = true;
        }

        /// <summary>
        /// Pumps the interaction library until a stop is requested or WaitAndUpdate returns a
        /// negative result. It reports connection changes after each pump.
        /// </summary>
        void IntLibThreadProc()
        {
            // A result counts as connected when it is non-negative and is not DeviceNotConnected.
            // The first comparison runs on this thread and only avoids posting a callback when
            // nothing changed. The posted callback checks again on the UI thread, because several
            // queued updates can arrive and only the first real change should act.
            void UpdateConnectionStatus(Result result)
            {
                var wasConnected = IsEyeTrackerConnected;
                var currentIsConnected = result != Result.DeviceNotConnected && result >= 0;
                if (wasConnected == currentIsConnected)
                {
                    return;
                }

                _dispatcherQueue.TryEnqueue(() =>
                {
                    if (IsEyeTrackerConnected == currentIsConnected)
                    {
                        return;
                    }

                    IsEyeTrackerConnected = currentIsConnected;
                    // Moves the eye-position stream with the connection, but only when someone
                    // listens. Register first disposes any engine that is already open.
                    if (currentIsConnected && _onEyePositionAvailable != null)
                    {
                        RegisterForStreamEngineEyePositionEvents();
                    }
                    else if (!currentIsConnected && _onEyePositionAvailable != null)
                    {
                        UnRegisterForStreamEngineEyePositionEvents();
                    }

                    _trackBox = IsEyeTrackerConnected ? _defaultTrackBox : default(EyeGazeTrackBox?);

                    // Runs after the flag is updated, because UpdateRegionMonitoring reads
                    // IsEyeTrackerConnected.
                    UpdateRegionMonitoring();

                    OnEyeTrackerConnectionStateChanged?.Invoke(this, currentIsConnected);

                    AvailabilityChanged?.Invoke(currentIsConnected, this);
                });
            }

            // WaitOne(0) only polls the stop event. After a negative result the loop ends, the
            // thread exits, and the connection is no longer polled.
            while (!_intLibStopEvent.WaitOne(0))
            {
                // The one-second timeout bounds how long a stop request waits to be seen; Dispose
                // waits for this thread to exit.
                var result = _intLib.WaitAndUpdate(1000);
                UpdateConnectionStatus(result);

                if (result < 0)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Monitoring needs all three conditions: a connected tracker, a user whose access method
        /// type is GazeSelection (a null user gives false) and a state of Initialized or Paused.
        /// Otherwise any running monitor is stopped.
        /// </summary>
        void UpdateRegionMonitoring()
        {
            var shouldMonitor = _user?.AccessMethodType == AccessMethodType.GazeSelection;
            var isEnabled = _accessMethodState == AccessMethodState.Initialized || _accessMethodState == AccessMethodState.Paused;

            if (IsEyeTrackerConnected && shouldMonitor && isEnabled)
            {
                MaybeStartRegionMonitoring();
            }
            else
            {
                MaybeStopRegionMonitoring();
            }
        }

        /// <summary>
        /// Does nothing if a monitor already runs, so a changed setting only takes effect after a
        /// stop, which MaybeUpdateRegionMonitor does. A blink monitor takes the tracked eye and
        /// blink times when it is created. Only a blink monitor hooks tracked-eye changes. Start
        /// gets the current state, which is Initialized or Paused on every path through
        /// UpdateRegionMonitoring.
        /// </summary>
        void MaybeStartRegionMonitoring()
        {
            if (_regionMonitor != null)
            {
                return;
            }

            if (ActivationMethod == GazeSelectionActivationMethod.Blink)
            {
                _regionMonitor = new BlinkRegionMonitor(_window, _intLib, FacAdapter.Fac_TrackedEye, MinBlinkTime, MaxBlinkTime);

                FacAdapter.Fac_TrackedEyeChanged += OnTrackedEyeChanged;
            }
            else
            {
                _regionMonitor = new DwellRegionMonitor(_window, _intLib);
            }

            _regionMonitor.OnInteractionRegionEnter += OnRegionMonitorInteractionRegionEnter;
            _regionMonitor.OnInteractionRegionLeave += OnRegionMonitorInteractionRegionLeave;
            _regionMonitor.OnInteractionRegionActivate += OnRegionMonitorInteractionRegionActivate;

            _regionMonitor.Start(AccessMethodState);
        }

        /// <summary>
        /// Undoes MaybeStartRegionMonitoring step by step. The tracked-eye unsubscribe depends on
        /// the monitor type, matching the subscribe.
        /// </summary>
        void MaybeStopRegionMonitoring()
        {
            if (_regionMonitor == null)
            {
                return;
            }

            _regionMonitor.Stop();

            if (_regionMonitor is BlinkRegionMonitor)
            {
                FacAdapter.Fac_TrackedEyeChanged -= OnTrackedEyeChanged;
            }

            _regionMonitor.OnInteractionRegionEnter -= OnRegionMonitorInteractionRegionEnter;
            _regionMonitor.OnInteractionRegionLeave -= OnRegionMonitorInteractionRegionLeave;
            _regionMonitor.OnInteractionRegionActivate -= OnRegionMonitorInteractionRegionActivate;

            _regionMonitor = null;
        }

        /// <summary>
        /// Rebuilds when the monitor type no longer matches the activation method. For a blink
        /// monitor under the blink method, it rebuilds when the blink times or the tracked eye
        /// differ. Example: a blink monitor built with 100 and 500 ms, then MaxBlinkTime set to
        /// 600, gives a stop followed by UpdateRegionMonitoring, which creates a new blink monitor
        /// if the conditions still hold. A dwell monitor under the dwell method is left alone.
        /// </summary>
        void MaybeUpdateRegionMonitor()
        {
            if (_regionMonitor == null)
            {
                return;
            }

            var isBlinkRegionMonitor = _regionMonitor is BlinkRegionMonitor;
            var isBlinkActivationMethod = ActivationMethod == GazeSelectionActivationMethod.Blink;

            var shouldRecreateOrStop = isBlinkRegionMonitor != isBlinkActivationMethod;
            if (isBlinkRegionMonitor && isBlinkActivationMethod)
            {
                var blinkRegionMonitor = (_regionMonitor as BlinkRegionMonitor);
                shouldRecreateOrStop = (blinkRegionMonitor.MaxBlinkTime != MaxBlinkTime || blinkRegionMonitor.MinBlinkTime != MinBlinkTime
                    || blinkRegionMonitor.TrackedEye != FacAdapter.Fac_TrackedEye);
            }

            if (shouldRecreateOrStop)
            {
                MaybeStopRegionMonitoring();
                UpdateRegionMonitoring();
            }
        }

        void OnTrackedEyeChanged(object sender, AdapterTrackedEye e) => MaybeUpdateRegionMonitor();

        /// <summary>
        /// Both old bindings are disposed before new ones are made, so the previous user's values
        /// stop arriving. A null user sets the state to Uninitialized, and that setter stops
        /// monitoring.
        /// </summary>
        void SetUser(IUser user)
        {
            _user = user;
            _userBinding?.Dispose();
            _userBinding = null;
            _userSettingsBindingContext?.Dispose();
            _userSettingsBindingContext = null;

            if (_user != null)
            {
                _userBinding = new SimpleOneWayBindingContext<WinUiEyeControlWrapper, IUser>(this, _user, _userBindingDescription, true);
                _userSettingsBindingContext = new SimpleOneWayBindingContext<WinUiEyeControlWrapper, UserSettings>(this, _user.Settings, _userSettingsBindingDescription, true);
            }
            else
            {
                AccessMethodState = AccessMethodState.Uninitialized;
            }
        }

        /// <summary>
        /// The setter ignores repeated values. Only a real change rechecks monitoring.
        /// </summary>
        AccessMethodState AccessMethodState
        {
            get => _accessMethodState;
            set
            {
                if (_accessMethodState == value)
                {
                    return;
                }

                _accessMethodState = value;
                UpdateRegionMonitoring();
            }
        }

        /// <summary>
        /// If the sender is not an IUserService, the user is cleared to null.
        /// </summary>
        void OnCurrentUserChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            SetUser((sender as IUserService)?.CurrentUser);
        }

        /// <summary>
        /// Four listed hardware types use the adapter's own track-status window. All other types
        /// use the page set's command.
        /// </summary>
        public bool UseExternalTrackStatus => HardwareInfo.HardwareType switch
        {
            HardwareType.C15 => true,
            HardwareType.I15 => true,
            HardwareType.T5035 => true,
            HardwareType.T5017 => true,
            _ => false,
        };

        /// <summary>
        /// Returns true once the adapter window is shown or the command has run. It returns false
        /// with a null user, no page set, no command, or a command that cannot execute now.
        /// </summary>
        bool ToggleTrackStatus()
        {
            if (UseExternalTrackStatus)
            {
                FacAdapter.Fac_ShowTrackStatusWindow();

                return true;
            }

            var toggleCommand = ((IPageSetManagement)_user)?.PageSet?.ToggleEyeGazeTrackStatusCommand;
            if (toggleCommand == null || !toggleCommand.CanExecute(null))
            {
                return false;
            }

            toggleCommand.Execute(null);
            return true;
        }

        /// <summary>
        /// Values not listed map to Invalid, the adapter's None, in both directions.
        /// </summary>
        static WindowsControlMode AdapterToSnap(AdapterWindowsControlMode adapterWindowsControlMode) => adapterWindowsControlMode switch
        {
            AdapterWindowsControlMode.None => WindowsControlMode.Invalid,
            AdapterWindowsControlMode.MouseEmulation => WindowsControlMode.MouseEmulation,
            AdapterWindowsControlMode.Touch => WindowsControlMode.GazeSelection,
            _ => WindowsControlMode.Invalid,
        };

        /// <summary>
        /// Unlisted Snap values map to the adapter's None.
        /// </summary>
        static AdapterWindowsControlMode SnapToAdapter(WindowsControlMode windowsControlMode) => windowsControlMode switch
        {
            WindowsControlMode.Invalid => AdapterWindowsControlMode.None,
            WindowsControlMode.MouseEmulation => AdapterWindowsControlMode.MouseEmulation,
            WindowsControlMode.GazeSelection => AdapterWindowsControlMode.Touch,
            _ => AdapterWindowsControlMode.None,
        };

        /// <summary>
        /// Unlisted adapter values map to None.
        /// </summary>
        static GazeSelectionActivationMethod AdapterToSnap(AdapterActivationMethod activationMethod) => activationMethod switch
        {
            AdapterActivationMethod.None => GazeSelectionActivationMethod.None,
            AdapterActivationMethod.SelectOnGaze => GazeSelectionActivationMethod.SelectOnGaze,
            AdapterActivationMethod.Dwell => GazeSelectionActivationMethod.Dwell,
            AdapterActivationMethod.Blink => GazeSelectionActivationMethod.Blink,
            _ => GazeSelectionActivationMethod.None,
        };

        /// <summary>
        /// The adapter's feedback types outside the three listed map to None.
        /// </summary>
        static DwellFeedbackType AdapterToSnap(AdapterDwellFeedbackType feedbackType) => feedbackType switch
        {
            AdapterDwellFeedbackType.Static => DwellFeedbackType.Static,
            AdapterDwellFeedbackType.GrowingRing => DwellFeedbackType.GrowingRing,
            AdapterDwellFeedbackType.WaterFilling => DwellFeedbackType.WaterFilling,
            _ => DwellFeedbackType.None,
        };

        /// <summary>
        /// Only Normal and Subtle are carried over. Anything else becomes None.
        /// </summary>
        static StaticFeedbackType AdapterToSnap(AdapterStaticFeedbackType feedbackType) => feedbackType switch
        {
            AdapterStaticFeedbackType.Normal => StaticFeedbackType.Normal,
            AdapterStaticFeedbackType.Subtle => StaticFeedbackType.Subtle,
            _ => StaticFeedbackType.None,
        };

        /// <summary>
        /// A missing key stays null. Arrows, Tab, Space and Enter map to their console keys, and
        /// Zero to Nine map to D0 to D9. Any other key also gives null.
        /// </summary>
        static ConsoleKey? AdapterToSnap(AdapterSwitchKey? switchKey)
        {
            if (!switchKey.HasValue)
            {
                return null;
            }

            return switchKey.GetValueOrDefault() switch
            {
                AdapterSwitchKey.Up => ConsoleKey.UpArrow,
                AdapterSwitchKey.Down => ConsoleKey.DownArrow,
                AdapterSwitchKey.Left => ConsoleKey.LeftArrow,
                AdapterSwitchKey.Right => ConsoleKey.RightArrow,
                AdapterSwitchKey.Tab => ConsoleKey.Tab,
                AdapterSwitchKey.Space => ConsoleKey.Spacebar,
                AdapterSwitchKey.Enter => ConsoleKey.Enter,
                AdapterSwitchKey.Zero => ConsoleKey.D0,
                AdapterSwitchKey.One => ConsoleKey.D1,
                AdapterSwitchKey.Two => ConsoleKey.D2,
                AdapterSwitchKey.Three => ConsoleKey.D3,
                AdapterSwitchKey.Four => ConsoleKey.D4,
                AdapterSwitchKey.Five => ConsoleKey.D5,
                AdapterSwitchKey.Six => ConsoleKey.D6,
                AdapterSwitchKey.Seven => ConsoleKey.D7,
                AdapterSwitchKey.Eight => ConsoleKey.D8,
                AdapterSwitchKey.Nine => ConsoleKey.D9,
                _ => null,
            };
        }

        /// <summary>
        /// Posted to the dispatcher queue so handlers run on the UI thread. The TryEnqueue result
        /// is not checked.
        /// </summary>
        void OnFacWindowsControlModeChanged(object sender, AdapterWindowsControlMode e) => _dispatcherQueue.TryEnqueue(() => _onWindowsControlModeChanged?.Invoke(sender, AdapterToSnap(e)));

        void OnRegionMonitorInteractionRegionEnter(object sender, RegionEventArgs e) => _dispatcherQueue.TryEnqueue(() => OnInteractionRegionEnter?.Invoke(sender, e));

        void OnRegionMonitorInteractionRegionLeave(object sender, RegionEventArgs e) => _dispatcherQueue.TryEnqueue(() => OnInteractionRegionLeave?.Invoke(sender, e));

        void OnRegionMonitorInteractionRegionActivate(object sender, RegionEventArgs e) => _dispatcherQueue.TryEnqueue(() => OnInteractionRegionActivate?.Invoke(sender, e));

        /// <summary>
        /// Stream-engine callbacks are marshalled to the UI thread like the region events.
        /// </summary>
        void OnEyePositionAvailable(EyePosition eyePosition) => _dispatcherQueue.TryEnqueue(() => _onEyePositionAvailable?.Invoke(eyePosition));

        /// <summary>
        /// Any open engine is disposed first, so repeated calls never leave two engines or two
        /// subscriptions. The license text is read once from the package install folder as UTF-16
        /// (Encoding.Unicode) and kept in _seLicense. Only stream-engine exceptions are caught and
        /// logged, and the engine is then left null. A file read error is not caught.
        /// </summary>
        void RegisterForStreamEngineEyePositionEvents()
        {
            if (_streamEngine != null)
            {
                _streamEngine.EyePositionAvailable -= OnEyePositionAvailable;
                _streamEngine.Dispose();
                _streamEngine = null;
            }

            try
            {
                if (string.IsNullOrWhiteSpace(_seLicense))
                {
                    _seLicense = File.ReadAllText(
                        Path.Combine(windows.ApplicationModel.Package.Current.InstalledLocation.Path,
                        "Assets", "Data", _streamEngineLicenseFolder,
                        _streamEngineLicenseFile),
                        Encoding.Unicode);
                }

                _streamEngine = new TobiiStreamEngine(_seLicense);
                _streamEngine.EyePositionAvailable += OnEyePositionAvailable;
            }
            catch (TobiiStreamEngineException ex)
            {
                _logger.LogError(ex, $"Error subscribing to EyePositionAvailable - Tobii Error Code {ex.TobiiErrorCode}.");
                _streamEngine?.Dispose();
                _streamEngine = null;
            }
        }

        /// <summary>
        /// Does nothing when no engine is open, so Dispose and disconnects can call it freely.
        /// </summary>
        void UnRegisterForStreamEngineEyePositionEvents()
        {
            if (_streamEngine == null)
            {
                return;
            }

            _streamEngine.EyePositionAvailable -= OnEyePositionAvailable;
            _streamEngine.Dispose();
            _streamEngine = null;
        }

        /// <summary>
        /// Both are resolved from the container on first use and cached after that.
        /// </summary>
        IAdapterServiceClient FacAdapter => _facAdapter ??= CoreIoc.Provider.Resolve<IAdapterServiceClient>();
        IHardwareInfo HardwareInfo => _hardwareInfo ??= CoreIoc.Provider.Resolve<IHardwareInfoProvider>().GetHardwareInfo();

        /// <summary>
        /// Setting MinBlinkTime or MaxBlinkTime runs MaybeUpdateRegionMonitor, which rebuilds a
        /// running blink monitor whose blink times differ.
        /// </summary>
        int MinBlinkTime { get => _minBlinkTime; set { _minBlinkTime = value; MaybeUpdateRegionMonitor(); } }

        int MaxBlinkTime { get => _maxBlinkTime; set { _maxBlinkTime = value; MaybeUpdateRegionMonitor(); } }

        /// <summary>
        /// Changing the method can switch between blink and dwell monitors through
        /// MaybeUpdateRegionMonitor.
        /// </summary>
        GazeSelectionActivationMethod ActivationMethod
        {
            get => _activationMethod;
            set
            {
                _activationMethod = value;

                MaybeUpdateRegionMonitor();
            }
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so the logger exists before the
        /// interaction library can call IntLibLoggerCallback.
        /// </summary>
        readonly Microsoft.Extensions.Logging.ILogger _logger = CoreIoc.Provider.Resolve<ILogger<WinUiEyeControlWrapper>>();
        /// <summary>
        /// Forwards interaction-library messages to the app logger at the matching level. Warning
        /// and unlisted levels are not logged.
        /// </summary>
        void IntLibLoggerCallback(LoggingLevel level, string text)
        {
            switch (level)
            {
                case LoggingLevel.Error:
                    _logger.LogError(text);
                    break;
                case LoggingLevel.Info:
                    _logger.LogInformation(text);
                    break;
                case LoggingLevel.Debug:
                    _logger.LogDebug(text);
                    break;
                case LoggingLevel.Trace:
                    _logger.LogTrace(text);
                    break;
                case LoggingLevel.Warning:
                default: break;
            }
        }
    }
}
