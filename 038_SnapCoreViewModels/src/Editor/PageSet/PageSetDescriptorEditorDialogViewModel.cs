using System;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    /// <summary>
    /// A ViewModel for the a PageSet descriptor editor.
    /// </summary>
    public class PageSetDescriptorEditorDialogViewModel : ModalViewModel, ILocalizable
    {
        /// <summary>
        /// Resolved in the field initializer, which runs before the constructor body, so the
        /// service exists when the constructor's RawName assignment triggers validation.
        /// </summary>
        readonly IUserService _userService = CoreIoc.Provider.Resolve<IUserService>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PageSetDescriptorEditorDialogViewModel"/> class
        /// with the specified <see cref="Descriptor"/>, and <paramref name="resultAction"/> parameters.
        /// </summary>
        /// <param name="descriptor">
        /// The <see cref="IPageSetDescriptor"/> which must be edited.
        /// </param>
        /// <param name="resultAction">
        /// An <see cref="Action{T}"/> to invoke when the dialog closes where the parameter
        /// is the control's <see cref="ModalResult"/>.
        /// </param>
        public PageSetDescriptorEditorDialogViewModel(IPageSetDescriptor descriptor, Action<ModalResult> resultAction)
            : base(resultAction)
        {
            Descriptor = descriptor;

            // The can-execute check reads CanSave, which the command does not watch, so every
            // change to CanSave is followed by RaiseCanExecuteChanged.
            SaveCommand = new MvxCommand(() => Close(ModalResult.Ok), () => CanSave);
            CancelCommand = new MvxCommand(() => Close(ModalResult.Cancel));

            // Must come after Descriptor and SaveCommand are set. The RawName setter calls
            // UpdateName, which reads Descriptor.FriendlyName and calls
            // SaveCommand.RaiseCanExecuteChanged, so it would throw if either were still null.
            RawName = descriptor.FriendlyName;
            // Goes through the length check, so an existing description longer than
            // MaxDescriptionLength is not loaded and Description stays null.
            Description = descriptor.Description;

            Localize();
        }

        /// <summary>
        /// Gets the <see cref="IPageSetDescriptor"/> being edited.
        /// </summary>
        /// <value>The edited <see cref="IPageSetDescriptor"/>.</value>
        public IPageSetDescriptor Descriptor
        {
            get;
        }

        string _title;
        /// <summary>
        /// Gets a title describing the current functionality.
        /// </summary>
        /// <value>The title, if any, of the dialog.</value>
        public string Title
        {
            get => _title;
            private set
            {
                if (string.Equals(_title, value))
                {
                    return;
                }

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        string _saveButtonLabel;
        /// <summary>
        /// Gets text of the <see cref="SaveCommand"/> button.
        /// </summary>
        /// <value>The text for the <see cref="SaveCommand"/> button - most likely something
        /// like, <c>Save</c>.</value>
        public string SaveButtonLabel
        {
            get => _saveButtonLabel;
            private set
            {
                if (string.Equals(_saveButtonLabel, value))
                {
                    return;
                }

                _saveButtonLabel = value;
                RaisePropertyChanged(() => SaveButtonLabel);
            }
        }

        string _cancelButtonLabel;
        /// <summary>
        /// Gets text of the <see cref="CancelCommand"/> button.
        /// </summary>
        /// <value>The text for the <see cref="CancelCommand"/> button - most likely something
        /// like,<c>Cancel</c>.</value>
        public string CancelButtonLabel
        {
            get => _cancelButtonLabel;
            private set
            {
                if (string.Equals(_cancelButtonLabel, value))
                {
                    return;
                }

                _cancelButtonLabel = value;
                RaisePropertyChanged(() => CancelButtonLabel);
            }
        }

        /// <summary>
        /// Gets a value indicating that the messasge set can be saved.
        /// </summary>
        /// <value>
        /// <c>true</c> if the message set can be saved, otherwise <c>false</c>.
        /// </value>
        public bool CanSave
        {
            get => _canSave;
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
        bool _canSave;

        /// <summary>
        /// Gets the command that is invoked when users select the Save button.
        /// </summary>
        /// <value>The command invoked when saving.</value>
        public IMvxCommand SaveCommand
        {
            get;
        }

        /// <summary>
        /// Gets the command that is invoked when users select the Cancel button.
        /// </summary>
        /// <value>The command invoked when cancel.</value>
        public IMvxCommand CancelCommand
        {
            get;
        }

        string _nameTitle;
        /// <summary>
        /// Gets the localized Name title.
        /// </summary>
        public string NameTitle
        {
            get => _nameTitle;

            private set
            {
                if (string.Equals(_nameTitle, value))
                {
                    return;
                }

                _nameTitle = value;
                RaisePropertyChanged(() => NameTitle);
            }
        }

        string _name;
        /// <summary>
        /// Gets the name currently set in our ViewModel.  The entered name must be validated
        /// before it is returned.  If this property is not <c>null</c>, the new value in the 
        /// user control can be used to update the message set name based on the user's entry.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value))
                {
                    return;
                }

                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        string _rawName;
        /// <summary>
        /// Gets or sets the entered name that is used to create the new name.
        /// </summary>
        /// <value>The raw name.</value>
        public string RawName
        {
            get => _rawName;
            set
            {
                if (string.Equals(_rawName, value))
                {
                    return;
                }

                _rawName = value;
                RaisePropertyChanged(() => RawName);

                // Validated on every change, so CanSave, Name and ErrorText always reflect the
                // latest entry.
                UpdateName(_rawName);
            }
        }

        string _errorMessage;
        /// <summary>
        /// Gets a message that describes why the new name is not valid.
        /// </summary>
        /// <value>The error message.</value>
        public string ErrorText
        {
            get => _errorMessage;
            private set
            {
                if (string.Equals(_errorMessage, value))
                {
                    return;
                }

                _errorMessage = value;
                RaisePropertyChanged(() => ErrorText);
            }
        }

        string _descriptionTitle;

        /// <summary>
        /// Gets the localized Description title.
        /// </summary>
        public string DescriptionTitle
        {
            get => _descriptionTitle;

            private set
            {
                if (string.Equals(_descriptionTitle, value))
                {
                    return;
                }

                _descriptionTitle = value;
                RaisePropertyChanged(() => DescriptionTitle);
            }
        }

        /// <summary>
        /// Gets the max length, in characters, of the Description field in the
        /// editor.
        /// </summary>
        public int MaxDescriptionLength => 1000;

        private string _description;
        /// <summary>
        /// Gets or sets the Description property.  May be <c>null</c> (or empty).
        /// Setting this property will fail (have no effect) if the value exceeds the max length
        /// for a description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value))
                {
                    return;
                }

                // Null is accepted. A value of exactly 1000 characters is kept, while 1001 is
                // dropped without raising a change and the previous value stays.
                if (value != null && value.Length > MaxDescriptionLength)
                {
                    return;
                }

                _description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        /// <summary>
        /// Localizes this ViewModel.
        /// </summary>
        public void Localize()
        {
            Title = Strings.EditPageSetInfo;
            SaveButtonLabel = Strings.GenericSave;
            CancelButtonLabel = Strings.GenericCancel;
            NameTitle = Strings.Name;
            DescriptionTitle = Strings.Description;

            // Runs validation even when the RawName setter returned early, as when the constructor
            // assigns a null FriendlyName to the still-null field. It also rebuilds ErrorText
            // whenever the strings are refreshed.
            UpdateName(_rawName);
        }

        /// <summary>
        /// Trims the entry and sets Name, CanSave and ErrorText together. A null, empty or
        /// all-whitespace entry ends with Name null, CanSave false and no error text. For example,
        /// "  Home " is validated and stored as "Home".
        /// </summary>
        void UpdateName(string name)
        {
            string errorText = null;

            if (!string.IsNullOrEmpty(name))
            {
                name = name.Trim();

                // If the name is not empty after cleanup, see if it's valid.
                if (!string.IsNullOrEmpty(name))
                {
                    var result = _userService.ValidateNewPageSetName(name, null);

                    // A name the service reports as taken is still accepted when it matches this
                    // set's own current name, ignoring case in the current culture. So keeping
                    // "Home" or saving it as "home" is allowed. Any other result leaves the dialog
                    // unsaveable.
                    if (result == NameValidationResult.Success ||
                        (result == NameValidationResult.AlreadyExists && string.Equals(Descriptor.FriendlyName, name, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        CanSave = true;
                        SaveCommand.RaiseCanExecuteChanged();

                        ErrorText = null;
                        // Name holds the trimmed, accepted value. It is null whenever the entry is
                        // blank or rejected, so a non-null Name is the value to apply.
                        Name = name;
                        return;
                    }

                    // For errors, use the message based in the Category.
                    errorText = NameValidator.ResultToString(result, NameValidationType.Pageset);
                }
            }

            // If we reached this point, show the original name, with the error.
            Name = null;
            // Clears the save state for blank entries as well as rejected ones. errorText stays
            // null for blank entries, so no message is shown.
            CanSave = false;
            SaveCommand.RaiseCanExecuteChanged();

            ErrorText = errorText;
        }
    }
}
