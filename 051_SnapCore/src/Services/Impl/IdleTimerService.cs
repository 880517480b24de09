using System;
using System.ComponentModel;
using Snap.Core.Common;
using Snap.Core.Sync.Impl;
using Snap.Core.WeakSubscription;
using Briteza.Access;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// A service for enabling and disabling the 'idle timer' for an iDevice based on users' AccessMethodState.
    /// A user's AccessMethodState dictates whether the user is using eye tracking. If the user is not using
    /// eye tracking, then the automatic screen dimming/locking settings for the user should be respected.
    /// If the user is using eye tracking, then we want to temporarily disable the auto lock timer, so that the
    /// screen doesn't lock or go dark during use.
    /// </summary>
    public sealed class IdleTimerService : IDisposable
    {
        private readonly IDeviceIdleTimerController _idleTimerController;
        private readonly ISyncNotificationService _syncNotificationService;
        private readonly IDisposable _currentUserSubscription;
        private readonly IDisposable _syncInProgressSubscription;
        private IUser _user;
        private SimpleOneWayBindingContext<IdleTimerService, IUser> _userBinding;

        public IdleTimerService(IDeviceIdleTimerController idleTimerController,
            ISyncNotificationService syncNotificationService, IUserService userService)
        {
            _idleTimerController = idleTimerController;
            _syncNotificationService = syncNotificationService;
            _syncInProgressSubscription = _syncNotificationService.SafeWeakSubscribe<ISyncNotificationService>(nameof(ISyncNotificationService.SyncInProgress), OnSyncInProgressChanged);
            _currentUserSubscription = userService.SafeWeakSubscribe<IUser>(nameof(IUserService.CurrentUser), OnCurrentUserChanged);
            // Applies the current user at once instead of waiting for the first change
            // notification.
            SetUser(userService.CurrentUser);
        }

        /// <summary>
        /// The setter does not store anything. The user binding writes here, and the write only
        /// recomputes the timer. Reads come from the current user, and the value is None without a
        /// user.
        /// </summary>
        private AccessMethodState AccessMethodState
        {
            get => _user?.AccessMethodState ?? AccessMethodState.None;
            set => UpdateIdleTimer(value);
        }

        /// <summary>
        /// One-way binding from the user's AccessMethodState into the setter above.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<IdleTimerService, IUser> UserBindingDescription = new SimpleOneWayBindingDescription<IdleTimerService, IUser>
        {
            {to => to.AccessMethodState, from => from.AccessMethodState},
        };

        public void Dispose()
        {
            _userBinding?.Dispose();
            _currentUserSubscription.Dispose();
            _syncInProgressSubscription.Dispose();
        }

        /// <summary>
        /// A sync state change recomputes the timer with the user's current state.
        /// </summary>
        private void OnSyncInProgressChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // UpdateIdleTimer() will check SyncNotificationService.SyncInProgress.
            UpdateIdleTimer(AccessMethodState);
        }

        private void OnCurrentUserChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // A sender that is not an IUserService is treated as no user.
            SetUser((sender as IUserService)?.CurrentUser);
        }

        private void SetUser(IUser user)
        {
            _user = user;
            // The old binding is disposed first, so the previous user's changes stop driving the
            // timer.
            _userBinding?.Dispose();
            _userBinding = null;
            if (_user != null)
            {
                _userBinding = new SimpleOneWayBindingContext<IdleTimerService, IUser>(this, _user, UserBindingDescription, true);
            }
            else
            {
                AccessMethodState = AccessMethodState.None;
            }
        }

        private void UpdateIdleTimer(AccessMethodState accessMethodState)
        {
            if (_idleTimerController == null)
            {
                return;
            }

            // A sync in progress keeps the screen awake whatever the access method is, and it
            // overrides the rules below.
            if (_syncNotificationService.SyncInProgress)
            {
                _idleTimerController.IdleTimerDisabled = true;
                return;
            }

            if (_user == null)
            {
                _idleTimerController.IdleTimerDisabled = false;
                return;
            }

            // this cannot be done in the shared IPC component, because we don't know if a user has eye tracking. The
            // shared IPC component has no knowledge of that.
            if (_user.AccessMethodType == AccessMethodType.GazeSelection)
            {
                // Gaze users keep the screen awake only while gaze is recognized or activation is
                // requested. In any other state the normal dimming and locking apply.
                _idleTimerController.IdleTimerDisabled =
                    accessMethodState == AccessMethodState.GazeRecognized ||
                    accessMethodState == AccessMethodState.ActivationRequested;
            }
            else if (_user.AccessMethodType == AccessMethodType.MouseDwell)
            {
                // Same rule as for Gaze.
                _idleTimerController.IdleTimerDisabled =
                    accessMethodState == AccessMethodState.GazeRecognized ||
                    accessMethodState == AccessMethodState.ActivationRequested;
            }
            else
            {
                // Any other access method restores the device's normal dimming and locking.
                _idleTimerController.IdleTimerDisabled = false;
            }
        }
    }
}
