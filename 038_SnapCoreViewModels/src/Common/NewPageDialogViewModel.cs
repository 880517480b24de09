using System;
using System.Collections.Generic;

using MvvmCross.Commands;

using Briteza.DataStructures;
using Briteza.LanguageModel.Core;

using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Editor;

namespace Snap.Core.ViewModels.Common
{
    ///<summary>View model for a dialog that creates a name for a new page. Used to create both new pages and empty pages.</summary>
    public class NewPageDialogViewModel : ModalViewModel, IEditorViewModel, ISymbolPickerViewModelDelegate
    {
        SymbolPickerViewModel _symbolPickerViewModel;
        IPageSetEditor _editor;
        IBritezaImage _pageSymbol;
        string _pageName;
        ///<summary>This is the raw data that was passed in into the name field.</summary>
        string _rawName;
        ///<summary>Define's whether the symbol picker will be updated when the name is changed.</summary>
        bool _searchTermFollowsPageName;
        ///<summary>This is the raw data that was passed in for the search symbol term.</summary>
        string _symbolSearchTerm;
        private string _title;
        private string _nameLabel;
        private string _saveButtonLabel;
        private string _cancelButtonLabel;
        private string _errorText;
        private readonly string _titleKey;
        private bool _canSave;
        readonly Lazy<List<string>> _cachedPageNames;
        private bool _symbolFollowsSearchTerm;

        /// <summary>
        /// Starts with the given name and symbol (either may be null). The title is localized from
        /// <paramref name="parentTitleKey"/>.
        /// </summary>
        public NewPageDialogViewModel(Action<ModalResult> resultAction, IPageSetEditor editor, string pageName = null,
            IBritezaImage pageSymbol = null, string parentTitleKey = null, ILanguageModel languageModel = null)
            : base(resultAction)
        {
            this.Editor = editor;
            this.LanguageModel = languageModel;
            _titleKey = parentTitleKey;
            _cachedPageNames = new Lazy<List<string>>(() => editor.PageSet.GetPageNames());
            // The picker must exist before RawName is set.
            this.SymbolPickerViewModel = new SymbolPickerViewModel(nameof(NewPageDialogViewModel), this);
            this.PageSymbol = pageSymbol;
            this.RawName = pageName;
            this.Localize();
        }

        #region Properties
        /// <summary>
        /// Name of the page shown in the UI
        /// </summary>
        public string PageName
        {
            get => _pageName;
            private set
            {
                if (string.Equals(_pageName, value))
                {
                    return;
                }
                _pageName = value;
                this.RaisePropertyChanged(() => this.PageName);
            }
        }

        ///<summary>Name for page typed by the user to create the new page.</summary>
        public string RawName
        {
            get => _rawName;
            set
            {
                if (string.Equals(_rawName, value))
                {
                    return;
                }
                // SymbolPickerViewModel must be assigned before RawName is set, or this line
                // throws NullReferenceException.
                this.SymbolPickerViewModel.IsUpdatingSearchTermFromUser = true;
                // While no separate search term has been entered, the symbol search follows
                // whatever is typed as the name.
                if (string.IsNullOrEmpty(this._symbolSearchTerm))
                {
                    this._searchTermFollowsPageName = true;
                }
                _rawName = value;
                // SymbolSearchTerm is raised too, because its getter returns RawName while it
                // follows the name.
                this.RaisePropertyChanged(() => this.SymbolSearchTerm);
                this.RaisePropertyChanged(() => this.RawName);
                // RawName keeps the text exactly as typed. Only the trimmed copy is validated and
                // exposed as PageName.
                UpdateName(_rawName);
            }
        }

        ///<summary>Image shown for a page.</summary>
        public IBritezaImage PageSymbol
        {
            get => _pageSymbol;
            set
            {
                if (Equals(_pageSymbol, value))
                {
                    return;
                }
                _pageSymbol = value;
                // Image is this same value as seen by the symbol picker, so both notifications are
                // needed.
                this.RaisePropertyChanged(() => this.Image);
                this.RaisePropertyChanged(() => this.PageSymbol);
            }
        }

        ///<summary>Title of the menu.</summary>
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
                this.RaisePropertyChanged(() => this.Title);
            }
        }

        ///<summary>Label for the name input.</summary>
        public string NameLabel
        {
            get => _nameLabel;
            private set
            {
                if (string.Equals(_nameLabel, value))
                {
                    return;
                }
                _nameLabel = value;
                this.RaisePropertyChanged(() => this.NameLabel);
            }
        }

        ///<summary>Label for the save button.</summary>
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
                this.RaisePropertyChanged(() => this.SaveButtonLabel);
            }
        }

        ///<summary>Label for the cancel button.</summary>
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
                this.RaisePropertyChanged(() => this.CancelButtonLabel);
            }
        }

        ///<summary>Text for the error provided by the name validator.</summary>
        public string ErrorText
        {
            get => _errorText;
            private set
            {
                if (string.Equals(_errorText, value))
                {
                    return;
                }
                _errorText = value;
                this.RaisePropertyChanged(() => this.ErrorText);
            }
        }

        ///<summary>Bool for if the page is valid enough to be saved.</summary>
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
                // SaveCommand is raised because its can-execute predicate reads CanSave.
                this.RaisePropertyChanged(() => this.SaveCommand);
                this.RaisePropertyChanged(() => this.CanSave);
            }
        }
        #endregion

        #region Events
        #region Commands
        ///<summary>Command that is triggered when the save button is pressed to attempt to create the page.</summary>
        public IMvxCommand SaveCommand => this.Commands.Get(
            () => Close(ModalResult.Ok),
            () => this.CanSave,
            nameof(SaveCommand));

        ///<summary>Command that is triggered when the cancel button is pressed to dismiss the dialog and not create a new page.</summary>
        public IMvxCommand CancelCommand => this.Commands.Get(() => Close(ModalResult.Cancel),
            nameof(CancelCommand));

        ///<summary>Contains the styles that the new page can take on</summary>
        public SymbolPickerViewModel SymbolPickerViewModel
        {
            get => _symbolPickerViewModel;
            set
            {
                if (Equals(_symbolPickerViewModel, value))
                {
                    return;
                }
                _symbolPickerViewModel = value;
                this.RaisePropertyChanged(() => this.SymbolPickerViewModel);
            }
        }

        public IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                if (Equals(_editor, value))
                {
                    return;
                }
                _editor = value;
                this.RaisePropertyChanged(() => this.Editor);
            }
        }
        #endregion
        #endregion

        #region Implmentation of IEditorViewModel
        ///<summary>Implementation of IEditorViewModel</summary>
        public void Localize()
        {
            // The picker may not exist yet, hence the null check. It is localized first so its
            // labels switch culture with the dialog.
            this._symbolPickerViewModel?.TryLocalize();
            Title = Localizer.Instance.Localize(_titleKey, Strings.Culture);
            NameLabel = Strings.Name;
            SaveButtonLabel = Strings.Create;
            CancelButtonLabel = Strings.GenericCancel;
            // Validation runs again so ErrorText is rebuilt in the current culture. Editor must
            // already be set.
            this.UpdateName(_rawName);
        }

        #endregion

        #region Methods
        private void UpdateName(string name)
        {
            // Trimming makes "  Food " validate and be stored as "Food". A null name stays null
            // and goes to the validator as such.
            name = name?.Trim();
            // Editor and its PageSet must be non-null. The page-name list is built only on the
            // first validation and reused after that.
            NameValidationResult result = this.Editor.PageSet.ValidateNewPageName(name, _cachedPageNames.Value);
            switch (result)
            {
                case NameValidationResult.Success:
                    this.PageName = name;
                    this.CanSave = true;
                    this.ErrorText = null;
                    // CanExecuteChanged is raised explicitly because the CanSave setter only
                    // raises PropertyChanged, and not at all when the value is unchanged.
                    this.SaveCommand.RaiseCanExecuteChanged();
                    break;
                // A duplicate name still allows saving. The message is shown as a warning only.
                case NameValidationResult.AlreadyExists:
                    this.PageName = name;
                    this.CanSave = true;
                    this.ErrorText = NameValidator.ResultToString(result);
                    this.SaveCommand.RaiseCanExecuteChanged();
                    break;
                // Unfinished input disables save but shows no error, so text still being typed is
                // not flagged.
                case NameValidationResult.Incomplete:
                    this.PageName = null;
                    this.CanSave = false;
                    this.ErrorText = null;
                    this.SaveCommand.RaiseCanExecuteChanged();
                    break;
                // These results block saving and show the validator's message. Results not listed
                // here leave the previous name, CanSave and error in place.
                case NameValidationResult.NullOrEmpty:
                case NameValidationResult.InvalidCharacters:
                case NameValidationResult.SystemReserved:
                    this.PageName = null;
                    this.CanSave = false;
                    this.ErrorText = NameValidator.ResultToString(result);
                    this.SaveCommand.RaiseCanExecuteChanged();
                    break;
            }
        }
        #endregion

        #region ISymbolPickerViewModelDelegate implementation
        ///<summary>Image that is the currently selected symbol.</summary>
        public IBritezaImage Image
        {
            get
            {
                return this.PageSymbol;
            }
            set
            {
                if (Equals(Image, value))
                {
                    return;
                }
                this.PageSymbol = value;
                this.RaisePropertyChanged(() => this.Image);
            }
        }

        ///<summary>Term used to suggest symbols for this page.</summary>
        public string SymbolSearchTerm
        {
            get
            {
                // While following, the stored _symbolSearchTerm is ignored and the typed name is
                // returned.
                if (_searchTermFollowsPageName)
                {
                    return this.RawName;
                }
                return _symbolSearchTerm;
            }
            set
            {
                if (string.Equals(_symbolSearchTerm, value))
                {
                    return;
                }

                // if we are resetting the values back to null
                if (string.IsNullOrEmpty(value) && string.IsNullOrEmpty(this.RawName))
                {
                    this._searchTermFollowsPageName = true;
                }
                // if the raw name is not empty, setting the search term to empty removes symbols
                else if (this.RawName != value)
                {
                    this._searchTermFollowsPageName = false;
                }
                // The term is stored even while following the name; the getter ignores it until
                // following stops.
                _symbolSearchTerm = value;
                this.RaisePropertyChanged(() => this.SymbolSearchTerm);
            }
        }

        ///<summary>Implementation of ISymbolPickerViewModelDelegate, defines if the image is automatically set when the search term changes.</summary>
        public bool SymbolFollowsSearchTerm
        {
            get => _symbolFollowsSearchTerm;
            set
            {
                if (_symbolFollowsSearchTerm == value)
                {
                    return;
                }
                _symbolFollowsSearchTerm = value;
                this.RaisePropertyChanged(() => this.SymbolFollowsSearchTerm);
            }
        }

        ///<summary>Implemented ISymbolPickerViewModelDelegate, does nothing.</summary>
        public bool SymbolAutoSetBySearch { set { } }

        ///<summary>New pages always have symbols that can be set.</summary>
        public bool CanEditSymbol => true;

        ///<summary>Not set: choosing a symbol here does not confirm the dialog.</summary>
        System.Windows.Input.ICommand ISymbolPickerViewModelDelegate.SelectSymbolAndConfirm => null;

        ///<summary>Returns the size used for new pages.</summary>
        public BritezaSize GetTargetSize()
        {
            // New page symbols are sized to the minimum custom image size.
            return CustomImageSizeHelper.MinCustomImageSize;
        }

        public ILanguageModel LanguageModel { get; }
        #endregion

    }
}
