/*
 * Backs a modal dialog for renaming a user. Each edit to RawName runs UpdateName, which trims the
 * text and validates it with the user service. It accepts a name the service reports as existing
 * only when that name matches the descriptor's own current name ignoring case. UpdateName sets
 * Name, ErrorText and CanSave, and CanSave gates the Save command; Save closes with Ok and Cancel
 * with Cancel. Localize sets the labels and validates again so the error text follows the current
 * language.
 */
using System;
using System.Windows;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.UserSettings
{
    public class UserDescriptorEditorDialogViewModel : ModalViewModel, ILocalizable
    {
        #region Private Fields
        /// <summary>
        /// Initialized before the constructor body runs, so it is already available when setting
        /// RawName triggers validation.
        /// </summary>
        private readonly IUserService _userService = CoreIoc.Provider.Resolve<IUserService>();
        #endregion
        public UserDescriptorEditorDialogViewModel(IUserDescriptor descriptor, Action<ModalResult> resultAction) 
            : base(resultAction)
        {
            Descriptor = descriptor;

            // CanExecute reads CanSave, and the command is not told when CanSave changes, so
            // UpdateName raises RaiseCanExecuteChanged itself.
            SaveCommand = new MvxCommand(() => Close(ModalResult.Ok), () => CanSave);
            CancelCommand = new MvxCommand(() => Close(ModalResult.Cancel));

            // Must come after SaveCommand is created, because UpdateName calls
            // SaveCommand.RaiseCanExecuteChanged; starting from the current name normally leaves
            // Save enabled.
            RawName = descriptor.FriendlyName;

            // Validates again after the labels are set, giving the same result for the initial
            // name.
            Localize();
        }

        #region Localizable Properties

        public IUserDescriptor Descriptor { get; }

        private string _titleLabel;
        public string Title
        {
            get { return _titleLabel; }
            private set
            {
                if (string.Equals(_titleLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _titleLabel = value;
                RaisePropertyChanged(() => Title);
            }
        }

        private string _saveButtonLabel;
        public string SaveButtonLabel
        {
            get { return _saveButtonLabel; }
            private set
            {
                if (string.Equals(_saveButtonLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _saveButtonLabel = value;
                RaisePropertyChanged(() => SaveButtonLabel);
            }
        }

        private string _cancelButtonLabel;
        public string CancelButtonLabel
        {
            get { return _cancelButtonLabel; }
            private set
            {
                if (string.Equals(_cancelButtonLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cancelButtonLabel = value;
                RaisePropertyChanged(() => CancelButtonLabel);
            }
        }
        #endregion

        private bool _canSave;
        /// <summary>
        /// Set only by UpdateName, and true exactly when Name holds an accepted name.
        /// </summary>
        public bool CanSave
        {
            get { return _canSave; }
            private set
            {
                if (_canSave == value)
                {
                    return;
                }

                _canSave = value;
                RaisePropertyChanged(() => CanSave);
            }
        }

        #region User Name

        /// <summary>
        /// Gets the command to save changes to the user info.
        /// </summary>
        public IMvxCommand SaveCommand { get; }

        /// <summary>
        /// Gets the command which closes the dialog without saving any changes.
        /// </summary>
        public IMvxCommand CancelCommand { get; }

        private string _userNameLabel;
        public string NameLabel
        {
            get { return _userNameLabel; }
            private set
            {
                if (string.Equals(_userNameLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _userNameLabel = value;
                RaisePropertyChanged(() => NameLabel);
            }
        }

        private string _name;
        /// <summary>
        /// Holds the trimmed, validated name, or null while the input is invalid.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        private string _rawName;
        /// <summary>
        /// Every distinct edit triggers revalidation; assigning the same text again does nothing.
        /// </summary>
        public string RawName
        {
            get { return _rawName; }
            set
            {
                if (string.Equals(_rawName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _rawName = value;
                RaisePropertyChanged(() => RawName);
                UpdateName(_rawName);
            }
        }

        private string _errorText;
        public string ErrorText
        {
            get { return _errorText; }
            private set
            {
                if (string.Equals(_errorText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _errorText = value;
                RaisePropertyChanged(() => ErrorText);
            }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// <see cref="ILocalizable.Localize"/>
        /// Called when localization events are triggered to set localized strings. Strings must be
        /// manually set within this method.
        /// </summary>
        public void Localize()
        {
            Title = Strings.EditUserInfo;
            SaveButtonLabel = Strings.GenericSave;
            CancelButtonLabel = Strings.GenericCancel;
            NameLabel = Strings.Name;

            // Rebuilds ErrorText from the validation result so a visible error message switches to
            // the new language.
            UpdateName(_rawName);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Given a string, update the name of the user to something valid if possible.
        /// 
        /// Valid user names:
        /// 1. Don't already exist as a user (that isn't the user being updated) 
        /// 2. Aren't blank
        /// 
        /// </summary>
        /// <param name="name"></param>
        private void UpdateName(string name)
        {
            // Stays null for empty or whitespace-only input, so Save is disabled without showing
            // any message.
            string errorText = null;
            if (!string.IsNullOrEmpty(name))
            {
                // Surrounding spaces are dropped, so "  Ann " is validated and saved as "Ann".
                name = name.Trim();
                if (!string.IsNullOrEmpty(name))
                {
                    NameValidationResult result = _userService.ValidateNewUserName(name);
                    // For example, when editing "Alice", typing "alice" is accepted despite
                    // AlreadyExists and allows a change of case, while the name of another
                    // existing user such as "Bob" is rejected.
                    if (result == NameValidationResult.Success ||
                        (result == NameValidationResult.AlreadyExists && Descriptor.FriendlyName.Equals(name, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        CanSave = true;
                        SaveCommand.RaiseCanExecuteChanged();
                        ErrorText = null;
                        Name = name;
                        return;
                    }
                    else
                    {
                        // Turns the failed result into a message using the user-name wording.
                        errorText = NameValidator.ResultToString(result, NameValidationType.User);
                    }
                }
            }

            // Clearing Name on failure means a previously valid name never remains alongside an
            // error.
            Name = null;
            CanSave = false;
            SaveCommand.RaiseCanExecuteChanged();
            ErrorText = errorText;
        }

        #endregion
    }
}
