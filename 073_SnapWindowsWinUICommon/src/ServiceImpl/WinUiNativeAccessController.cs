/*
 * Decides whether an external control program may drive system input by setting or removing a
 * named property on this app's window handle. While the property is present that program should
 * yield; while it is absent the program may act. Support requires both an installed program,
 * checked in DoActionAsync, and a connected eye tracker, tracked through the wrapper's event.
 * MaybeUpdateIsNativeAccessSupported merges the two conditions, raises PropertyChanged and removes
 * the property when support is lost. SetNativeAccessEnabled is the public switch and can launch
 * the program first, while window activation sets the property again if it was set earlier.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Windows.Foundation;
using WinRT.Interop;
using static PInvoke.User32;

#nullable enable

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    // Native Access => TD Control can write to the system mouse, keyboard, or game controller.
    // eyegaze:aware (HWND prop), will make TD Control yield control to Snap Builder.
    // As soon as SB removes the gaze-aware flag, TD Control can perform native access actions.
    internal sealed class WinUiNativeAccessController : INativeAccessController, INotifyPropertyChanged, IAsyncStartupAction, IDisposable
    {
        /// <summary>
        /// Window property name shared with the external program; IsWindowEyeGazeAware treats any
        /// nonzero value under this name as set.
        /// </summary>
        private static readonly string _eyeGazeAwareWindowProp = "eyegaze:aware";
        /// <summary>
        /// Process name matched by Process.GetProcessesByName, which compares names without the
        /// file extension.
        /// </summary>
        private static readonly string _tdControlProccessName = "Briteza.ComputerControl";

        private readonly static LaunchableWhitelistApplication _tdControlLaunchable = new(WhitelistApplication.TDControl);

        private readonly Window _window;
        private readonly AppLauncherService _appLauncherService;
        private readonly IEyeControlWrapper _eyeControlWrapper;
        private readonly ILogger _logger;

        private bool _isEyeTrackerConnected;
        private bool _isTdControlInstalled;
        /// <summary>
        /// True once the property has been set successfully, which makes OnWindowActivated set it
        /// again. It is cleared when support is lost or when the property is removed while this
        /// window is in the foreground.
        /// </summary>
        private bool _hasBeenSetAsEyeGazeAware;

        public WinUiNativeAccessController(ILogger<WinUiNativeAccessController> logger, 
                                            IEyeControlWrapper eyeControlWrapper,
                                            AppLauncherService appLauncherService,
                                            Window window
                                            )
        {
            _logger = logger;
            _eyeControlWrapper = eyeControlWrapper;
            _window = window;
            _appLauncherService = appLauncherService;

            // Seeds the tracker state with its current value before subscribing. The installed
            // flag stays false until DoActionAsync runs, so support reads false until then.
            OnEyeTrackerConnectionStateChanged(null, _eyeControlWrapper.IsEyeTrackerConnected);
            _eyeControlWrapper.OnEyeTrackerConnectionStateChanged += OnEyeTrackerConnectionStateChanged;
            _window.Activated += OnWindowActivated;
        }

        public void Dispose()
        {
            _window.Activated -= OnWindowActivated;
            _eyeControlWrapper.OnEyeTrackerConnectionStateChanged -= OnEyeTrackerConnectionStateChanged;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public bool IsNativeAccessSupported => _isTdControlInstalled && _isEyeTrackerConnected;

        /// <summary>
        /// Read live from the window property on each access rather than cached; a window with no
        /// handle counts as enabled.
        /// </summary>
        public bool IsNativeAccessEnabled => !IsWindowEyeGazeAware(_window);

        /// <summary>
        /// A generic method to fire if some other factor of the native access MECHANISM 
        /// has changed (e.g. the presence/absence of TD Control). 
        /// </summary> 
        public async Task DoActionAsync()
        {
            // NOTE: TD Assist also does this, but we can't assume it's running in all contexts
            _logger.LogDebug($"[NativeAccessCtrl] DoActionAsync - checking if TD Control is installed");
            // Uses the launcher's install check for the program's URI; the result replaces the
            // cached installed flag while the tracker state is kept.
            var isTdControlInstalled = await _appLauncherService.IsAppInstalled(_tdControlLaunchable.Uri);
            _logger.LogDebug("[NativeAccessCtrl] DoActionAsync - TD Control installed={Installed}, EyeTrackerConnected={Connected}", isTdControlInstalled, _isEyeTrackerConnected);
            MaybeUpdateIsNativeAccessSupported(isTdControlInstalled, _isEyeTrackerConnected);
        }

        public async Task<bool> SetNativeAccessEnabled(bool enable, bool tryStartIfNotRunning)
        {
            _logger.LogDebug("[NativeAccessCtrl] SetNativeAccessEnabled: enable={Enable}, tryStart={TryStart}, IsSupported={Supported}", enable, tryStartIfNotRunning, IsNativeAccessSupported);
            if (!IsNativeAccessSupported)
            {
                _logger.LogDebug("[NativeAccessCtrl] SetNativeAccessEnabled - bailing, not supported " +
                                   "(installed={Installed}, tracker={Tracker})", _isTdControlInstalled, _isEyeTrackerConnected);
                return false;
            }

            // A launch happens only when enabling, when asked to, and when no process with that
            // name is running; the launch is awaited before the property is removed.
            if (tryStartIfNotRunning && enable && !IsProcessRunning(_tdControlProccessName))
            {
                if (_appLauncherService is not null)
                {
                    _logger.LogDebug($"[NativeAccessCtrl] Launching TD Control");
                    await _appLauncherService.LaunchApp(_tdControlLaunchable, false);
                }
            }

            var result = SetWindowAsEyeGazeAware(_window, !enable);  // if enable then NOT eyegaze:aware (TD Control can have native access)

            _logger.LogDebug("[NativeAccessCtrl] SetWindowAsEyeGazeAware(eyeGazeAware={GazeAware}) => {Success}", !enable, result);
            if (result)
            {
                // Raised on every successful call, even when the property already had the wanted
                // state.
                OnPropertyChanged(nameof(IsNativeAccessEnabled));
            }

            return result;
        }

        /// <summary>
        /// Preemptively re-asserts the eyegaze:aware flag ALLOWING SB (this app) to click FIRST 
        /// when SB has focus, before we attempt to take focus from TD Control, as the 
        /// SetWindowAsEyeGazeAware call might fail, but the "click" will still register...
        /// </summary>
        private void OnWindowActivated(object sender, WindowActivatedEventArgs args)
        {
            // Any state other than Deactivated, that is code or pointer activation, counts.
            if (args.WindowActivationState != WindowActivationState.Deactivated &&
                _hasBeenSetAsEyeGazeAware && IsNativeAccessSupported)
            {
                _logger.LogDebug($"[NativeAccessCtrl] OnWindowActivated: preemptively restoring eyegaze:aware");
                SetWindowAsEyeGazeAware(_window, eyeGazeAware: true);
            }
        }

        private void OnEyeTrackerConnectionStateChanged(object? sender, bool e)
        {
            _logger.LogDebug("[NativeAccessCtrl] EyeTrackerConnectionStateChanged: {Connected}", e);
            MaybeUpdateIsNativeAccessSupported(_isTdControlInstalled, e);
        }

        private void MaybeUpdateIsNativeAccessSupported(bool isTdControlInstalled, bool isEyeTrackerConnected)
        {
            // Both old values are read before the fields change, so the comparisons below see the
            // transition.
            var oldEnabled = IsNativeAccessEnabled;
            var oldSupported = IsNativeAccessSupported;

            _isTdControlInstalled = isTdControlInstalled;
            _isEyeTrackerConnected = isEyeTrackerConnected;

            _logger.LogDebug("[NativeAccessCtrl] MaybeUpdateIsNativeAccessSupported: prev={PrevSupported}, new={NewSupported}", oldSupported, IsNativeAccessSupported);

            if (oldSupported != IsNativeAccessSupported)
            {
                OnPropertyChanged(nameof(IsNativeAccessSupported));
                if (!IsNativeAccessSupported)
                {
                    // Stops OnWindowActivated from setting the property again once support is
                    // gone.
                    _hasBeenSetAsEyeGazeAware = false;
                }
            }

            // If the gaze-aware flag was set and native access is no longer supported, remove the flag.
            if (!oldEnabled && !IsNativeAccessSupported)
            {
                // Runs whenever the property was present and support is now off, even if support
                // was already off before this call. For example, a tracker disconnect while the
                // property is set turns support off and removes the property here.
                _logger.LogDebug($"[NativeAccessCtrl] Removing gaze-aware flag because support lost");
                if (SetWindowAsEyeGazeAware(_window, eyeGazeAware: false))
                {
                    OnPropertyChanged(nameof(IsNativeAccessEnabled));
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool SetWindowAsEyeGazeAware(Window window, bool eyeGazeAware)
        {
            var hWnd = WindowNative.GetWindowHandle(window);

            // A window without a native handle cannot carry the property, so the call fails
            // without changing any state.
            if (hWnd == IntPtr.Zero)
            {
                _logger.LogError($"[NativeAccessCtrl] SetWindowAsEyeGazeAware: hWnd is Zero!");
                return false;
            }

            bool result;
            if (eyeGazeAware)
            {
                // Indicate that TD Control should yield (e.g. data collection or editor) 
                result = SetProp(hWnd, _eyeGazeAwareWindowProp, new System.IntPtr(1));

                // Only a successful SetProp marks the property as set for later reassertion.
                if (result)
                {
                    _hasBeenSetAsEyeGazeAware = true;
                }
            }
            else
            {
                // Stop the yield, e.g. Allow TD Control to take focus (e.g. keyboard)
                SetLastErrorEx(0 /* "no error" */, 0);

                // https://docs.microsoft.com/en-us/windows/win32/api/WinUser/nf-winuser-removepropa?redirectedfrom=MSDN
                RemoveProp(hWnd, _eyeGazeAwareWindowProp);

                // The last-error value was cleared just before RemoveProp, so a leftover code from
                // an earlier call is not read as a failure here.
                result = Marshal.GetLastWin32Error() == 0;

                // If another window has focus the flag stays true, so the next activation of this
                // window sets the property again.
                if (result && GetForegroundWindow() == hWnd)
                {
                    _hasBeenSetAsEyeGazeAware = false;
                }
            }

            // This check only logs a mismatch; the returned value still comes from the set or
            // remove step above.
            var resultVerify = GetProp(hWnd, _eyeGazeAwareWindowProp) != IntPtr.Zero;

            if (eyeGazeAware != resultVerify)
            {
                _logger.LogError("[NativeAccessCtrl] MISMATCH! Wanted eyeGazeAware={Desired} but verified={Actual}", eyeGazeAware, resultVerify);
            }
            else
            {
                var msgEnable = eyeGazeAware ? "SET (TD Control should yield)" : "REMOVED (TD Control can activate)";
                _logger.LogInformation("[NativeAccessCtrl] eyegaze:aware {Action}", msgEnable);
            }

            return result;
        }

        private static bool IsWindowEyeGazeAware(Window window)
        {
            var hWnd = WindowNative.GetWindowHandle(window);
            if (hWnd == IntPtr.Zero)
            {
                return false;
            }

            // Any nonzero property value counts as set.
            return GetProp(hWnd, _eyeGazeAwareWindowProp) != IntPtr.Zero;
        }

        private static bool IsProcessRunning(string processName)
        {
            // True when at least one process with that name exists on the local machine.
            return Process.GetProcessesByName(processName).Any();
        }
    }
}
