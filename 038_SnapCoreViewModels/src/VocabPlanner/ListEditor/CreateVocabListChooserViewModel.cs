/*
 * Holds a modal chooser for how a new vocab list should be created. The two create commands first
 * store the choice in ListCreationType and then close the modal with Ok. Cancel closes with Cancel
 * and leaves the type as it was, which is None unless a create command already ran. Button
 * captions are read from Strings by Localize, which runs once in the constructor and can be run
 * again to refresh them.
 */
using MvvmCross.Commands;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using System;

namespace Snap.Core.ViewModels.VocabPlanner.ListEditor
{
    public class CreateVocabListChooserViewModel : ModalViewModel, ILocalizable
    {
        private VocabListCreationType _listCreationType;
        private string _emptyListLabel;
        private string _importLocalLabel;
        private string _cancelLabel;

        public CreateVocabListChooserViewModel(Action<ModalResult> resultAction) : base(resultAction)
        {
            // Starting at None means a modal that is only cancelled still reports that no creation
            // type was chosen.
            ListCreationType = VocabListCreationType.None;
            // Fills the button labels right away so bound views have text as soon as the chooser
            // is shown.
            Localize();
        }

        public VocabListCreationType ListCreationType
        {
            get { return _listCreationType; }
            set
            {
                // Skips the PropertyChanged notification when the same type is assigned again.
                if (_listCreationType == value)
                {
                    return;
                }

                _listCreationType = value;
                RaisePropertyChanged(nameof(ListCreationType));
            }
        }

        public string EmptyListLabel
        {
            get { return _emptyListLabel; }
            private set
            {
                // Ordinal comparison means re-running Localize with unchanged strings raises no
                // change events.
                if (string.Equals(_emptyListLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _emptyListLabel = value;
                RaisePropertyChanged(nameof(EmptyListLabel));
            }
        }

        public string ImportLocalLabel
        {
            get { return _importLocalLabel; }
            private set
            {
                if (string.Equals(_importLocalLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _importLocalLabel = value;
                RaisePropertyChanged(nameof(ImportLocalLabel));
            }
        }

        public string CancelLabel
        {
            get { return _cancelLabel; }
            private set
            {
                if (string.Equals(_cancelLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cancelLabel = value;
                RaisePropertyChanged(nameof(CancelLabel));
            }
        }

        public IMvxCommand CreateEmptyListCommand =>
            Commands.Get(() =>
            {
                // The type is assigned before Close so it is already in place when the Ok result
                // is handled.
                ListCreationType = VocabListCreationType.Empty;
                Close(ModalResult.Ok);
            });

        public IMvxCommand ImportLocalListCommand =>
            Commands.Get(() =>
            {
                ListCreationType = VocabListCreationType.LocalImport;
                Close(ModalResult.Ok);
            });

        public IMvxCommand CancelCommand =>
            Commands.Get(() =>
            {
                // Nothing is reset here, so ListCreationType keeps whatever value it had.
                Close(ModalResult.Cancel);
            });

        public void Localize()
        {
            EmptyListLabel = Strings.VocabFilterNewEmptyList;
            ImportLocalLabel = Strings.ImportPagesLocal;
            CancelLabel = Strings.GenericCancel;
        }
    }
}
