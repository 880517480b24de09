using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Snap.Core.ViewModels.Editor.Button;
using Snap.Windows.WinUI.Common.Views.Common;
using Microsoft.UI.Xaml.Automation;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.ViewModels.Content;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button;

public sealed partial class ButtonEditorPowerUserView : EditorPage
{
    public ButtonEditorPowerUserView()
    {
        InitializeComponent();

        TagTypeList.SelectionChanged += TagTypeList_OnSelectionChanged;
        TagAttrList.SelectionChanged += TagAttrList_OnSelectionChanged;
        RowValue.GotFocus += RowValue_OnGotFocus;
        ColValue.GotFocus += ColValue_OnGotFocus;

        InsertMove.Click += InsertMove_Click;
        Begin.Click += Begin_Click;
        SwapMove.Click += SwapMove_Click;
        End.Click += End_Click;
    }

    /// <summary>
    /// DataContext must be a ButtonEditorPowerUserViewModel, or this cast throws.
    /// </summary>
    public ButtonEditorPowerUserViewModel ViewModel => (ButtonEditorPowerUserViewModel)DataContext;

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // These must mirror the subscriptions made in the constructor.
            TagTypeList.SelectionChanged -= TagTypeList_OnSelectionChanged;
            TagAttrList.SelectionChanged -= TagAttrList_OnSelectionChanged;
            RowValue.GotFocus -= RowValue_OnGotFocus;
            ColValue.GotFocus -= ColValue_OnGotFocus;

            InsertMove.Click -= InsertMove_Click;
            Begin.Click -= Begin_Click;
            SwapMove.Click -= SwapMove_Click;
            End.Click -= End_Click;
        }

        base.Dispose(disposing);
    }

    private void TagTypeList_OnSelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
    {
        // A deselection has no added item and leaves the view model's selected tag unchanged.
        var tagKey = (string)e.AddedItems.FirstOrDefault();
        if (tagKey == null)
        {
            return;
        }

        ViewModel.SelectedTag = tagKey;
    }

    private void TagAttrList_OnSelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
    {
        // A deselection has no added item and leaves the view model's selected attribute
        // unchanged.
        var attrKey = (string)e.AddedItems.FirstOrDefault();
        if (attrKey == null)
        {
            return;
        }

        ViewModel.SelectedTagAttribute = attrKey;
    }
        
    #region Position Bubble Operations

    private void Begin_Click(object sender, RoutedEventArgs e)
    {
        PerformReposition((curPosition, collection, pageViewModel, buttonViewModel) =>
        {
            // A page that holds no Cello placement leaves nothing to reposition against.
            var celloPositions = collection.GetPositions( ep => ep?.Element is ElementReference { ElementType: ElementType.Cello }).ToList();
            if (celloPositions.Count == 0)
            {
                return new GridCursorPosition { GridPosition = new GridPosition(-1, -1), GridInsertionType = GridInsertionType.Invalid, GridSpan = GridSpan.Unit };
            }
            var firstCelloPos = celloPositions[0];

            var targetCol = -1;
            var targetRow = -1;
            var insertionType = GridInsertionType.Insertion;

            if (curPosition.Column == firstCelloPos.Column && curPosition.Row == firstCelloPos.Row)
            {
                // do nothing, button is already at the first cello position
                insertionType = GridInsertionType.Invalid;
            }
            else
            {
                // The target is the slot just before the first Cello. Example with 5 columns: a
                // first Cello at column 0, row 2 gives column 4, row 1. A first Cello at column 0,
                // row 0 gives column 0, row 0.
                targetCol = firstCelloPos.Column - 1;
                targetRow = firstCelloPos.Row;

                if (targetCol < 0)
                {
                    targetCol = collection.Columns - 1;
                    targetRow--;

                    if (targetRow < 0)
                    {
                        targetCol = 0;
                        targetRow = 0;
                        insertionType = GridInsertionType.Insertion;
                    }
                }
            }

            return new GridCursorPosition
            {
                GridPosition = new GridPosition(targetCol, targetRow),
                GridInsertionType = insertionType,
                GridSpan = GridSpan.Unit
            };
        });
    }

    private void End_Click(object sender, RoutedEventArgs e)
    {
        PerformReposition((curPosition, collection, pageViewModel, buttonViewModel) =>
        {
            // A page that holds no Cello placement leaves nothing to reposition against.
            var celloPositions = collection.GetPositions(ep => ep?.Element is ElementReference { ElementType: ElementType.Cello }).ToList();
            if (celloPositions.Count == 0)
            {
                return new GridCursorPosition { GridPosition = new GridPosition(-1, -1), GridInsertionType = GridInsertionType.Invalid, GridSpan = GridSpan.Unit };
            }
            var lastCelloPos = celloPositions[celloPositions.Count - 1];

            var targetCol = -1;
            var targetRow = -1;
            var insertionType = GridInsertionType.Insertion;

            if (curPosition.Column == lastCelloPos.Column && curPosition.Row == lastCelloPos.Row)
            {
                // do nothing, button is already at the last cello position
                insertionType = GridInsertionType.Invalid;
            }
            else
            {
                // The target is the slot after the last Cello. The column is not wrapped here.
                targetCol = lastCelloPos.Column + 1;
                targetRow = lastCelloPos.Row;
            }

            return new GridCursorPosition
            {
                GridPosition = new GridPosition(targetCol, targetRow),
                GridInsertionType = insertionType,
                GridSpan = GridSpan.Unit
            };
        });
    }

    private void InsertMove_Click(object sender, RoutedEventArgs e)
    {
        var deltaCols = 0;
        var deltaRows = 0;

        // Blank text counts as an offset of 0. Text that does not parse as an integer abandons the
        // move without feedback.
        if (!String.IsNullOrWhiteSpace(ColValue.Text) && !Int32.TryParse(ColValue.Text, out deltaCols))
        {
            return;
        }

        if (!String.IsNullOrWhiteSpace(RowValue.Text) && !Int32.TryParse(RowValue.Text, out deltaRows))
        {
            return;
        }
        
        PerformReposition((curPosition, collection, wordsPagesVm, buttonViewModel) =>
        {
            int targetCol = -1, targetRow = -1;
            GridInsertionType insertionType = GridInsertionType.Insertion;
                
            if (deltaCols == 0)
            {
                // Rows count from the slot after the current one when moving down. Example: row 2
                // with deltaRows 1 targets row 4, with 0 targets row 3, and with -1 targets row 1.
                var deltaAdjustment = deltaRows >= 0 ? 1 : 0;
                targetCol = curPosition.Column;
                targetRow = curPosition.Row + deltaRows + deltaAdjustment;// performs at the end, just before current
                insertionType = GridInsertionType.Swap;
            }
            else
            {
                // the user is trying to shift by columns (or shift by columns and rows) - which means
                // wrapping the insert position around the columns
                targetCol = OffsetPosition(curPosition.Column, deltaCols, 0, collection.Columns - 1,
                    // on each column wrap, we must adjust the deltaRows to remain accurate
                    wrapPos =>
                    {
                        if (wrapPos == collection.Columns - 1)
                        {
                            deltaRows--;
                        }
                        else
                        {
                            deltaRows++;
                        }
                    });

                // Any row wrap cancels the whole move, so an offset that runs past the first or
                // last row does nothing rather than landing on a wrapped row.
                targetRow = OffsetPosition(curPosition.Row, deltaRows, 0, collection.TotalRows - 1,
                    // on any row wrap, we do not perform any swap
                    wrapPos => { insertionType = GridInsertionType.Invalid; });

                if (targetRow > curPosition.Row ||
                    (targetRow == curPosition.Row && targetCol > curPosition.Column))
                {// if the target position is ahead of the current position, we need to adjust the column by one
                    // because the current button will be moved to the end of the collection, thus the target position
                    // is now off by one record...
                    targetCol++;
                }
            }

            // Only the zero-column path can reach here out of range, because OffsetPosition keeps
            // the row within 0..TotalRows-1.
            if (targetRow < 0 || targetRow >= collection.TotalRows)
            {
                insertionType = GridInsertionType.Invalid;
            }
            
            // capture the resulting position
            return new GridCursorPosition
            {
                GridPosition = new GridPosition(targetCol, targetRow),
                GridInsertionType = insertionType,
                GridSpan = GridSpan.Unit
            };
        });
    }

    private void SwapMove_Click(object sender, RoutedEventArgs e)
    {
        var deltaCols = 0;
        var deltaRows = 0;

        // Blank text counts as an offset of 0. Text that does not parse as an integer abandons the
        // swap without feedback.
        if (!String.IsNullOrWhiteSpace(ColValue.Text) && !Int32.TryParse(ColValue.Text, out deltaCols))
        {
            return;
        }

        if (!String.IsNullOrWhiteSpace(RowValue.Text) && !Int32.TryParse(RowValue.Text, out deltaRows))
        {
            return;
        }
        
        PerformReposition((curPosition, collection, wordsPagesVm, buttonViewModel) =>
        {
            int targetCol = -1, targetRow = -1;
            GridInsertionType insertionType = GridInsertionType.Swap;
                
            if (deltaCols == 0)
            {
                targetCol = curPosition.Column;
                targetRow = curPosition.Row + deltaRows;
            }
            else
            {
                // the user is trying to shift by OFFSET columns (or shift by OFFSET columns and rows) - which means
                // wrapping the swap position around the columns
                targetCol = OffsetPosition(curPosition.Column, deltaCols, 0, collection.Columns - 1,
                    // on each wrap, we must adjust the deltaRows to remain accurate
                    wrapPos =>
                    {
                        if (wrapPos == collection.Columns - 1)
                        {
                            deltaRows--;
                        }
                        else
                        {
                            deltaRows++;
                        }
                    });

                targetRow = OffsetPosition(curPosition.Row, deltaRows, 0, collection.TotalRows - 1,
                    // on any row wrap, we do not perform any swap
                    wrapPos => { insertionType = GridInsertionType.Invalid; });
            }

            if (targetRow < 0 || targetRow >= collection.TotalRows)
            {
                insertionType = GridInsertionType.Invalid;
            }
            
            // capture the resulting position
            return new GridCursorPosition
            {
                GridPosition = new GridPosition(targetCol, targetRow),
                GridInsertionType = insertionType,
                GridSpan = GridSpan.Unit
            };
        });
    }
    
    /// <summary>
    /// Attempts to offset a position index with a given offset count.
    /// When an index goes past a min or a max boundary it is wrappped at those boundaries using the wrapAction.
    /// Each wrap offsets the offset counter used for the next index offset.
    /// </summary>
    /// <param name="position">The initial position.</param>
    /// <param name="offset">The number of offset positions to move.</param>
    /// <param name="minVal">The minimum value where the offset bounces around.</param>
    /// <param name="maxVal">The maximum value where the offset bounces around.</param>
    /// <param name="wrapAction">The action taken on a bounce around.</param>
    /// <returns>
    /// The value of the position after it has been offset by the offset count with wrapping having taken place.
    /// Results might be undefined if the offset value is incredibly high.
    /// </returns>
    private int OffsetPosition(int position, int offset, int minVal, int maxVal, Action<int> wrapAction)
    {
        // Recursion takes one step per unit of offset, so the call depth equals the absolute
        // offset. Example: position 2, offset 3, range 0..3 gives 3, then wraps to 0 (wrapAction
        // gets 0), then 1.
        if (offset == 0)
        {
            return position;
        }

        var isOffsetPos = offset > 0;
        var newPosition = isOffsetPos ? position + 1 : position - 1;
        var deltaNext = isOffsetPos ? offset - 1 : offset + 1;

        // Only one step is taken per call, so at most one boundary is crossed per call and
        // wrapAction fires once per crossing.
        if (newPosition < minVal)
        {
            newPosition = maxVal;
            wrapAction?.Invoke(newPosition);
        }
        else if (newPosition > maxVal)
        {
            newPosition = minVal;
            wrapAction?.Invoke(newPosition);
        }

        return OffsetPosition(newPosition, deltaNext, minVal, maxVal, wrapAction);
    }

    private void PerformReposition(Func<GridPosition, IReadOnlyGridCollection<ElementPlacement>, PageViewModel, GridElementViewModel, GridCursorPosition> computePositionFunc)
    {
        if (computePositionFunc == null)
        {
            return;
        }
        
        if (ViewModel.ButtonSelections.Selections.Count != 1)
        {
            // we do not support repositioning multiple things at the same time right now...
            return;
        }

        if (ViewModel.ButtonSelections.Selections[0] is not ElementPlacement elementPlacement)
        {
            return;
        }

        // Words pages are repositioned through the current page view model and Base pages through
        // the toolbar view model.
        var pageType = elementPlacement.PageLayout.Page.PageType;
        if (pageType != PageType.Grid && pageType != PageType.Base)
        {
            // we only support words pages and text element bubble updates...
            return;
        }
        
        var pagesVm = CoreIoc.Provider.Resolve<SnapViewModel>()?.PageSetViewModel;
        if (pagesVm == null)
        {
            return;
        }

        PageViewModel? pageViewModel = null;
        if (pageType == PageType.Grid)
        {
            pageViewModel = pagesVm.PagesViewModel.CurrentPageViewModel as PageViewModel;
        }
        else
        {
            pageViewModel = pagesVm.ToolBarViewModel;
        }
        
        // The placement must map to an on-screen element view model, or there is nothing to move.
        var elementViewModelToReposition = pageViewModel.GridViewModel.GridElementViewModels
            .FirstOrDefault(elementViewModel => elementViewModel.ElementPlacement == elementPlacement);
        if (elementViewModelToReposition == null)
        {
            return;
        }

        var cursorPosition = computePositionFunc(
            elementPlacement.GridPosition,
            pageViewModel.PageLayout.ElementPlacements,
            pageViewModel,
            elementViewModelToReposition);

        if (cursorPosition.GridInsertionType == GridInsertionType.Invalid)
        {
            // nothing to perform
            return;
        }

        // This is a dry run. A None result stops the move before PerformReposition changes the
        // grid.
        var proposedChanges = pageViewModel.GridViewModel.ProposeReposition(cursorPosition, elementViewModelToReposition);

        if (proposedChanges.GridInsertionType == GridInsertionType.Invalid)// NOT REPOSITIONABLE
        {
            return;
        }

        var didReposition = pageViewModel.GridViewModel.PerformReposition(cursorPosition, elementViewModelToReposition);
        if (didReposition)
        {
            // Commit only after a successful reposition. The moved slot is then read back from the
            // updated layout so it can be scrolled into view.
            pageViewModel.GridViewModel.CommitReposition();
            
            var movedPos = pageViewModel.PageLayout.ElementPlacements.Get(cursorPosition.GridPosition);

            pagesVm.MakeGridPositionsVisible(
                pageViewModel.PageLayout,
                movedPos.GridRect);
        }
    }

    private void RowValue_OnGotFocus(object sender, RoutedEventArgs e)
    {
        // Selecting all lets a newly typed offset replace the previous one.
        RowValue.SelectAll();
    }

    private void ColValue_OnGotFocus(object sender, RoutedEventArgs e)
    {
        ColValue.SelectAll();
    }
    
    #endregion
}
