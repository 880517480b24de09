/*
 * Keeps the platform's native access setting in step with the current user's access method.
 * DoActionAsync starts one-way bindings that copy the controller's supported and enabled flags and
 * the user's access method state into private properties. Their setters raise PropertyChanged for
 * the public properties and, for support and state, call MaybeUpdateNativeAccess, which asks the
 * controller to enable native access while the app's own access method is neither starting nor
 * started, and to disable it otherwise. A change of current user rebinds to the new user.
 * DoActionAsync must run first; Dispose releases the bindings and the user subscription.
 */
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Utilities;
using Snap.Core.WeakSubscription;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using PropertyChangedEventHandler = System.ComponentModel.PropertyChangedEventHandler;

namespace Snap.Core.Services.Impl
{
    public sealed class NativeAccessService : INotifyPropertyChanged, IAsyncStartupAction, IDisposable
    {
        /// <summary>
        /// Copies IUser.AccessMethodState into the private AccessMethodState property, whose setter
        /// drives updates.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<NativeAccessService, IUser> UserBindingDescription = 
            new SimpleOneWayBindingDescription<NativeAccessService, IUser>
        {
            { to => to.AccessMethodState, from => from.AccessMethodState },
        };

        /// <summary>
        /// Copies the controller's two flags into private properties; only the supported flag's
        /// setter triggers an update.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<NativeAccessService, INativeAccessController>
            NativeAccessControllerBindingDescription =
                new SimpleOneWayBindingDescription<NativeAccessService, INativeAccessController>
                    {
                        { to => to.ControllerIsNativeAccessSupported, from => from.IsNativeAccessSupported },
                        { to => to.ControllerIsNativeAccessEnabled, from => from.IsNativeAccessEnabled },
                    };

        private readonly ILogger _logger;
        private readonly INativeAccessController _nativeAccessController;
        private readonly IUserService _userService;
        private IDisposable _currentUserSubscription;
        private Briteza.Access.AccessMethodState _accessMethodState;
        private bool _controllerIsNativeAccessEnabled;
        private bool _controllerIsNativeAccessSupported;
        private SimpleOneWayBindingContext<NativeAccessService, INativeAccessController> _nativeAccessControllerBinding;
        /// <summary>
        /// True only while ToggleNativeAccess calls Start or Stop, so a state change that reaches
        /// the AccessMethodState setter during that call passes true to MaybeUpdateNativeAccess.
        /// </summary>
        private bool _tryStartIfNotRunning;
        /// <summary>
        /// Incremented for each MaybeUpdateNativeAccess call and used only to tie that call's log
        /// lines together.
        /// </summary>
        private int _updateSequence;
        private IUser _user;
        private SimpleOneWayBindingContext<NativeAccessService, IUser> _userBinding;

        public NativeAccessService(
            ILogger<NativeAccessService>logger,
            INativeAccessController nativeAccessController,
            IUserService userService)
        {
            _logger = logger;
            _nativeAccessController = nativeAccessController;
            _userService = userService;
        }

        /// <summary>
        /// Creates the controller binding, subscribes to current-user changes, then applies the
        /// current user directly.
        /// </summary>
        public Task DoActionAsync()
        {
            _logger.LogDebug("[NativeAccess] DoActionAsync - initializing bindings");

            _nativeAccessControllerBinding =
                new SimpleOneWayBindingContext<NativeAccessService, INativeAccessController>(
                    this, _nativeAccessController, NativeAccessControllerBindingDescription);

            _logger.LogDebug(
                "[NativeAccess] DoActionAsync - controller state: Supported={Supported}, Enabled={Enabled}",
                _nativeAccessController.IsNativeAccessSupported,
                _nativeAccessController.IsNativeAccessEnabled);

            _currentUserSubscription = _userService.SafeWeakSubscribe<IUser>(
                nameof(IUserService.CurrentUser), OnCurrentUserChanged);
            SetUser(_userService.CurrentUser);

            return Task.CompletedTask;
        }

        public bool IsNativeAccessEnabled => ControllerIsNativeAccessEnabled;

        /// <summary>
        /// True only when the controller supports native access and the user's access method is
        /// scanning, gaze selection or mouse dwell; a missing user or access method falls back to
        /// the enum's default value.
        /// </summary>
        public bool IsNativeAccessSupported
        {
            get
            {
                if (!ControllerIsNativeAccessSupported)
                {
                    return false;
                }

                Briteza.Access.AccessMethodType accessType = _user?.AccessMethod?.Type ?? default(Briteza.Access.AccessMethodType);
                return accessType == Briteza.Access.AccessMethodType.Scanning
                    || accessType == Briteza.Access.AccessMethodType.GazeSelection
                    || accessType == Briteza.Access.AccessMethodType.MouseDwell;
            }
        }

        /// <summary>
        /// No equality check: every value pushed, even an unchanged one, raises the event and runs
        /// MaybeUpdateNativeAccess again with tryStart false.
        /// </summary>
        [PropertyChanged.DoNotCheckEquality]
        private bool ControllerIsNativeAccessSupported
        {
            get => _controllerIsNativeAccessSupported;
            set
            {
                _logger.LogDebug("[NativeAccess] ControllerIsNativeAccessSupported changed: {Old} -> {New}",
                    _controllerIsNativeAccessSupported, value);
                _controllerIsNativeAccessSupported = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsNativeAccessSupported)));
                MaybeUpdateNativeAccess(false).FireAndForget(_logger);
            }
        }

        /// <summary>
        /// Only raises PropertyChanged for IsNativeAccessEnabled and never calls
        /// MaybeUpdateNativeAccess, so the controller's own enabled flag is not fed back to it.
        /// </summary>
        private bool ControllerIsNativeAccessEnabled
        {
            get => _controllerIsNativeAccessEnabled;
            set
            {
                _logger.LogDebug("[NativeAccess] ControllerIsNativeAccessEnabled changed: {Old} -> {New}",
                    _controllerIsNativeAccessEnabled, value);
                _controllerIsNativeAccessEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsNativeAccessEnabled)));
            }
        }

        /// <summary>
        /// Ignores repeated values; a real change raises IsNativeAccessSupported and re-evaluates
        /// native access, passing the toggle flag through.
        /// </summary>
        private Briteza.Access.AccessMethodState AccessMethodState
        {
            get => _accessMethodState;
            set
            {
                if (_accessMethodState == value)
                    return;

                _logger.LogDebug("[NativeAccess] AccessMethodState changed: {Old} -> {New}",
                    _accessMethodState, value);
                _accessMethodState = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsNativeAccessSupported)));
                MaybeUpdateNativeAccess(_tryStartIfNotRunning).FireAndForget(_logger);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing unless native access is supported; otherwise it stops the access method if
        /// it is starting or started, and starts it in any other state. Example: state Stopped
        /// calls Start.
        /// </summary>
        public void ToggleNativeAccess()
        {
            if (!IsNativeAccessSupported)
            {
                return;
            }

            _tryStartIfNotRunning = true;
            Briteza.Access.IAccessMethod accessMethod = _user.AccessMethod;
            if (accessMethod.State == Briteza.Access.AccessMethodState.Starting ||
                accessMethod.State == Briteza.Access.AccessMethodState.Started)
            {
                accessMethod.Stop();
            }
            else
            {
                accessMethod.Start();
            }
            _tryStartIfNotRunning = false;
        }

        /// <summary>
        /// The sender is expected to be the user service; any other sender gives a null user, which
        /// is handled like having no user.
        /// </summary>
        private void OnCurrentUserChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            SetUser((sender as IUserService)?.CurrentUser);
        }

        /// <summary>
        /// Support is captured before the user is swapped, so a loss of support can be detected
        /// afterwards.
        /// </summary>
        private void SetUser(IUser user)
        {
            bool wasSupported = IsNativeAccessSupported;

            _logger.LogDebug(
                "[NativeAccess] SetUser: {User}, AccessMethodType={Type}, AccessMethodState={State}",
                user != null ? "present" : "null",
                user?.AccessMethod?.Type,
                user != null ? (Briteza.Access.AccessMethodState?)user.AccessMethodState : null);

            _user = user;
            // The old binding is disposed before a new one is created, so the previous user no
            // longer writes into AccessMethodState.
            _userBinding?.Dispose();
            _userBinding = null;
            if (_user != null)
            {
                _userBinding = new SimpleOneWayBindingContext<NativeAccessService, IUser>(this, _user, UserBindingDescription);
            }
            else
            {
                // Reset the state manually since we can't bind to null.
                AccessMethodState = Briteza.Access.AccessMethodState.Stopped;
            }

            // If switching from native access-capable access method to a non native access-capable one, or no user,
            // then disable native access.
            if (wasSupported && !IsNativeAccessSupported)
            {
                _logger.LogInformation("[NativeAccess] SetUser: native access support lost, removing eyegaze:aware property");
                // Passes true to the controller without awaiting the result; failures go to the
                // logger.
                _nativeAccessController.SetNativeAccessEnabled(true).FireAndForget(_logger);
            }
        }

        /// <summary>
        /// shouldEnable is true unless the cached state is Starting or Started. Example: with
        /// support and state Stopped this calls SetNativeAccessEnabled(true, tryStart), and with
        /// Started it passes false; without support no controller call is made.
        /// </summary>
        private async Task MaybeUpdateNativeAccess(bool tryStartIfNotRunning)
        {
            int seq = Interlocked.Increment(ref _updateSequence);

            bool supported = IsNativeAccessSupported;
            bool shouldEnable = _accessMethodState != Briteza.Access.AccessMethodState.Started
                && _accessMethodState != Briteza.Access.AccessMethodState.Starting;

            _logger.LogDebug(
                "[NativeAccess] MaybeUpdateNativeAccess seq={Seq}: Supported={Supported}, State={State}, willSetEnabled={Enable}, tryStart={TryStart}",
                seq, supported, _accessMethodState, shouldEnable, tryStartIfNotRunning);

            if (!supported)
            {
                _logger.LogDebug(
                    "[NativeAccess] MaybeUpdateNativeAccess seq={Seq}: bailing - not supported (ControllerSupported={CtrlSupported}, AccessType={AccessType})",
                    seq, _controllerIsNativeAccessSupported, _user?.AccessMethod?.Type);
                return;
            }

            bool result = await _nativeAccessController.SetNativeAccessEnabled(
                shouldEnable, tryStartIfNotRunning);

            _logger.LogDebug(
                "[NativeAccess] MaybeUpdateNativeAccess seq={Seq}: result={Result}",
                seq, result);
        }

        /// <summary>
        /// Releases both bindings and the current-user subscription so that later controller or
        /// user changes no longer reach this service.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _userBinding?.Dispose();
                _userBinding = null;
                _currentUserSubscription?.Dispose();
                _nativeAccessControllerBinding?.Dispose();
                _nativeAccessControllerBinding = null;
            }
        }
    }
}
