using System;
using System.ComponentModel;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels.Utilities;

namespace Snap.Core.ViewModels.Editor.UserSettings
{
    /// <summary>
    /// View model for the user's list item.
    /// </summary>
    public class UserPickerItemInfo : SnapViewModelBase, IEquatable<UserPickerItemInfo>
    {
        /// <summary>
        /// This class wraps a user descriptor, for use in <see cref="UserPickerViewModel"/>.
        /// </summary>
        /// <param name="user">The user descriptor to wrap.</param>
        /// <param name="checkmarkImage">The checkmark image ot use.</param>
        /// <param name="editImage">The edit image to use.</param>
        /// <param name="backupImage">The backup image to use.</param>
        /// <param name="onDeleteRequested">Invoked when the user clicks "delete".</param>
        /// <param name="onEditRequested">Invoked when the user clicks "edit".</param>
        /// <param name="onBackupRequested">Invoked when the user clicks "backup".</param>
        public UserPickerItemInfo(
            IUserDescriptor user,
            IBritezaImage checkmarkImage,
            IBritezaImage editImage,
            IBritezaImage backupImage,
            Action<UserPickerItemInfo> onDeleteRequested,
            Action<UserPickerItemInfo> onEditRequested,
            Action<UserPickerItemInfo> onBackupRequested)
        {
            User = user;
            CheckmarkImage = checkmarkImage;
            EditImage = editImage;
            BackupImage = backupImage;

            _userService = CoreIoc.Provider.Resolve<IUserService>();
            // Tracks CurrentUser so the delete button follows whichever user becomes current.
            _userService.SafeWeakSubscribe<IUser>(nameof(IUserService.CurrentUser), OnCurrentUserChanged);

            // Only delete has a CanExecute condition: the current user's entry cannot be deleted,
            // while edit and backup are always available.
            DeleteCommand = new MvxCommand(() => onDeleteRequested(this), () => EnableDelete);
            EditCommand = new MvxCommand(() => onEditRequested(this));
            BackupCommand = new MvxCommand(() => onBackupRequested(this));

            // Must run after DeleteCommand is assigned, because UpdateEnableDelete raises
            // CanExecuteChanged on it.
            UpdateEnableDelete();
        }

        #region Private Fields
        private readonly IUserService _userService;
        #endregion
        #region Public Properties

        public string NameText => User.FriendlyName;

        /// <summary>
        /// The user for this entry.
        /// </summary>
        public IUserDescriptor User { get; }

        private bool _enableDelete;
        /// <summary>
        /// Gets a value indicating if the delete button for this item is enabled.
        /// </summary>
        public bool EnableDelete
        {
            get { return _enableDelete; }
            private set
            {
                if (_enableDelete == value)
                {
                    return;
                }

                _enableDelete = value;
                RaisePropertyChanged(() => EnableDelete);
            }
        }

        /// <summary>
        /// Gets the command to delete the user.
        /// </summary>
        public IMvxCommand DeleteCommand { get; }

        /// <summary>
        /// Gets the command to edit the user.
        /// </summary>
        public IMvxCommand EditCommand { get; }

        /// <summary>
        /// Gets the command to backup the user.
        /// </summary>
        public IMvxCommand BackupCommand { get; }

        /// <summary>
        /// Gets the checkmark image.
        /// </summary>
        public IBritezaImage CheckmarkImage { get; }

        /// <summary>
        /// Gets the "edit user" image.
        /// </summary>
        public IBritezaImage EditImage { get; }

        /// <summary>
        /// Gets the backup image.
        /// </summary>
        public IBritezaImage BackupImage { get; }

        #endregion

        #region Public Methods
        /// <summary>
        /// Determines if the specified object equals the current one.
        /// </summary>
        /// <param name="other">The other object</param>
        /// <returns></returns>
        public bool Equals(UserPickerItemInfo other)
        {
            if (other == null)
            {
                return false;
            }

            // Interfaces cannot overload ==, so this is reference identity of the wrapped
            // descriptor; two items wrapping the same descriptor instance are equal.
            return other.User == User;
        }
        #endregion


        private void OnCurrentUserChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            UpdateEnableDelete();
        }

        private void UpdateEnableDelete()
        {
            // Requires CurrentUser to be set. Descriptors are compared by reference, as in Equals.
            EnableDelete = _userService.CurrentUser.Descriptor != User;
            DeleteCommand.RaiseCanExecuteChanged();
        }
    }
}
