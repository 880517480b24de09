/*
 * Runs a temporary copy-to mode on a page set. It builds a replacement message bar page with
 * Accept and Cancel buttons and, when there is room, a message window. It previews one copy
 * operation at a time on the grid, then either persists and registers that operation on accept or
 * inverts it on cancel. The constructor builds the message bar before any SelectCopyTarget call,
 * because that step creates the accept button the selection code enables. Both AcceptCopy and
 * CancelCopy put the page set back in Use mode.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.EntityModel
{
    public class CopyToMode : ICopyToMode, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Resolved from the container once for the class and shared by every instance; it supplies
        /// the button images.
        /// </summary>
        private static IResourceService ResourceService { get; } = CoreIoc.Provider.Resolve<IResourceService>();

        private readonly IEditingContext _editingContext;
        private readonly PageSet _pageSet;
        private Button _acceptButton;
        private Button _cancelButton;
        /// <summary>
        /// The operation currently previewed on the grid; it stays null until the first target is
        /// chosen.
        /// </summary>
        private IEditOperation _copyToOperation;
        private object _copyToOperationContextKey;
        /// <summary>
        /// Grid cell of the current preview, used to ignore a repeated selection of the same cell.
        /// </summary>
        private GridPosition _opGridPosition;
        private CopyToActionsOption _copyToActionsOption;
        private CopyToState _copyToState;
        private Page _messageBar;
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        #region Properties


        /// <inheritdoc />
        public CopyToActionsOption CopyToActionsOption
        {
            get { return _copyToActionsOption; }
            set
            {
                if (_copyToActionsOption == value)
                {
                    return;
                }

                _copyToActionsOption = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CopyToActionsOption)));
            }
        }

        /// <inheritdoc />
        public CopyToState CopyToState
        {
            get { return _copyToState; }
            private set
            {
                if (_copyToState == value)
                {
                    return;
                }

                _copyToState = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CopyToState)));
            }
        }

        /// <inheritdoc />
        public Page MessageBar
        {
            get { return _messageBar; }
            private set
            {
                if (Equals(_messageBar, value))
                {
                    return;
                }

                _messageBar = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MessageBar)));
            }
        }

        #endregion Properties

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public CopyToMode(IEditingContext editingContext, PageSet pageSet)
        {
            _editingContext = editingContext;
            // (-1, -1) matches no real cell, so the first SelectCopyTarget call always goes
            // through.
            _opGridPosition = new GridPosition(-1, -1);
            _pageSet = pageSet;
            // Building the message bar also assigns _acceptButton and _cancelButton, which
            // SelectCopyTarget and the button commands depend on.
            MessageBar = FactoryCopyToMessageBarPage(_pageSet);
        }

        /// <inheritdoc />
        public void SelectCopyTarget(IEditOperation op, object opContextKey, GridPosition gridPosition)
        {
            // Selecting the cell that is already previewed does nothing, so the preview is not
            // inverted and rerun.
            if (gridPosition.Equals(_opGridPosition))
            {
                return;
            }

            // Inverts the last operation restoring it to its previously saved state
            _copyToOperation?.ExecuteAndInvert();

            // The Copied state is what makes CanAccept true. The accept button, created disabled,
            // is enabled at the same point.
            CopyToState = CopyToState.Copied;
            _acceptButton.Disabled = false;


            _copyToOperation = op;
            _copyToOperationContextKey = opContextKey;
            _opGridPosition = gridPosition;
            // The new operation runs only after the previous one has been inverted, so previews do
            // not stack up.
            _copyToOperation.ExecuteAndInvert();
        }

        private void Dispose(bool disposing)
        {
        }

        private void AcceptCopy()
        {
            // Persists the previewed operation, then registers it with the editing context under
            // the key captured in SelectCopyTarget.
            _copyToOperation.Persist();
            _editingContext.AddOperation(_copyToOperation, _copyToOperationContextKey, false);
            _pageSet.Mode = PageSetMode.Use;
        }

        private void CancelCopy()
        {
            // Inverts the preview, if there is one, the same way SelectCopyTarget inverts a
            // replaced one.
            _copyToOperation?.ExecuteAndInvert();
            _pageSet.Mode = PageSetMode.Use;
        }


        /// <summary>
        /// Builds a transient message bar sized from the page set's existing bar. Accept goes in
        /// the first column of row 0 and Cancel in the last column of row 0. A message window takes
        /// the space the existing bar's message window used, trimmed away from those two cells.
        /// </summary>
        private Page FactoryCopyToMessageBarPage(PageSet pageSet)
        {
            var messageBar = pageSet.MessageBar;

            var destPage = new CopyToMessageBarPage(pageSet);
            // Local helper shared by both buttons. Only the accept variant starts disabled, so it
            // cannot be used until a target has been chosen.
            Button AddButton(bool isCancel, ICommand command) {
                var btn = destPage.FactoryButton();
                if (isCancel) {
                    btn.CurrentLabel = "GenericCancel".Localize(destPage.LanguageModel.CultureInfo);
                    btn.CurrentImage = ResourceService.GetImage("cancel_white.emf");
                    btn.BackgroundColor = BritezaColors.RedCancel;
                } else {
                    btn.CurrentLabel = "Accept".Localize(destPage.LanguageModel.CultureInfo);
                    btn.CurrentImage = ResourceService.GetImage("checkmark_white.emf");
                    btn.BackgroundColor = BritezaColors.GreenAccept;
                    btn.Disabled = true;
                }
                btn.LabelColor = BritezaColors.White;
                btn.SmartSymLayout = SmartSymLayout.TextBottomImageTop;
                // The command rides in Tag; CanAccept and CanCancel decide whether it may run.
                btn.Tag = command;
                return btn;
            };

            var messageWindow = destPage.FactoryMessageWindow();
            _acceptButton = AddButton(false, new CopyToCommand(AcceptCopy, CanAccept));
            _cancelButton = AddButton(true, new CopyToCommand(CancelCopy, CanCancel));

            var srcLayout = messageBar.CurrentLayout;
            var destLayout = destPage.CurrentLayout;

            // True when the navigator's current page already shows any message windows. A null
            // navigator or page counts as false.
            var hasNoSpaceForMessageWindow = pageSet.Navigator?.CurrentPage?.MessageWindows.Any() ?? false;
            // One fewer column is required when no message window will be added. For example, with
            // a minimum of 3 and message windows present, 2 columns are enough.
            var minRequiredNounits = Page.MinToolBarRowsOrColumns - (hasNoSpaceForMessageWindow ? 1 : 0); 
            // When the source bar is narrower than that, the empty page is returned. Both buttons
            // have already been created at this point but are not placed on it.
            if (srcLayout.PageLayoutSetting.GridDimension.Columns < minRequiredNounits) {
                // Layout too small to fit in any new elements
                return destPage;
            }

            if (!hasNoSpaceForMessageWindow)
            {
                // Starts from the rectangle the source bar's message window occupies.
                var srcGridRect = srcLayout.ElementPlacements
                    .Where(ep => ep.Element.ElementType == ElementType.MessageWindow)
                    .FirstOrDefault().GridRect;

                // A wide window loses one column at each end that covers a button cell. With 5
                // columns and a window at column 0 spanning 5, the first step gives column 1 span
                // 4 and the second gives span 3, covering columns 1 to 3.
                if (srcGridRect.GridSpan.ColumnSpan > 1)
                {
                    if (srcGridRect.Contains(new GridPosition(0, 0)))
                    {
                        srcGridRect = new GridRect(1, srcGridRect.GridPosition.Row, srcGridRect.GridSpan.ColumnSpan - 1,
                            srcGridRect.GridSpan.RowSpan);
                    }

                    if (srcGridRect.Contains(new GridPosition(destLayout.PageLayoutSetting.GridDimension.Columns - 1, 0)))
                    {
                        srcGridRect = new GridRect(srcGridRect.GridPosition,
                            new GridSpan(srcGridRect.GridSpan.ColumnSpan - 1, srcGridRect.GridSpan.RowSpan));
                    }
                }
                else
                {
                    // A one-column window sitting on a button cell is moved beside it instead.
                    // With 5 columns, a window in column 4 moves to column 3, and one in column 0
                    // moves to column 1.
                    if (srcGridRect.Contains(new GridPosition(0, 0)))
                    {
                        srcGridRect = new GridRect(1, srcGridRect.GridPosition.Row, 1,
                            srcGridRect.GridSpan.RowSpan);
                    }

                    if (srcGridRect.Contains(new GridPosition(destLayout.PageLayoutSetting.GridDimension.Columns - 1, 0)))
                    {
                        srcGridRect = new GridRect(destLayout.PageLayoutSetting.GridDimension.Columns - 2, srcGridRect.GridPosition.Row,
                            1, srcGridRect.GridSpan.RowSpan);
                    }
                }

                // Each add operation runs at once through ExecuteAndInvert; the operation object
                // itself is not kept.
                destLayout.FactoryAddElementOperation(messageWindow,
                        srcGridRect.GridPosition, 
                        srcGridRect.GridSpan, 
                        true)
                    .ExecuteAndInvert();
            }

            destLayout.FactoryAddElementOperation(_acceptButton,
                    new GridPosition(0, 0), 
                    GridSpan.Unit, 
                    true)
                .ExecuteAndInvert();
            destLayout.FactoryAddElementOperation(_cancelButton,
                    new GridPosition(destLayout.PageLayoutSetting.GridDimension.Columns - 1, 0), 
                    GridSpan.Unit,
                    true)
                .ExecuteAndInvert();
            destLayout.Mode = PageSetMode.Use;
            return destPage;
        }

        private bool CanAccept()
        {
            // Accept is allowed only once a target has been previewed.
            return CopyToState == CopyToState.Copied;
        }

        private bool CanCancel()
        {
            // Cancel is allowed only while the page set is still in CopyTo mode, so it stops once
            // either command has switched the page set to Use.
            return _pageSet.Mode == PageSetMode.CopyTo;
        }

        #region Events
        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
        #endregion Events

        #region Nested Classes
        private class CopyToMessageBarPage : TransientPage
        {
            public CopyToMessageBarPage(PageSet owningPageSet) : base(owningPageSet, PageType.MessageBar)
            {
            }
        }

        /// <summary>
        /// Minimal ICommand over two delegates. CanExecuteChanged ignores subscribers, so callers
        /// must query CanExecute themselves.
        /// </summary>
        private class CopyToCommand : ICommand
        {
            public CopyToCommand(Action execute, Func<bool> canExecute)
            {
                Execute = execute;
                CanExecute = canExecute;
            }

            private Action Execute { get; }

            private Func<bool> CanExecute { get; }

            public event EventHandler CanExecuteChanged
            {
                add {}
                remove {}
            }

            bool ICommand.CanExecute(object parameter)
            {
                // A missing predicate counts as not executable.
                return CanExecute?.Invoke() ?? false;
            }

            void ICommand.Execute(object parameter)
            {
                Execute?.Invoke();
            }
        }
        #endregion Nested Classes
    }
}
