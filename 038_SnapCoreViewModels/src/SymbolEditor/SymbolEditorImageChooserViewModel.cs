using System;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.SymbolEditor
{
    /// <summary>
    /// The <see cref="ImageChooserViewModel"/> for the <see cref="SeView"/>.  This adds a way to access a symbol picker.
    /// </summary>
    public class SymbolEditorImageChooserViewModel: ImageChooserViewModel
    {
        private readonly ISymbolPickerViewModelDelegate _delegate;
        private readonly IDialogPresenter               _dialogPresenter;
        private SymbolPickerDialogViewModel _symbolPickerDialogViewModel;
        private Common.BritezaCommand _openSymbolLibraryCommand;
        private string            _pickSymbolPickerLabel;

        /// <summary>
        /// Creates a new instance of <see cref="SymbolEditorImageChooserViewModel"/> based on resultAction, maxSize,
        /// and symbolPickerdelegate.
        /// </summary>
        /// <param name="resultAction">An <see cref="Action"/> instance to execute when the closing event occurs.</param>
        /// <param name="maxSize">The maximum <see cref="BritezaSize"/> an image can occupy in the editor.</param>
        /// <param name="symbolPickerDelegate">
        /// The delegate used to initialize the <see cref="SymbolPickerDialogViewModel"/> instance.
        /// </param>
        public SymbolEditorImageChooserViewModel(Action<ModalResult> resultAction, BritezaSize maxSize,
                                                 ISymbolPickerViewModelDelegate symbolPickerDelegate)
            : base(resultAction, maxSize)
        {
            _delegate = symbolPickerDelegate;
            // The command only marks the chooser busy and switches Source to the symbol picker. It
            // does not call ShowSymbolPicker itself.
            OpenSymbolLibraryCommand = new BritezaCommand(() =>
            {
                IsBusy = true;
                Source = ImageChooserSource.SymbolPicker;
            });
            _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
            // Localize runs last so that the base text and PickSymbolPickerLabel are filled before
            // the view first reads them.
            Localize();
        }

        /// <summary>
        /// Gets or sets a command to show the SymbolPicker.
        /// </summary>
        public BritezaCommand OpenSymbolLibraryCommand
        {
            get => _openSymbolLibraryCommand;
            private set
            {
                if (Equals(_openSymbolLibraryCommand, value))
                {
                    return;
                }

                _openSymbolLibraryCommand = value;
                RaisePropertyChanged(() => OpenSymbolLibraryCommand);
            }
        }

        /// <summary>
        /// Gets or sets a string value for a textual representation of asking the user to press the Symbol Library button.
        /// </summary>
        public string PickSymbolPickerLabel
        {
            get => _pickSymbolPickerLabel;
            private set
            {
                if (string.Equals(_pickSymbolPickerLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pickSymbolPickerLabel = value;
                RaisePropertyChanged(() => PickSymbolPickerLabel);
            }
        }

        /// <inheritdoc />
        public override void Localize()
        {
            base.Localize();
            PickSymbolPickerLabel = Strings.SymbolLibraryLabel;
        }

        /// <summary>
        /// Shows the <see cref="SymbolPickerDialogViewModel"/>.
        /// </summary>
        public void ShowSymbolPicker()
        {
            // The callback reads the field when it runs, not a captured local, so it acts on
            // whichever picker is held at that moment. A second call before close replaces that
            // picker.
            _symbolPickerDialogViewModel = new SymbolPickerDialogViewModel(result =>
            {
                // Any result other than success leaves SelectedImage as it was.
                if (result == ModalResult.Ok)
                {
                    SelectedImage = _symbolPickerDialogViewModel.Image;
                }

                // Close before clearing, because CloseDialog needs the same instance that was
                // shown.
                _dialogPresenter.CloseDialog(_symbolPickerDialogViewModel);
                _symbolPickerDialogViewModel = null;
            }, _delegate.LanguageModel, _delegate, searchTerm: _delegate.SymbolSearchTerm);
            _dialogPresenter.ShowDialog(new StandardDialogInfo(_symbolPickerDialogViewModel));
        }
    }
}
