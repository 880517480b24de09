/*
 * Drives a modal dialog in which the user picks one command from a category. The embedded table
 * view model is bound to this dialog's SelectedItem, so a pick in the table lands in the
 * SelectedItem setter. That setter marks the item, chooses between an Add and a Next caption, and
 * re-evaluates whether Add may run. Cancel closes with ModalResult.Cancel and Add with
 * ModalResult.Ok, handing the result to the action given to the constructor.
 */
using System;
using System.Collections.Generic;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using MvvmCross.Commands;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class CommandCategoryDialogViewModel : ModalViewModel
    {
        private CommandPickerItem _selectedItem;
        /// <summary>
        /// Localized caption for adding directly; the next field holds the caption for moving on to
        /// parameters. Both are filled by Localize and picked between by the SelectedItem setter.
        /// </summary>
        private string _addText;
        private string _nextText;
        private string _categoryNameKey;
        private string _dialogTitle;
        private CommandCategoryDialogTableViewModel _commandCategoryDialogTableViewModel;
        private string _closeText;
        /// <summary>
        /// Backing field of AddText, distinct from _addText, which only caches the localized
        /// caption.
        /// </summary>
        private string _addTextValue;

        public CommandCategoryDialogViewModel(string categoryNameKey, List<CommandPickerItem> commandPickerItems,
            System.Action<ModalResult> resultAction) : base(resultAction)
        {
            CategoryNameKey = categoryNameKey;
            CloseCommand = new MvxCommand(() =>
            {
                Close(ModalResult.Cancel);
            });
            // Add is enabled only while an item is selected; the SelectedItem setter raises the
            // change so bound buttons update.
            AddCommand = new MvxCommand(() =>
            {
                Close(ModalResult.Ok);
            }, canExecute: () => SelectedItem != null);
            // Passing nameof(SelectedItem) binds the table's value to this dialog's SelectedItem
            // property.
            CommandCategoryDialogTableViewModel = new CommandCategoryDialogTableViewModel(this, nameof(SelectedItem), categoryNameKey, commandPickerItems);
            Localize();
        }

        public string CategoryNameKey 
        { 
            get => _categoryNameKey; 
            private set
            {
                if (string.Equals(_categoryNameKey, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _categoryNameKey = value;
                RaisePropertyChanged();
            }
        }

        public string DialogTitle
        {
            get => _dialogTitle;
            set
            {
                if (string.Equals(_dialogTitle, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _dialogTitle = value;
                RaisePropertyChanged();
            }
        }

        public IMvxCommand CloseCommand { get; }
        public IMvxCommand AddCommand { get; }

        public CommandCategoryDialogTableViewModel CommandCategoryDialogTableViewModel
        {
            get => _commandCategoryDialogTableViewModel;

            private set
            {
                if (Equals(_commandCategoryDialogTableViewModel, value))
                {
                    return;
                }

                _commandCategoryDialogTableViewModel = value;
                RaisePropertyChanged();
            }
        }

        public string CloseText
        {
            get => _closeText;

            private set
            {
                if (string.Equals(_closeText, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _closeText = value;
                RaisePropertyChanged();
            }
        }

        public string AddText
        {
            get => _addTextValue;

            private set
            {
                if (string.Equals(_addTextValue, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _addTextValue = value;
                RaisePropertyChanged();
            }
        }

        public CommandPickerItem SelectedItem
        {
            get => _selectedItem;

            set
            {
                if (Equals(_selectedItem, value))
                {
                    return;
                }

                // Clears the flag on the old item before replacing it, so at most one item is
                // marked through this property.
                if (_selectedItem != null)
                {
                    _selectedItem.IsSelected = false;
                }

                _selectedItem = value;
                RaisePropertyChanged();

                if (_selectedItem != null)
                {
                    _selectedItem.IsSelected = true;
                    // A view model is built for the chosen command only to read
                    // AutoPushToParameterViewModel; when it is true, the button reads Next instead
                    // of Add.
                    var commandViewModel = CommandViewModelFactory.CreateViewModel(_selectedItem.Command.FactoryCommandHandler(), null, false);
                    if (commandViewModel != null && commandViewModel.AutoPushToParameterViewModel)
                    {
                        AddText = _nextText;
                        AddCommand.TryRaiseCanExecuteChanged();
                        return;
                    }
                }

                // Reached when the selection was cleared or the command does not move straight on
                // to a parameter view model.
                AddText = _addText;
                AddCommand.TryRaiseCanExecuteChanged();
            }
        }

        public void Localize()
        {
            // The title has two lines: the localized category name, a newline, then the
            // action-descriptions text.
            DialogTitle = Localizer.Instance.Localize(CategoryNameKey, Strings.Culture) + "\n" + Strings.ActionDescriptions;
            _addText = Strings.AddAction;
            _nextText = Strings.Next;
            // Resets the visible caption to the Add text even if the current selection calls for
            // Next.
            AddText = _addText;
            CloseText = Strings.GenericCancel;
        }
    }
}
