/*
 * Exposes the current user's preferred AccessIt device ID as a property with change notification
 * and keeps it in step with that user's settings. The constructor subscribes to changes of the
 * user service's CurrentUser and loads the value, and each later user switch reloads it. Setting
 * the property raises PropertyChanged and then writes the value back into the user's settings,
 * which are saved only when the stored value actually differs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.WeakSubscription;

namespace Snap.Core.Services.Impl
{
    public class AccessItUserService : IAccessItPropertyStore, INotifyPropertyChanged
    {
        private readonly IUserService _userService;

        private string _accessItDeviceId;
        private IDisposable _currentUserSubscription;

        public AccessItUserService()
        {
            _userService = CoreIoc.Provider.Resolve<IUserService>();
            _currentUserSubscription = _userService.SafeWeakSubscribe<IUser>(
                nameof(IUserService.CurrentUser),
                OnCurrentUserChanged);


            LoadProperties();
        }

        public string PreferredAccessItDeviceId
        {
            get => _accessItDeviceId;
            set
            {
                // Uses ordinal, case-sensitive string equality through SafeEqualityCheck; an equal
                // value neither raises PropertyChanged nor saves.
                if (!_accessItDeviceId.SafeEqualityCheck(value, (left, right) => left.Equals(right, StringComparison.Ordinal)))
                {
                    _accessItDeviceId = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            // Saving follows every notification, so a value just loaded from settings also passes
            // through SaveProperties; there it equals the stored value, SetValue returns false and
            // nothing is saved.
            SaveProperties();
        }

        private void OnCurrentUserChanged(object sender, PropertyChangedEventArgs args)
        {
            LoadProperties();
        }

        private void LoadProperties()
        {
            var user = _userService.CurrentUser;
            // With no current user or no settings object the property keeps whatever value it
            // already had.
            if (user == null) return;

            var settings = user.Settings;
            if (settings == null) return;

            PreferredAccessItDeviceId = settings.PreferredAccessItDeviceId;
        }

        private void SaveProperties()
        {
            var user = _userService.CurrentUser;
            if (user == null) return;

            var settings = user.Settings;
            if (settings == null) return;

            // Writes the property into settings only if it differs under the default comparer; for
            // example a value "A" over a stored "A" returns false and Save is not called.
            if (SetValue(PreferredAccessItDeviceId, settings.PreferredAccessItDeviceId,
                value => settings.PreferredAccessItDeviceId = value))
            {
                settings.Save(true);
            }
        }

        /// <summary>
        /// Calls updater with newValue and returns true when the two values differ by
        /// EqualityComparer&lt;T&gt;.Default; returns false without calling it when they are equal.
        /// </summary>
        internal static bool SetValue<T>(T newValue, T oldValue, Action<T> updater)
        {
            if (EqualityComparer<T>.Default.Equals(newValue, oldValue))
            {
                return false;
            }

            updater(newValue);
            return true;
        }
    }
}
