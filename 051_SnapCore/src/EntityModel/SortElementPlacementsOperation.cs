using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.Logging;

namespace Snap.Core.EntityModel
{
    public partial class PageLayout
    {
        /// <summary>
        /// Reorders the placements at the given origins. The j-th placement in comparer order takes
        /// the j-th slot in grid rect order. The first run records its sub-operations, and later
        /// runs replay them.
        /// </summary>
        private class SortElementPlacementsOperation : PageLayoutOperationBase
        {
            private readonly IComparer<ElementPlacement> _elementPlacementComparer;
            private readonly ImmutableHashSet<int> _elementReferences;
            private readonly IComparer<GridRect> _gridRectComparer;
            private readonly IReadOnlyList<GridPosition> _initialOriginPositions;

            public SortElementPlacementsOperation(PageLayout pageLayout,
                IReadOnlyList<GridPosition> initialOriginPositions,
                IComparer<ElementPlacement> elementPlacementComparer, string descriptionKey,
                IComparer<GridRect> gridRectComparer = null) : base(pageLayout, descriptionKey)
            {
                // Row-major order: row 1 col 0, row 0 col 2, row 0 col 1 becomes row 0 col 1, row
                // 0 col 2, row 1 col 0.
                _initialOriginPositions = SortByRowsThenByColumns(initialOriginPositions).ToList();
                // Reference ids still identify the elements after they move, so later passes can
                // find them at their new positions.
                _elementReferences =
                    pageLayout.ElementPlacements.Get(_initialOriginPositions)
                        .Select(ep => ep.ElementReferenceId)
                        .ToImmutableHashSet();
                _elementPlacementComparer = elementPlacementComparer;
                // A null comparer falls back to GridRectComparerL2RT2B.
                _gridRectComparer = gridRectComparer ?? GridRectComparerL2RT2B;
            }

            public bool IsNoOp => !IsUnsorted();

            /// <summary>
            /// True when any placement differs in position or span from the slot of the same rank;
            /// false when the layout already matches the target order.
            /// </summary>
            private bool IsUnsorted()
            {
                var sortedElementPlacements =
                    PageLayout.GetGridCollection()
                        .Get(_initialOriginPositions)
                        .OrderBy(ep => ep, _elementPlacementComparer)
                        .ToList();

                var sortedGridRects =
                    sortedElementPlacements
                        .Select(ep => ep.GridRect)
                        .OrderBy(ep => ep, _gridRectComparer)
                        .ToList();

                for (var i = 0; i < sortedElementPlacements.Count; i++)
                {
                    var currentElementPlacement = sortedElementPlacements[i];
                    var sortedGridPosition = sortedGridRects[i].GridPosition;
                    var sortedGridSpan = sortedGridRects[i].GridSpan;
                    if (!currentElementPlacement.GridSpan.Equals(sortedGridSpan) ||
                        !currentElementPlacement.GridPosition.Equals(sortedGridPosition)) return true;
                }

                return false;
            }

            protected override void FirstTimeExecuteAndInvert()
            {
                // This sorting algorithm is based on the discussion here here
                // https://www.hackerearth.com/practice/algorithms/sorting/iterative-sorting-algorithm-problems/tutorial/
                var iterations = 2;
                var previousOriginPositions = _initialOriginPositions;

                // Because i is incremented in the condition, the body sees 1 and then 2, so there
                // are at most two passes.
                for (var i = 0; i++ < iterations;)
                {
                    var removeOperations = new List<DataModel.IEditOperation>();
                    var addOperations = new List<DataModel.IEditOperation>();
                    var fromPositions = new List<GridPosition>();
                    var toPositions = new List<GridPosition>();

                    var grid = PageLayout.GetGridCollection();

                    // The slots are the placements' own rects, so a pass only permutes which
                    // element occupies which rectangle.
                    var elementOriginals = grid
                        .Get(previousOriginPositions)
                        .OrderBy(ep => ep, _elementPlacementComparer).ToList();

                    var elementGridRects = elementOriginals
                        .Select(ep => ep.GridRect)
                        .OrderBy(ep => ep, _gridRectComparer)
                        .ToList();

                    for (var j = 0; j < elementOriginals.Count; j++)
                    {
                        var elementOriginal = elementOriginals[j];
                        var gridPosition = elementGridRects[j].GridPosition;
                        var gridSpan = elementGridRects[j].GridSpan;

                        // Placements whose span fits their new slot go into one batch move. A
                        // different span needs a remove, a position and span edit, and a re-add.
                        if (elementOriginal.GridSpan.Equals(gridSpan))
                        {
                            // This is to prevent circular reference that occurs in a move operation
                            // when A->B->A since new location A isn't empty at the point of the move
                            if (!elementOriginal.GridPosition.Equals(gridPosition))
                            {
                                fromPositions.Add(elementOriginal.GridPosition);
                                toPositions.Add(gridPosition);
                            }

                            continue;
                        }

                        removeOperations.Add(new RemoveElementPlacementOperation(PageLayout, elementOriginal.GridPosition,
                            string.Empty));
                        // Position and span change while the placement is out of the grid, and
                        // then it is added back at its new rectangle.
                        addOperations.Add(new PropertyEditOperation<ElementPlacement>(elementOriginal,
                            ep => ep.GridPosition, gridPosition, string.Empty));
                        addOperations.Add(new PropertyEditOperation<ElementPlacement>(elementOriginal, ep => ep.GridSpan,
                            gridSpan, string.Empty));
                        addOperations.Add(new AddElementPlacementOperation(PageLayout, elementOriginal, string.Empty));
                    }

                    // If nothing has been done to any of the elements in this element list, then it appears we have gained nothing by doing another iteration so terminate early.
                    if (removeOperations.Count == 0 && addOperations.Count == 0 && fromPositions.Count == 0 &&
                        toPositions.Count == 0)
                    {
                        break;
                    }

                    // The reason the elements are being remove/re-added is because some of the existing elements may get blocked out possibly
                    // preventing other larger buttons to take the space.  Remove followed by add flushes out the elements in a way that makes
                    // the logic easy.

                    foreach (var operation in removeOperations)
                    {
                        // The element at its original position *might* be occupied with a button that is not being moved, in that case, the remove operation should fail because we don't want to remove that element.
                        // It can also happen that the element originally at this position has already been moved, in which case this element placement is now blank.
                        ExecuteInvertAndAddOperation(operation);
                    }

                    // Order matters: the removals free cells first, then the batch move runs, then
                    // the re-adds place the resized placements.
                    if (fromPositions.Count > 0)
                        ExecuteInvertAndAddOperation(new BasicMoveOperation(PageLayout, fromPositions, toPositions,
                            string.Empty));

                    foreach (var operation in addOperations)
                    {
                        ExecuteInvertAndAddOperation(operation);
                    }

                    var updateScreensOperation = new UpdateScreensOperation(PageLayout, null,
                        $"Update screens after sorting iteration #{i}");
                    ExecuteInvertAndAddOperation(updateScreensOperation);

                    // The next pass starts from wherever the tracked elements now sit, found by
                    // reference id and sorted row-major.
                    previousOriginPositions =
                        SortByRowsThenByColumns(
                            grid.Where(e => _elementReferences.Contains(e.ElementReferenceId)).Select(e => e.GridPosition))
                            .ToList();
                }
            }

            private static IOrderedEnumerable<GridPosition> SortByRowsThenByColumns(
                IEnumerable<GridPosition> gridPositions)
            {
                return gridPositions.OrderBy(gp => gp.Row).ThenBy(gp => gp.Column);
            }
        }
    }
}
