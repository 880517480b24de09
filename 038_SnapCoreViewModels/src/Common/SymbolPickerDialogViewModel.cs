/*
 * Backs a modal dialog that hosts a SymbolPickerViewModel, giving the dialog a localized title and
 * button texts and handing the picker this dialog as its delegate, through which it exposes the
 * language model, image, search term and target size. A static one-way binding description links
 * the CanBeDismissed properties of the dialog and the picker; the per-instance binding context
 * created in the constructor applies it, and OnClosing disposes that context before the base close
 * runs. Done asks the picker to prepare its result and closes with Ok only when that succeeds,
 * while Cancel closes with Cancel; both commands are enabled only while CanBeDismissed is true.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;

using MvvmCross.Commands;

using Snap.Core.Common;
using Snap.Core.Locale;

using Briteza.DataStructures;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Common
{
    public class SymbolPickerDialogViewModel : ModalViewModel, ISymbolPickerViewModelDelegate, IImageTarget, ILocalizable
    {
        /// <summary>
        /// Built once in the static constructor and shared by every dialog instance; each instance
        /// only creates its own binding context from it.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<SymbolPickerDialogViewModel, SymbolPickerViewModel> _symbolPickerBindingDescription;

        private readonly CommandDictionary _commands;
        private readonly IImageTarget _imageTarget;

        private bool _canBeDismissed;
        /// <summary>
        /// Set to null after disposal in OnClosing, so a second close finds nothing to dispose.
        /// </summary>
        private SimpleOneWayBindingContext<SymbolPickerDialogViewModel, SymbolPickerViewModel> _symbolPickerBindingContext;
        private IBritezaImage _image;
        private string _symbolSearchTerm;
        private bool _symbolFollowsSearchTerm;

        public SymbolPickerDialogViewModel(
            Action<ModalResult> onDone,
            ILanguageModel languageModel,
            IImageTarget imageTarget,
            IBritezaImage image = null,
            string searchTerm = null)
            : base(onDone)
        {
            LanguageModel = languageModel;
            _imageTarget = imageTarget;
            // Image and search term are assigned before the picker is created with this dialog as
            // its delegate.
            Image = image;
            SymbolSearchTerm = searchTerm;

            _commands = new CommandDictionary();
            SymbolPickerViewModel = new SymbolPickerViewModel("SymbolPickerDialogViewModel", this, false);
            _symbolPickerBindingContext = new SimpleOneWayBindingContext<SymbolPickerDialogViewModel, SymbolPickerViewModel>(
                this, SymbolPickerViewModel, _symbolPickerBindingDescription);

            // Follows the search term only when the dialog was opened without an image; a supplied
            // image keeps this false.
            SymbolFollowsSearchTerm = Image == null;

            Localize();
        }

        static SymbolPickerDialogViewModel()
        {
            var symbolPickerDescription = new SimpleOneWayBindingDescription<SymbolPickerDialogViewModel, SymbolPickerViewModel>();

            symbolPickerDescription.Add(
                vm => vm.CanBeDismissed,
                m => m.CanBeDismissed);

            _symbolPickerBindingDescription = symbolPickerDescription;
        }

        private SymbolPickerViewModel _symbolPickerViewModel;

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
                RaisePropertyChanged(() => SymbolPickerViewModel);
            }
        }

        private string _title;
        private string _doneButtonText;
        private string _cancelButtonText;

        public string Title
        {
            get => _title;
            private set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string DoneButtonText
        {
            get => _doneButtonText;

            private set
            {
                if (string.Equals(_doneButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _doneButtonText = value;
                RaisePropertyChanged(() => DoneButtonText);
            }
        }

        public string CancelButtonText
        {
            get => _cancelButtonText;

            private set
            {
                if (string.Equals(_cancelButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cancelButtonText = value;
                RaisePropertyChanged(() => CancelButtonText);
            }
        }

        public bool CanBeDismissed
        {
            get => _canBeDismissed;
            // CanBeDismissed starts false, so both commands are disabled until the setter is
            // reached with true.
            private set
            {
                if (_canBeDismissed == value)
                {
                    return;
                }

                _canBeDismissed = value;
                // Besides the change notifications, RaiseCanExecuteChanged is called so bound
                // buttons re-query the CanBeDismissed predicate; SelectSymbolAndConfirm is
                // notified too because it returns DoneCommand.
                RaisePropertyChanged(() => DoneCommand);
                RaisePropertyChanged(() => SelectSymbolAndConfirm);
                RaisePropertyChanged(() => CancelCommand);
                RaisePropertyChanged(() => CanBeDismissed);

                DoneCommand.RaiseCanExecuteChanged();
                CancelCommand.RaiseCanExecuteChanged();
            }
        }

        public IMvxCommand DoneCommand => _commands.Get(
            async () =>
            {
                // When PrepareResult returns false the dialog stays open and no result is
                // reported.
                if (await SymbolPickerViewModel.PrepareResult())
                {
                    Close(ModalResult.Ok);
                }
            },
            () => CanBeDismissed);

        public IMvxCommand CancelCommand => _commands.Get(
            () => Close(ModalResult.Cancel),
            () => CanBeDismissed);

        public void Localize()
        {
            Title = Strings.SymbolSearch;
            DoneButtonText = Strings.GenericDone;
            CancelButtonText = Strings.GenericCancel;
        }

        protected override void OnClosing(ModalResult result)
        {
            // The binding context is released before the base close runs, so no more values are
            // carried between dialog and picker during or after closing.
            _symbolPickerBindingContext?.Dispose();
            _symbolPickerBindingContext = null;

            base.OnClosing(result);
        }

        public IBritezaImage Image
        {
            get => _image;
            set
            {
                if (Equals(_image, value))
                {
                    return;
                }

                _image = value;
                RaisePropertyChanged(() => Image);
            }
        }

        public string SymbolSearchTerm
        {
            get => _symbolSearchTerm;
            set
            {
                if (string.Equals(_symbolSearchTerm, value, StringComparison.Ordinal))
                {
                    return;
                }

                _symbolSearchTerm = value;
                RaisePropertyChanged(() => SymbolSearchTerm);
            }
        }

        public ILanguageModel LanguageModel { get; }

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
                RaisePropertyChanged(() => SymbolFollowsSearchTerm);
            }
        }

        /// <summary>
        /// The value passed in is ignored; CanEditSymbol is always true for this dialog.
        /// </summary>
        bool ISymbolPickerViewModelDelegate.SymbolAutoSetBySearch { set { } }

        bool ISymbolPickerViewModelDelegate.CanEditSymbol => true;

        /// <summary>
        /// Returns the same command as DoneCommand, so confirming a symbol follows the same
        /// PrepareResult and CanBeDismissed rules.
        /// </summary>
        public ICommand SelectSymbolAndConfirm => DoneCommand;

        /// <summary>
        /// Forwards to the image target given at construction; with no target the size is 0 by 0.
        /// </summary>
        public BritezaSize GetTargetSize() => _imageTarget?.GetTargetSize() ?? new BritezaSize(0, 0);
    }
}
