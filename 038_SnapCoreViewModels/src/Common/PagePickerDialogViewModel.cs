/*
 * Drives a dialog where the user picks one page from the editor's page set and, when copying,
 * types a name for the copy. The embedded page picker works in single-selection mode. Its
 * collection-change notifications feed the first selected page into SelectedPageInfo. Typed names
 * go through RawName into UpdateName, which trims and validates them and sets either PageCopyName
 * or an error message. CanSave combines both inputs: a page must be chosen, and a non-empty copy
 * name is required only when CreateCopy is set. Save and Cancel close the dialog through the base
 * class with Ok or Cancel.
 */
using System;
using System.Collections.Specialized;
using System.Linq;

using MvvmCross.Commands;

using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Editor;

namespace Snap.Core.ViewModels.Common
{
    ///<summary>View model for presenting a dialog window to select pages from a page set.</summary>
    public class PagePickerDialogViewModel : ModalViewModel, IEditorViewModel
    {
        IPageSetEditor _editor;
        private string _title;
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
        ///<summary>Whether to copy the page or to move with the copy name.</summary>
        public bool CreateCopy { get; }
        /// <summary>
        /// Name of Page Picker Dialog in UI
        /// </summary>
        private string _nameLabel;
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

        private string _pageCopyName;
        ///<summary>Name of the page copy for presentation of UI.</summary>
        public string PageCopyName
        {
            get => _pageCopyName;
            private set
            {
                if (string.Equals(_pageCopyName, value))
                {
                    return;
                }
                _pageCopyName = value;
                // CanSave is computed from PageCopyName, so its change is announced together with
                // the name.
                this.RaisePropertyChanged(() => this.CanSave);
                this.RaisePropertyChanged(() => this.PageCopyName);
            }
        }

        private string _rawName;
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
                this.RaisePropertyChanged(() => this.RawName);
                // Every distinct raw value is validated, including null, which stays null after
                // the trim.
                UpdateName(_rawName);
            }
        }

        private string _errorText;
        ///<summary>Error text to be presented about the page name.</summary>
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
        PageInfo _selectedPageInfo;
        public PageInfo SelectedPageInfo
        {
            get => _selectedPageInfo;
            set
            {
                if (Equals(_selectedPageInfo, value))
                {
                    return;
                }
                _selectedPageInfo = value;
                this.RaisePropertyChanged(() => this.SelectedPageInfo);
                // CanSave is computed, so it is notified by name, and the save command is
                // re-queried on every selection change.
                this.RaisePropertyChanged(nameof(CanSave));
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public PagePickerViewModel PagePickerViewModel { get; }
        private string _saveButtonText;
        public string SaveButtonText
        {
            get => _saveButtonText;
            private set
            {
                if (string.Equals(_saveButtonText, value))
                {
                    return;
                }
                _saveButtonText = value;
                this.RaisePropertyChanged(() => this.SaveButtonText);
            }
        }

        /// <summary>
        /// Its canExecute reads CanSave each time it is queried. Every change that affects CanSave
        /// must therefore call RaiseCanExecuteChanged.
        /// </summary>
        public IMvxCommand SaveCommand { get; }

        /// <summary>
        /// Whether it's a valid input or not
        /// </summary>
        public bool CanSave => this.SelectedPageInfo != null && (!this.CreateCopy || !string.IsNullOrEmpty(this.PageCopyName));

        /// <summary>
        /// This is the text of the button.
        /// </summary>
        private string _cancelButtonText;
        public string CancelButtonText
        {
            get => _cancelButtonText;
            private set
            {
                if (string.Equals(_cancelButtonText, value))
                {
                    return;
                }
                _cancelButtonText = value;
                this.RaisePropertyChanged(() => this.CancelButtonText);
            }
        }
        ///<summary>Command to cancel the dialog.</summary>
        public IMvxCommand CancelCommand { get; }

        /// <summary>
        /// Editor that this dialog is editing.
        /// </summary>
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
                // During the constructor the picker does not exist yet, so nothing is forwarded
                // then. Only later assignments reach the picker this way.
                this.PagePickerViewModel?.TrySetPageSetEditor(value);
            }
        }

        public PagePickerDialogViewModel(IPageSetEditor editor, string titleKey, Action<ModalResult> resultAction, bool createCopy, string saveKey = null) : base(resultAction)
        {
            // Editor is set before the picker is created, which is why the picker receives _editor
            // through its own constructor.
            this.Editor = editor;
            this._titleKey = titleKey;
            // Without a save key, the button text falls back to the "Create" localization key.
            this._saveKey = saveKey ?? "Create";
            this.CreateCopy = createCopy;
            this.PagePickerViewModel = new PagePickerViewModel(this._editor, this._titleKey, null, CollectionSelectionMode.Single);
            this.PagePickerViewModel.Subscribe(this.OnPageSelected);
            this.SaveCommand = new MvxCommand(() => Close(ModalResult.Ok), () => this.CanSave);
            this.CancelCommand = new MvxCommand(() => Close(ModalResult.Cancel));
            // Localize must come last because it reads _titleKey and _saveKey, which are assigned
            // above.
            this.Localize();
        }

        readonly string _saveKey;
        readonly string _titleKey;

        #region Implementation of IEditorViewModel
        public void Localize()
        {
            // Title and save text are looked up by key in the current culture. The other labels
            // come straight from the strings resource.
            Title = Localizer.Instance.Localize(_titleKey, Strings.Culture);
            NameLabel = Strings.Name;
            SaveButtonText = Localizer.Instance.Localize(_saveKey, Strings.Culture);
            CancelButtonText = Strings.GenericCancel;
        }
        #endregion

        private void OnPageSelected(object sender, NotifyCollectionChangedEventArgs args)
        {
            // With single selection, the first selected page is the selection. An empty selection
            // yields null, which disables saving.
            SelectedPageInfo = this.PagePickerViewModel.SelectedPages.FirstOrDefault();
        }

        private void UpdateName(string name)
        {
            // Trimming makes "  Home " validate and get stored as "Home".
            name = name?.Trim();
            // Only the name is passed, with no cached list of existing page names.
            NameValidationResult result = this._editor.PageSet.ValidateNewPageName(name);
            switch (result)
            {
                case NameValidationResult.Success:
                    this.PageCopyName = name;
                    this.ErrorText = null;
                    this.SaveCommand.RaiseCanExecuteChanged();
                    break;
                // A duplicate name is still stored as the copy name, so saving stays possible
                // while the error text is shown as a warning.
                case NameValidationResult.AlreadyExists:
                    this.PageCopyName = name;
                    this.ErrorText = NameValidator.ResultToString(result);
                    this.SaveCommand.RaiseCanExecuteChanged();
                    break;
                // Incomplete input clears the copy name without a message, so saving is disabled
                // when copying but nothing is flagged to the user.
                case NameValidationResult.Incomplete:
                    this.PageCopyName = null;
                    this.ErrorText = null;
                    this.SaveCommand.RaiseCanExecuteChanged();
                    break;
                // These results clear the copy name and show the validator's message for the
                // specific failure.
                case NameValidationResult.NullOrEmpty:
                case NameValidationResult.InvalidCharacters:
                case NameValidationResult.SystemReserved:
                    this.PageCopyName = null;
                    this.ErrorText = NameValidator.ResultToString(result);
                    this.SaveCommand.RaiseCanExecuteChanged();
                    break;
            }
        }
    }
}
