/*
 * Keeps a name-sorted list of picker items in step with the user service's user collection and its
 * current user, and lets the person switch, rename, delete or back up users. The constructor
 * builds the list, selects the current user and then listens for two things: current-user changes,
 * which re-run SelectCurrentUser, and collection changes, which patch the list in place. Selecting
 * an item pushes that user back to the service, so selection and current user converge from either
 * side. Delete, rename and backup each open a dialog or chooser whose close callback does the work
 * and then clears the field that held that dialog. Dispose removes both listeners and cancels any
 * pending login.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using Snap.Core.ViewModels.Editor.ImportExport;
using Snap.Core.ViewModels.Utilities;
using System.Threading;

namespace Snap.Core.ViewModels.Editor.UserSettings
{
    public class UserPickerViewModel : SnapViewModelBase, IEditorViewModel
    {
        readonly CommandDictionary _commands = new CommandDictionary();
        readonly IBritezaImage _backupImage;
        readonly IBritezaImage _checkmarkImage;
        readonly IDialogPresenter _dialogPresenter;
        readonly IBritezaImage _editImage;
        readonly string _parentTitleKey;
        readonly SnapViewModel _snapViewModel;
        readonly IUserService _userService;
        /// <summary>
        /// Set only while the backup wizard dialog is open; the wizard's close callback and Dispose
        /// both clear it.
        /// </summary>
        BackupUserWizardViewModel _backupUserWizardViewModel;
        IDisposable _currentUserSubscription;
        AlertDialogViewModel _deleteUserConfirmationDialogViewModel;
        string _parentTitle;
        string _titleLabel;
        string _deleteLabel;
        string _newUserButtonLabel;
        /// <summary>
        /// Held in a field so Dispose can cancel a login that is still being awaited; LoginUser
        /// sets it back to null once the await completes.
        /// </summary>
        CancellationTokenSource _loginCancellationTokenSource;
        UserPickerItemInfo _selectedUser;
        UserDescriptorEditorDialogViewModel _userDescriptorEditorDialogViewModel;
        /// <summary>
        /// The item whose delete confirmation is on screen; a second request before the dialog
        /// closes replaces it, so only one delete is pending at a time.
        /// </summary>
        UserPickerItemInfo _userPendingDeleteConfirmation;
        ObservableCollection<UserPickerItemInfo> _userViewModels;
        ExportPackageDestinationChooserViewModel _backupDestinationChooserViewModel;

        public UserPickerViewModel(IPageSetEditor editor, string parentTitleKey)
        {
            _parentTitleKey = parentTitleKey;
            _userService = CoreIoc.Provider.Resolve<IUserService>();
            _snapViewModel = CoreIoc.Provider.Resolve<SnapViewModel>();
            _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();

            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            _checkmarkImage = resourceService.GetImage("checkmark_teal.emf");
            _editImage = resourceService.GetImage("edit.emf");
            _backupImage = resourceService.GetImage("save.emf");

            // The list must exist before SelectCurrentUser runs, since selection searches it.
            InitializeUserViewModels();
            SelectCurrentUser();

            // Subscribing after the first selection means the initial sync does not also arrive
            // through the callback.
            _currentUserSubscription =
                _userService.SafeWeakSubscribe<IUser>(nameof(_userService.CurrentUser), OnCurrentUserChanged);

            ((INotifyCollectionChanged)_userService.Users).CollectionChanged += OnUserCollectionChanged;

            Editor = editor;

            Localize();
        }

        public IEnumerable<UserPickerItemInfo> UserViewModels => _userViewModels;

        public UserPickerItemInfo SelectedUser
        {
            get => _selectedUser;

            set
            {
                if (Equals(_selectedUser, value)) return;

                _selectedUser = value;
                RaisePropertyChanged(nameof(SelectedUser));

                // Only a non-null item that differs from the service's current user triggers a
                // switch. When the switch comes back through OnCurrentUserChanged,
                // SelectCurrentUser finds the same item, Equals returns early, and the two sides
                // stop bouncing updates.
                if (_selectedUser != null && _userService.CurrentUser.Descriptor != _selectedUser.User)
                    _userService.SetCurrentUser(_selectedUser.User, PageSetMode.Edit, true);
            }
        }

        public string ParentTitle
        {
            get => _parentTitle;
            private set
            {
                if (string.Equals(_parentTitle, value, StringComparison.Ordinal)) return;
                _parentTitle = value;
                RaisePropertyChanged(nameof(ParentTitle));
            }
        }

        public string TitleLabel
        {
            get => _titleLabel;
            private set
            {
                if (string.Equals(_titleLabel, value, StringComparison.Ordinal)) return;
                _titleLabel = value;
                RaisePropertyChanged(nameof(TitleLabel));
            }
        }

        public string DeleteLabel
        {
            get => _deleteLabel;
            private set
            {
                if (string.Equals(_deleteLabel, value, StringComparison.Ordinal)) return;
                _deleteLabel = value;
                RaisePropertyChanged(nameof(DeleteLabel));
            }
        }

        public string NewUserButtonLabel
        {
            get => _newUserButtonLabel;
            private set
            {
                if (string.Equals(_newUserButtonLabel, value, StringComparison.Ordinal)) return;
                _newUserButtonLabel = value;
                RaisePropertyChanged(nameof(NewUserButtonLabel));
            }
        }

        public ICommand NewUserCommand => _commands.Get(() =>
        {
            // The wizard is handed to the shared SnapViewModel, which shows it; finishing it goes
            // through SetUserAndCloseNewUserWizard.
            _snapViewModel.NewUserWizardViewModel = new NewUserWizardViewModel(false, SetUserAndCloseNewUserWizard);
        });

        /// <summary>
        /// Setting a non-null chooser shows it through binding. OnBackupDestinationChooserClosed
        /// sets it back to null.
        /// </summary>
        public ExportPackageDestinationChooserViewModel BackupDestinationChooserViewModel
        {
            get => _backupDestinationChooserViewModel;

            private set
            {
                if (Equals(_backupDestinationChooserViewModel, value)) return;

                _backupDestinationChooserViewModel = value;
                RaisePropertyChanged(nameof(BackupDestinationChooserViewModel));
            }
        }

        /// <summary>
        /// Builds the confirmation text from the format string at the moment it is requested, so
        /// the message follows the culture passed in while keeping the user's name. A null culture
        /// falls back to Strings.Culture.
        /// </summary>
        private class DeleteUserConfirmationMessageLocalizer : ILocalizedTextProvider
        {
            private readonly string _userName;

            public DeleteUserConfirmationMessageLocalizer(string userName)
            {
                _userName = userName;
            }

            public string GetLocalizedText(System.Globalization.CultureInfo culture = null)
            {
                if (culture == null)
                    culture = Strings.Culture;
                return string.Format(Localizer.Instance.Localize("DeleteUserConfirmationMessageFormat", culture), _userName);
            }
        }

        public void Dispose()
        {
            // Both listeners are removed so the user service no longer calls into a disposed
            // picker.
            _currentUserSubscription?.Dispose();
            _currentUserSubscription = null;

            _loginCancellationTokenSource?.Cancel();
            _loginCancellationTokenSource?.Dispose();
            _loginCancellationTokenSource = null;

            ((INotifyCollectionChanged)_userService.Users).CollectionChanged -= OnUserCollectionChanged;

            _backupUserWizardViewModel?.Dispose();
            _backupUserWizardViewModel = null;

			GC.SuppressFinalize(this);
        }
		
        IPageSetEditor _editor;
        public IPageSetEditor Editor
        {
            get { return _editor; }
            set
            {
                if (Equals(_editor, value)) return;
                _editor = value;
                RaisePropertyChanged(nameof(Editor));
            }
        }

        /// <summary>
        /// Public so labels can be refreshed after a culture change. ParentTitle is looked up from
        /// the key given to the constructor, while the other labels come straight from Strings.
        /// </summary>
        public void Localize()
        {

            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            TitleLabel = Strings.UserPickerTitle;
            DeleteLabel = Strings.GenericDelete;
            NewUserButtonLabel = Strings.NewUser;
        }

        private void OnCurrentUserChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            SelectCurrentUser();
        }

        private void SetUserAndCloseNewUserWizard(IUserDescriptor newUser, bool isRestore)
        {
            _snapViewModel.SetNewUserAndCloseWizard(newUser, isRestore);
        }

        private void InitializeUserViewModels()
        {
            // The first fill sorts with OrderBy on NameText. Later additions go through
            // InsertIntoSortedCollection, which compares ordinally and ignores case.
            var orderedViewModels =
                _userService.Users.Select(FactoryUserPickerItemInfo)
                    .OrderBy(vm => vm.NameText)
                    .ToList();

            _userViewModels = new ObservableCollection<UserPickerItemInfo>(orderedViewModels);

            RaisePropertyChanged(nameof(UserViewModels));
        }

        /// <summary>
        /// Every item gets the same three shared images and callbacks into this view model, so
        /// actions started from a row are handled here.
        /// </summary>
        private UserPickerItemInfo FactoryUserPickerItemInfo(IUserDescriptor descriptor)
        {
            return new UserPickerItemInfo(
                descriptor,
                _checkmarkImage,
                _editImage,
	                _backupImage,
	                ShowDeleteConfirmation,
	                ShowEditDialog,
	                RequestBackup);
        }
	
	        /// <summary>
	        /// The requester is kept so that OnDeleteConfirmationClosed knows whom to delete once
	        /// the person answers.
	        /// </summary>
	        private void ShowDeleteConfirmation(UserPickerItemInfo requester)
	        {
	            _userPendingDeleteConfirmation = requester;

            _deleteUserConfirmationDialogViewModel = new AlertDialogViewModel(
                new DefaultLocalizedTextProvider("DeleteUserConfirmationTitle"),
                new DeleteUserConfirmationMessageLocalizer(requester.NameText),
                "GenericDelete",
                "GenericCancel",
                OnDeleteConfirmationClosed);

	            _dialogPresenter.ShowDialog(new StandardDialogInfo(_deleteUserConfirmationDialogViewModel));
	        }

        private void ShowEditDialog(UserPickerItemInfo requester)
        {
            _userDescriptorEditorDialogViewModel = new UserDescriptorEditorDialogViewModel(requester.User, OnUserDescriptorEditorClosed);

            _dialogPresenter.ShowDialog(new StandardDialogInfo(_userDescriptorEditorDialogViewModel));
        }

        /// <summary>
        /// The chooser offers exactly two destinations, local and one other. Its close callback
        /// decides whether the backup wizard opens.
        /// </summary>
        private void RequestBackup(UserPickerItemInfo requester)
        {
            var backupDestinations = new[]
            {
                ExportDestination.Local,
                ExportDestination.MyTobiiPeltemex
            };
            BackupDestinationChooserViewModel = new ExportPackageDestinationChooserViewModel(
                requester.User,
                backupDestinations,
                OnBackupDestinationChooserClosed);
        }

        /// <summary>
        /// async void because it is a close callback. The chooser is read before the property is
        /// cleared, since its Destination and User are still needed after the chooser is hidden. A
        /// non-Ok result, or no chooser at all, does nothing more.
        /// </summary>
        private async void OnBackupDestinationChooserClosed(ModalResult result)
        {
            var chooser = BackupDestinationChooserViewModel;
            BackupDestinationChooserViewModel = null;

            if (chooser != null && result == ModalResult.Ok)
            {
                var destination = chooser.Destination;
                // Local opens the backup wizard directly. Any other destination opens it only if
                // LoginUser returns true.
                if (destination == ExportDestination.Local || await LoginUser())
                {
                    _backupUserWizardViewModel = new BackupUserWizardViewModel(
                        Editor, chooser.User, destination, (ModalResult modalResult) =>
                        {
                            // The wizard closes itself through this callback whatever the result,
                            // and the field is cleared so Dispose will not dispose it again.
                            _dialogPresenter.CloseDialog(_backupUserWizardViewModel);
                            _backupUserWizardViewModel = null;
                        });

                    _dialogPresenter.ShowDialog(new StandardDialogInfo(_backupUserWizardViewModel));
                }
            }
        }

        /// <summary>
        /// Deleting the user from the service may also raise a collection change, which re-runs
        /// SelectCurrentUser. The explicit call covers the case where the deleted item was the
        /// selected one. The dialog is closed and both fields are cleared whether or not the person
        /// confirmed.
        /// </summary>
        private void OnDeleteConfirmationClosed(ModalResult result)
	        {
	            if (result == ModalResult.Ok && _userPendingDeleteConfirmation != null)
	            {
	                _userService.DeleteUser(_userPendingDeleteConfirmation.User);
	                if (_userPendingDeleteConfirmation == SelectedUser)
	                    SelectCurrentUser();
	            }

            _dialogPresenter.CloseDialog(_deleteUserConfirmationDialogViewModel);
            _deleteUserConfirmationDialogViewModel = null;
            _userPendingDeleteConfirmation = null;
        }

        private void OnUserDescriptorEditorClosed(ModalResult result)
        {
            if (result == ModalResult.Ok)
            {
                // The rename is sent to the service. The list reacts only if the service reports a
                // change to its collection.
                _userService.RenameUser(_userDescriptorEditorDialogViewModel.Descriptor, _userDescriptorEditorDialogViewModel.Name);
            }

            _dialogPresenter.CloseDialog(_userDescriptorEditorDialogViewModel);
            _userDescriptorEditorDialogViewModel = null;
        }

	    /// <summary>
	    /// Keeps the local list in step with the service without rebuilding it. A Reset only
	    /// empties the list, and Move or any other action leaves it unchanged. The selection is
	    /// always re-synced afterwards, because a removal or replacement may have dropped the
	    /// selected item.
	    /// </summary>
	    private void OnUserCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
	    {
	        switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var newUser in e.NewItems.Cast<IUserDescriptor>())
                        InsertIntoSortedCollection(FactoryUserPickerItemInfo(newUser));
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var removedUser in e.OldItems.Cast<IUserDescriptor>())
                    {
                        var removeIndex = FindIndexOf(removedUser);
                        _userViewModels.RemoveAt(removeIndex);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Old and new items are paired by index, so a replaced user is removed at its
                    // old position and re-inserted where its new name sorts.
                    for (var i = 0; i < e.NewItems.Count; i++)
                    {
                        var oldUser = (IUserDescriptor) e.OldItems[i];
                        var removeIndex = FindIndexOf(oldUser);
                        _userViewModels.RemoveAt(removeIndex);

                        var newUser = (IUserDescriptor) e.NewItems[i];
                        InsertIntoSortedCollection(FactoryUserPickerItemInfo(newUser));
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    _userViewModels.Clear();
                    break;
            }

            SelectCurrentUser();
        }

        /// <summary>
        /// Matches on the descriptor with Equals, not on name, and returns -1 when no item matches.
        /// </summary>
        private int FindIndexOf(IUserDescriptor user)
        {
            for (var i  = 0; i < _userViewModels.Count; i++)
            {
                if (_userViewModels[i].User.Equals(user))
                    return i;
            }

            return -1;
        }

        private void InsertIntoSortedCollection(UserPickerItemInfo userInfo)
        {
            // Linear search, ok as long as we don't add/insert a lot of entries
            var index = 0;
            // Stops at the first name that sorts at or after the new one, ignoring case. Example:
            // for the list "Anna", "carl", inserting "Bob" passes "Anna" (less) and stops at
            // "carl", giving index 1. A duplicate name is placed before its equal, and a name
            // after all others is appended.
            for (; index < _userViewModels.Count; index++)
            {
                if (string.Compare(_userViewModels[index].NameText, userInfo.NameText, StringComparison.OrdinalIgnoreCase) >= 0)
                    break;
            }

            _userViewModels.Insert(index, userInfo);
        }

        private void SelectCurrentUser()
        {
            // FirstOrDefault yields null when the current user has no item, for example after a
            // Reset. The setter then clears the selection without calling the service.
            SelectedUser = _userViewModels.FirstOrDefault(vm => vm.User.Equals(_userService.CurrentUser.Descriptor));
        }

        private async System.Threading.Tasks.Task<bool> LoginUser()
        {
            _loginCancellationTokenSource = new CancellationTokenSource();

            // Returns whatever Value holds on the result of wrapping EnsureUserLoggedIn. Only a
            // true result lets the caller open the non-local backup wizard.
            var operationResult = await QuadaDor.TryOperation(() =>
                _userService.CurrentUser.EnsureUserLoggedIn(_loginCancellationTokenSource.Token));

            _loginCancellationTokenSource = null;

            return operationResult.Value;
        }
    }

}
