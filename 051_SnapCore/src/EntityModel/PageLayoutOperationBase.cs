/*
 * A base class for layout edits that are built from smaller undoable operations. On the first
 * ExecuteAndInvert, the subclass runs and records its sub-operations, and a screen update is then
 * added to them. Later calls replay the recorded list and reverse it, so each call undoes the
 * previous one. The work runs inside a grid transaction with the layout held in edit mode. Persist
 * saves the recorded operations inside one page save transaction.
 */
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Logging;

namespace Snap.Core.EntityModel
{
    public partial class PageLayout
    {
        private abstract class PageLayoutOperationBase : DataModel.IEditOperation
        {
            /// <summary>
            /// When this is set, the element at this position is read before the subclass runs, and
            /// that element is then given to the screen update.
            /// </summary>
            private readonly GridPosition? _reservedPosition;
            protected readonly PageLayout PageLayout;
            private List<DataModel.IEditOperation> _operations;

            protected PageLayoutOperationBase(PageLayout pageLayout, string descriptionKey, GridPosition? reservedPosition = null)
            {
                PageLayout = pageLayout;
                DescriptionKey = descriptionKey;

                _reservedPosition = reservedPosition;
            }

            public string DescriptionKey { get; }

            public void ExecuteAndInvert()
            {
                // Use mode is switched to edit for the duration of the call and restored
                // afterwards, so UpdateLastScreen still trims blank screens.
                var oldMode = PageLayout.Mode;
                if (PageLayout.Mode == PageSetMode.Use)
                    PageLayout.Mode = PageSetMode.Edit;

                PageLayout.GetGridCollection().PerformTransaction(() =>
                {
                    if (_operations == null)
                    {
                        var elementItem = _reservedPosition.HasValue ? PageLayout.GetGridCollection().Get(_reservedPosition.Value) : null;
                        _operations = new List<DataModel.IEditOperation>();

                        FirstTimeExecuteAndInvert();
                        var updateScreensOperation = new UpdateScreensOperation(PageLayout, elementItem, "");
                        ExecuteInvertAndAddOperation(updateScreensOperation);
                    }
                    else
                    {                        
                        foreach (var operation in _operations)
                        {
                            operation.ExecuteAndInvert();
                        }
                        // After undoing in [C, B, A] order, the list is reversed to [A, B, C],
                        // which is the order needed for the next redo.
                        _operations.Reverse();                        
                    }

                    // trim excessive blank screens.
                    if (PageLayout.Mode == PageSetMode.Edit)
                    {
                        PageLayout.UpdateLastScreen();
                    }
                });

                if (oldMode != PageLayout.Mode)
                    PageLayout.Mode = oldMode;
            }

            protected abstract void FirstTimeExecuteAndInvert();

            public void Persist()
            {
                if (_operations != null)
                {
                    PageLayout.Page.PerformSaveTransaction(() =>
                    {
                        _operations.ReversePersist();
                        return true;
                    });
                }
            }

            public bool TryCombine(DataModel.IEditOperation with, bool simulate = false)
            {
                return false;
            }

            protected void ExecuteInvertAndAddOperation(DataModel.IEditOperation operation)
            {
                operation.ExecuteAndInvert();
                // Inserting at index 0 keeps the list newest first. For example, running A, B, C
                // stores [C, B, A], which is the order needed to undo them.
                _operations.Insert(0, operation);
            }
        }
    }
}
