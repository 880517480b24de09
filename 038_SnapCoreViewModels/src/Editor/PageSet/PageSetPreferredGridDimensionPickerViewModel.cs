using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    /// <summary>
    /// A dialog for picking the rows and columns of a new preferred grid size. The owner reads
    /// <see cref="Cols"/>, <see cref="Rows"/> and <see cref="CanSave"/> when the dialog closes.
    /// </summary>
    public class PageSetPreferredGridDimensionPickerViewModel : ModalViewModel, ILocalizable
    {
        private int _rows;
        private int _cols;

        /// <summary>
        /// Both lists offer every size from GridDimensionInfo.MinGridDimension to MaxGridDimension.
        /// Nothing is picked at first, so Save stays disabled until a row and a column count are
        /// chosen.
        /// </summary>
        public PageSetPreferredGridDimensionPickerViewModel(Action<ModalResult> resultAction)
            : base(resultAction)
        {
            var options = Enumerable.Range(GridDimensionInfo.MinGridDimension,
                GridDimensionInfo.MaxGridDimension - GridDimensionInfo.MinGridDimension + 1).ToList();
            RowOptions = options;
            ColOptions = options;

            SaveCommand = new MvxCommand(() => Close(ModalResult.Ok), () => CanSave);
            CancelCommand = new MvxCommand(() => Close(ModalResult.Cancel));

            Localize();
        }

        public IReadOnlyList<int> RowOptions { get; }

        public IReadOnlyList<int> ColOptions { get; }

        public int Rows
        {
            get => _rows;
            set
            {
                if (_rows == value)
                {
                    return;
                }

                _rows = value;
                RaisePropertyChanged(() => Rows);
                RaisePropertyChanged(() => CanSave);
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public int Cols
        {
            get => _cols;
            set
            {
                if (_cols == value)
                {
                    return;
                }

                _cols = value;
                RaisePropertyChanged(() => Cols);
                RaisePropertyChanged(() => CanSave);
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public bool CanSave => Rows > 0 && Cols > 0;

        public IMvxCommand SaveCommand { get; }

        public IMvxCommand CancelCommand { get; }

        public string Title { get; private set; }

        public string AddButtonLabel { get; private set; }

        public string CancelButtonLabel { get; private set; }

        public string RowsHeader { get; private set; }

        public string ColsHeader { get; private set; }

        public void Localize()
        {
            Title = Strings.PageSetGridSizeAddPreferred;
            AddButtonLabel = Strings.GenericAdd;
            CancelButtonLabel = Strings.GenericCancel;
            RowsHeader = Strings.RowsHeader;
            ColsHeader = Strings.ColumnsHeader;
            RaisePropertyChanged(string.Empty);
        }
    }
}
