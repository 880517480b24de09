namespace Snap.Core.EntityModel
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    using Snap.Core.Common;
    using Snap.Core.DataModel;
    using Snap.Core.DataModel.Impl;

    using Briteza.DataStructures;

    public partial class PageLayout : IPersistable, INotifyPropertyChanged
    {
        public IEditOperation FactoryElementPlacementResizeOperation(
            GridPosition targetGridPosition,
            int deltaTopEdge,
            int deltaLeftEdge,
            int deltaBottomEdge,
            int deltaRightEdge,
            IEnumerable<GridPosition> reservedGridPositions,
            string descriptionKey)
        {
            // The mode is switched to Edit for the resize computations and restored once they
            // finish, so both outcomes leave Mode as it was found.
            var oldPageSetMode = Mode;

            /*
             * Set the Mode and populate the elementPlacements variable used by the local functions within this method.
             */
            Mode = PageSetMode.Edit;
            // The local functions below read this collection, so it must be assigned before the
            // first ComputeItemResize call that hands them over as predicates.
            var elementPlacements = this.GetGridCollection();

            /*
             * Create ghost button variables needed in button navigation mode.
             */
            var finalGhostButtonScreen = VisibleScreens - 1;
            // Seeded from the caller's reserved positions. Only the second ComputeItemResize
            // consults it, through
            // CanDeleteAtGridPositionConsideringReservedPositionsInButtonNavigation.
            var reservedToPositions = new HashSet<GridPosition>(); // tracks reserved positions in this resize operation
            var cantCreateDownButton = false;

            foreach (var gridPosition in reservedGridPositions)
            {
                reservedToPositions.Add(gridPosition);
            }

            // See if the target grid position is free
            var canResize = elementPlacements.ComputeItemResize(
                targetGridPosition,
                CanDeleteItemAtGridPosition,
                CanDisplaceItemAtGridPosition,
                deltaTopEdge,
                deltaLeftEdge,
                deltaBottomEdge,
                deltaRightEdge,
                out var dstGridPosition,
                out var dstGridSpan,
                out var fromPositions,
                out var fromEPs,
                out var toPositions,
                out var toEPs);

            // determine screen number the rectangle belongs too
            if (GetScreen(new GridRect(dstGridPosition, dstGridSpan), out var reqScreenNumber) == false)
            {
                // Even when ComputeItemResize allows the change, a destination rectangle that
                // GetScreen cannot assign to a screen rejects the resize.
                canResize = false;
            }

            if (canResize)
            {
                // skip checking additional requirements if we are not in button navigation mode
                if (this.PageLayoutSetting.UseButtonNavigation)
                {
                    // determine if resize causes the element placement down button on the final screen to move
                    var anyIncomingItemsPositionReforms = false;
                    // fromEPs and toPositions are parallel lists: the item at fromEPs[index] moves
                    // to toPositions[index].
                    for (var index = 0; index < fromEPs.Count; ++index)
                    {
                        var incomingItemPosition = fromEPs[index];
                        var incomingEP = ElementPlacements.Get(incomingItemPosition);
                        bool gettingHidden = false;
                        // Hidden placements cannot displace the down button, so they are left out
                        // of the final-screen check.
                        if (incomingEP.Visible == false)
                        {
                            gettingHidden = true;
                        }
                        if (gettingHidden)
                        {
                            continue;
                        }
                        GetScreen(new GridRect(toPositions[index], incomingEP.GridSpan), out var screenNumber);
                        // With VisibleScreens = 3, finalGhostButtonScreen is 2, and the ghost
                        // position checked below is DownButtonPosition(1).
                        if (screenNumber == finalGhostButtonScreen) {
                            anyIncomingItemsPositionReforms = true;
                            break;
                        }
                    }

                    // there are items moving onto the final screen so we check to see if they fit with the ghost button
                    if (anyIncomingItemsPositionReforms) {
                        // grab the current ghost button position (down button on the second from last screen)
                        var ghostButtonPosition = DownButtonPosition(finalGhostButtonScreen - 1);
                        // Set when the ghost position is taken by the resized item or by a moved
                        // item. Either case triggers a second resize computation.
                        var reservedByToEP = false;

                        // validate if the current ghost button position is reserved before starting the compute resize
                        if (new GridRect(dstGridPosition, dstGridSpan).Contains(ghostButtonPosition)) {
                            // The resized item's own destination rectangle covers the ghost
                            // position.
                            cantCreateDownButton = true;
                            reservedByToEP = true;
                        }
                        else if (fromEPs.Zip(toPositions, ReusedGridPosition)
                                     .Any(gridRect => gridRect.Contains(ghostButtonPosition))) {
                            // If a source item's new position covers this position, it will end up overwriting
                            // it, so it is the same as if the space were free for consideration.
                            reservedToPositions.Add(ghostButtonPosition);
                            reservedByToEP = true;
                        }

                        // The second computation overwrites every earlier output, including
                        // canResize. Its delete predicate refuses reserved positions, so they
                        // cannot be cleared to make room.
                        if (reservedByToEP) {
                            // continue the compute resize with the correct ghost button position reserved
                            canResize = elementPlacements.ComputeItemResize(
                                targetGridPosition,
                                CanDeleteAtGridPositionConsideringReservedPositionsInButtonNavigation,
                                CanDisplaceItemAtGridPosition,
                                deltaTopEdge,
                                deltaLeftEdge,
                                deltaBottomEdge,
                                deltaRightEdge,
                                out dstGridPosition,
                                out dstGridSpan,
                                out fromPositions,
                                out fromEPs,
                                out toPositions,
                                out toEPs);
                        }
                    }
                }
            }

            // resume whatever mode we were in previously
            Mode = oldPageSetMode;

            // Mode has already been restored here, so returning null leaves no state behind.
            if (canResize)
            {
                return new ResizeElementPlacementOperation(
                    this,
                    targetGridPosition,
                    dstGridPosition,
                    dstGridSpan,
                    fromPositions,
                    fromEPs,
                    toPositions,
                    toEPs,
                    descriptionKey);
            }

            // Null means no edit step is possible, and callers must expect it.
            return null;

            /**
             *
             * Local Functions
             *
             * These are alphabetized for readability
             */

            // CanDeleteAtGridPositionConsideringReservedPositionsInButtonNavigation
            bool CanDeleteAtGridPositionConsideringReservedPositionsInButtonNavigation(GridPosition gridPosition)
            {
                // Reserved positions are never offered for deletion, even if the item there could
                // otherwise be removed.
                if (reservedToPositions.Contains(gridPosition))
                {
                    return false;
                }
                return CanDeleteItemAtGridPosition(gridPosition);
            }

            // CanDeleteItemAtGridPosition
            bool CanDeleteItemAtGridPosition(GridPosition gridPosition)
            {
                // ScrollingButtons are never removed by a resize.
                if (elementPlacements.Get(gridPosition).Element is ScrollingButton)
                {
                    return false;
                }
                return true;
            }

            // CanDisplaceItemAtGridPosition
            bool CanDisplaceItemAtGridPosition(GridPosition gridPosition, GridPosition? toPosition)
            {
                // ScrollingButtons are never pushed aside by a resize.
                if (elementPlacements.Get(gridPosition).Element is ScrollingButton)
                {
                    return false;
                }
                return true;
            }

            // ReusedGridPosition
            GridRect ReusedGridPosition(GridPosition sourcePosition, GridPosition destinationPosition)
            {
                // The source item keeps its current span at the destination. This gives the
                // rectangle it will cover after moving.
                var ep = elementPlacements.Get(sourcePosition);
                return new GridRect(destinationPosition, ep.GridSpan);
            }
        }

        public static IEditOperation FactoryRemovePageLayoutOperation(PageLayout pageLayout, string descriptionKey)
        {
            return new RemovePageLayoutOperation(pageLayout, descriptionKey);
        }

        public IEditOperation FactoryAddScanGroupOperation(BritezaColor scanGroupColor, string descriptionKey)
        {
            return new AddScanGroupOperation(this, scanGroupColor, descriptionKey);
        }

        public IEditOperation FactoryCopyScanGroupsOperation(PageLayout copyFromPageLayout, string descriptionKey)
        {
            return new CopyScanGroupsOperation(this, copyFromPageLayout, descriptionKey);
        }

        public IEditOperation FactoryClearScanGroupsOperation(string descriptionKey)
        {
            return new ClearScanGroupsOperation(this, descriptionKey);
        }

        public IEditOperation FactoryDeleteScanGroupOperation(ScanGroup groupToDelete, string descriptionKey)
        {
            return new DeleteScanGroupOperation(this, groupToDelete, descriptionKey);
        }

        public IEditOperation FactoryChangeScanGroupColorOperation(ScanGroup scanGroup, BritezaColor newColor, string descriptionKey)
        {
            return new ChangeScanGroupColorOperation(this, scanGroup, newColor, descriptionKey);
        }

        public IEditOperation FactoryToggleStayInScanGroupOperation(ScanGroup scanGroup, string descriptionKey)
        {
            return new ToggleStayInScanGroupOperation(this, scanGroup, descriptionKey);
        }


        public IEditOperation FactoryChangeScanGroupAudioCueRecordingOperation(ScanGroup scanGroup, IBritezaSound newRecording, string descriptionKey)
        {
            return new ChangeScanGroupAudioCueRecordingOperation(this, scanGroup, newRecording, descriptionKey);
        }

        public IEditOperation FactoryChangeScanGroupUseAudioCueRecordingOperation(ScanGroup scanGroup, bool? newUseRecording, string descriptionKey)
        {
            return new ChangeScanGroupUseAudioCueRecordingOperation(this, scanGroup, newUseRecording, descriptionKey);
        }

        public IEditOperation FactoryChangeScanGroupAudioCueTextOperation(ScanGroup scanGroup, string newText, string descriptionKey)
        {
            return new ChangeScanGroupAudioCueTextOperation(this, scanGroup, newText, descriptionKey);
        }

        public IEditOperation FactoryAddToScanGroupOperation(ScanGroup scanGroup, GridPosition positionToAdd, string descriptionKey)
        {
            return new AddToScanGroupOperation(this, scanGroup, positionToAdd, descriptionKey);
        }

        public IEditOperation FactoryRemoveFromScanGroupOperation(ScanGroup scanGroup, GridPosition positionToRemove, string descriptionKey)
        {
            return new RemoveFromScanGroupOperation(this, scanGroup, positionToRemove, descriptionKey);
        }

        /// <summary>
        /// Creates a sort operation on the ElementPlacements using a comparator
        /// </summary>
        /// <param name="initialOriginPositions">The initial set of origin positions for all of the ElementPlacements</param>
        /// <param name="elementPlacementComparer">An IComparer to determine ordered placement of the ElementPlacements</param>
        /// <param name="descriptionKey">Localization Key</param>
        /// <param name="gridRectComparer">An IComparer to determine ordered placement of the GridRectangles (default value: null)</param>
        /// <returns>Either an IEditOperation or null if there is no valid operation.</returns>
        public IEditOperation FactorySortElementPlacementsOperation(IReadOnlyList<GridPosition> initialOriginPositions, IComparer<ElementPlacement> elementPlacementComparer, string descriptionKey, IComparer<GridRect> gridRectComparer = null)
        {
            var operation = new SortElementPlacementsOperation(this, initialOriginPositions, elementPlacementComparer, descriptionKey, gridRectComparer);
            // A sort that would change nothing yields null instead of an empty undo step.
            if (operation.IsNoOp)
            {
                return null;
            }
            return operation;
        }

        /// <summary>
        /// Some cases need to change the proposed destination for a reposition operation,
        /// such as inserting a new column to the right of the last occupied one.  By
        /// creating an operation when presented with that request we can transform it into
        /// an ordinary column insert operation so no other clients of the API need to
        /// consider those cases.
        ///
        /// This code has special case handling for cursor positions that are outside page
        /// boundaries, specifically expansion into row or column indices that do not exist.
        /// </summary>
        /// <param name="itemPosition">The origin position within this page layout of an item that is to be moved</param>
        /// <param name="destination">The requested destination within this page layout that the item position given should be moved to</param>
        /// <param name="operationDescriptionKey">Localization key to use for the operation if there will have been one</param>
        /// <param name="operationFactory">Container to hold the operation if an operation will be returned, otherwise null</param>
        /// <returns>
        ///        A refined destination, possibly expanded, that the origin position will actually be moved to - guaranteed
        ///        to be valid, see also <see cref="GridCursorPosition.GridInsertionType"/>
        /// </returns>
        public GridCursorPosition ProposeRepositionOperation(
            GridPosition itemPosition,
            GridCursorPosition destination,
            string operationDescriptionKey,
            out System.Func<IEditOperation> operationFactory)
        {
            // No operations because we either don't move the item or we indicate some problem
            // and therefore have nothing to do.
            operationFactory = null;

            // A position with no placement, or one inside a placement that does not start there,
            // may return null; that case is handled first.
            var ep = ElementPlacements.Get(itemPosition);

            // Only ElementPlacements can be moved
            if (ep == null)
            {
                // The same destination comes back marked Invalid, and operationFactory stays null.
                destination.GridInsertionType = GridInsertionType.Invalid;
                return destination;
            }

            // ScrollingButtons cannot be moved
            if (ep.Element is ScrollingButton)
            {
                // ScrollingButtons keep their place, so any request to move one is rejected.
                destination.GridInsertionType = GridInsertionType.Invalid;
                return destination;
            }

            var originGridSpan = ep.GridSpan;

            switch (destination.GridInsertionType)
            {
                case GridInsertionType.Swap:
                    return ProposeRepositionOperation_Swap(itemPosition, destination, operationDescriptionKey, out operationFactory);
                case GridInsertionType.BeforeColumn:
                    // A destination spanning several rows takes its own column-insert path.
                    if (destination.GridSpan.RowSpan > 1)
                    {
                        return ProposeRepositionOperation_RowSpannedBeforeColumnInsert(
                            itemPosition,
                            destination,
                            operationDescriptionKey,
                            out operationFactory);
                    }
                    else
                    {
                        return ProposeRepositionOperation_BeforeColumnInsert(
                            itemPosition,
                            destination,
                            operationDescriptionKey,
                            out operationFactory);
                    }
                case GridInsertionType.BeforeRow:
                    return ProposeRepositionOperation_BeforeRowInsert(
                        itemPosition,
                        destination,
                        operationDescriptionKey,
                        out operationFactory);
                // Other insertion types pass through unchanged, with no operation.
                default:
                    return destination;
            }
        }

        /// <summary>
        /// Evaluates if there is room in a vertical direction for each position from a vertical gr starting at the origin point
        /// </summary>
        /// <param name="verticalGridRect">A vertical gr</param>
        /// <param name="verticalOffset">The vertical offset to insert</param>
        /// <param name="fromPositions">A list of positions that items will move from</param>
        /// <param name="toPositions">A list of positions that items will move to</param>
        /// <returns>
        ///        A bool indicating whether space is big enough to insert.  Also returns the
        ///        maps of moves given as lists of grid positions
        /// </returns>
        private bool ComputeVerticalGridRectShift(GridRect verticalGridRect, int verticalOffset, out IReadOnlyList<GridPosition> fromPositions, out IReadOnlyList<GridPosition> toPositions)
        {
            // Both outputs stay null on every false return.
            fromPositions = toPositions = null;
            var gridCollection = this.GetGridCollection();

            // These are all items touching the rectangle, including items that only partly overlap
            // it.
            var originalElementPlacements = gridCollection.IntersectingItemPositions(verticalGridRect).Select(gp => gridCollection.Get(gp)).ToList();
            // makes sure the grid collections EP (which is cached) matches the gr position and Span

            if (originalElementPlacements.Any(ep => !verticalGridRect.Contains(ep.GridRect)))
            {
                // An item reaching outside the rectangle cannot be shifted by the offset alone, so
                // the whole shift is rejected.
                return false;
            }

            var elementPlacements = originalElementPlacements.ToList();
            var pageConfig = this.PageLayoutSetting;

            if (pageConfig.UseButtonNavigation)
            {
                // When the origin intersects the column of ScrollingButtons, the content columns are shifted
                // as a block while the remaining items of the navigation column are fitted around the ScrollingButtons
                if (elementPlacements.Any(ep => ep.Element is ScrollingButton))
                {
                    // The content area is the rectangle minus its rightmost column, e.g.
                    // ColumnSpan 5 starting at column 0 gives content columns 0 to 3. This relies
                    // on the navigation column being the rectangle's last column.
                    var contentGridRect = new GridRect(
                        verticalGridRect.GridPosition.Column,
                        verticalGridRect.GridPosition.Row,
                        verticalGridRect.GridSpan.ColumnSpan - 1,
                        verticalGridRect.GridSpan.RowSpan);
                    // The navigation column is always the page's last grid column, covering the
                    // same rows as the rectangle.
                    var navigationGridRect = new GridRect(
                        pageConfig.GridDimension.Columns - 1,
                        verticalGridRect.GridPosition.Row,
                        1,
                        verticalGridRect.GridSpan.RowSpan);
                    // The rows the navigation column will cover after the shift. The column does
                    // not move.
                    var shiftedNavigationGridRect = Snap.Core.Common.GridRect.Offset(navigationGridRect, 0, verticalOffset);

                    // positions in the navigation column that nothing else may occupy
                    var blockedPositions = new HashSet<GridPosition>(navigationGridRect.Where(gp => gridCollection.Get(gp)?.Element is ScrollingButton));

                    bool IsBlocked(GridRect gridRect)
                    {
                        return blockedPositions.Any(gp => gridRect.Contains(gp));
                    }

                    var contentElementPlacements = gridCollection.IntersectingItemPositions(contentGridRect).Select(gp => gridCollection.Get(gp)).ToList();
                    var shiftFromPositions = contentElementPlacements.Select(ep => ep.GridPosition).ToList();
                    var shiftToPositions = new List<GridPosition>();
                    var coveredNavigationPositions = new List<GridPosition>();

                    foreach (var ep in contentElementPlacements)
                    {
                        // Content items move only vertically, by the full offset, as one block.
                        var toGridRect = new GridRect(ep.GridPosition.Column, ep.GridPosition.Row + verticalOffset, ep.GridSpan.ColumnSpan, ep.GridSpan.RowSpan);
                        if (IsBlocked(toGridRect))
                        {
                            // A content item landing on a ScrollingButton aborts the whole shift.
                            // No partial result is returned.
                            return false;
                        }
                        if (this.GetScreen(toGridRect, out _) == false)
                        {
                            return false;
                        }
                        // Navigation cells taken over by shifted content items are collected here
                        // and blocked below, so navigation items are fitted around them.
                        coveredNavigationPositions.AddRange(toGridRect.Intersect(shiftedNavigationGridRect));
                        shiftToPositions.Add(toGridRect.GridPosition);
                    }

                    // This must happen after every content item is placed and before the
                    // navigation items are fitted.
                    blockedPositions.UnionWith(coveredNavigationPositions);

                    // Only non-scrolling items in the navigation column are refitted.
                    // ScrollingButtons are never part of the moves.
                    var navigationElementPlacements = navigationGridRect
                        .Select(gp => gridCollection.Get(gp))
                        .Where(ep => ep != null && !(ep.Element is ScrollingButton))
                        .ToList();
                    var navigationToPositions = new List<GridPosition>();

                    // With a negative offset, items are packed from the bottom up. Reversing puts
                    // the lowest item first.
                    if (verticalOffset < 0)
                    {
                        // fill the navigation column from the bottom up
                        navigationElementPlacements.Reverse();
                        // Example: rectangle at row 2 with RowSpan 4 and offset -1 gives the
                        // window rows 1 to 4. minimumRow is 1, and row starts at the exclusive end
                        // 5.
                        var minimumRow = verticalGridRect.GridPosition.Row + verticalOffset;
                        var row = verticalGridRect.GridPosition.Row + verticalGridRect.GridSpan.RowSpan + verticalOffset;

                        foreach (var ep in navigationElementPlacements)
                        {
                            // row is not reset between items, so each item is stacked directly
                            // above the one placed before it.
                            row -= ep.GridSpan.RowSpan;
                            if (row < minimumRow)
                            {
                                return false;
                            }

                            // The item slides upward past blocked cells until it fits or runs out
                            // of the window.
                            while (row >= minimumRow && IsBlocked(new GridRect(ep.GridPosition.Column, row, ep.GridSpan.ColumnSpan, ep.GridSpan.RowSpan)))
                            {
                                row--;
                            }

                            if (row < minimumRow)
                            {
                                return false;
                            }

                            navigationToPositions.Add(new GridPosition(ep.GridPosition.Column, row));
                        }
                    }
                    else
                    {
                        // fill the navigation column from the top down
                        var maximumRowEnd = verticalGridRect.GridPosition.Row + verticalGridRect.GridSpan.RowSpan + verticalOffset;
                        var row = verticalGridRect.GridPosition.Row + verticalOffset;

                        foreach (var ep in navigationElementPlacements)
                        {
                            if (row + ep.GridSpan.RowSpan > maximumRowEnd)
                            {
                                return false;
                            }

                            // The item slides downward past blocked cells while it still fits
                            // inside the window.
                            while (row + ep.GridSpan.RowSpan <= maximumRowEnd && IsBlocked(new GridRect(ep.GridPosition.Column, row, ep.GridSpan.ColumnSpan, ep.GridSpan.RowSpan)))
                            {
                                row++;
                            }

                            if (row + ep.GridSpan.RowSpan > maximumRowEnd)
                            {
                                return false;
                            }

                            navigationToPositions.Add(new GridPosition(ep.GridPosition.Column, row));
                            // The next item starts right below this one, so the navigation items
                            // stay in their original top-down order.
                            row += ep.GridSpan.RowSpan;
                        }
                    }

                    // Both lists are appended in the same order, content first and then
                    // navigation, which keeps from and to positions parallel.
                    shiftFromPositions.AddRange(navigationElementPlacements.Select(ep => ep.GridPosition));
                    shiftToPositions.AddRange(navigationToPositions);

                    fromPositions = shiftFromPositions;
                    toPositions = shiftToPositions;

                    return true;
                }
            }

            // determine the screen number of the positions being moved into
            var newPositions = elementPlacements.Select(ep => Snap.Core.Common.GridRect.Offset(ep.GridRect, 0, verticalOffset)).ToList();
            // Without button navigation, every item moves by the same vertical offset. A single
            // destination that GetScreen rejects cancels the whole shift.
            if (newPositions.Any(gr => this.GetScreen(gr, out var screenNum) == false))
            {
                return false;
            }

            // These lists are parallel: fromPositions[i] moves to toPositions[i].
            fromPositions = elementPlacements.Select(ep => ep.GridPosition).ToList();
            toPositions = newPositions.Select(gr => gr.GridPosition).ToList();

            return true;
        }

        /// <summary>
        /// Evaluates if there is room in a horizontal direction for each position from a horizontal gr starting at the origin point
        /// </summary>
        /// <param name="horizontalGridRect">A horizontal gr</param>
        /// <param name="horizontalOffset">The horizontal offset to insert</param>
        /// <param name="fromPositions">A list of positions that items will move from</param>
        /// <param name="toPositions">A list of positions that items will move to</param>
        /// <returns>
        ///        A bool indicating whether space is big enough to insert.  Also returns the
        ///        maps of moves given as lists of grid positions
        /// </returns>
        private bool ComputeHorizontalGridRectShift(GridRect horizontalGridRect, int horizontalOffset, out IReadOnlyList<GridPosition> fromPositions, out IReadOnlyList<GridPosition> toPositions)
        {
            fromPositions = toPositions = null;

            var gridCollection = this.GetGridCollection();

            var originalElementPlacements = gridCollection.IntersectingItemPositions(horizontalGridRect).Select(gp => gridCollection.Get(gp)).ToList();
            // makes sure the grid collections EP (which is cached) matches the gr position and Span
            if (originalElementPlacements.Any(ep => !horizontalGridRect.Contains(ep.GridRect)))
            {
                return false;
            }

            if (this.PageLayoutSetting.UseButtonNavigation)
            {
                // not allowing insertions across ScrollingButtons in button navigation
                if (originalElementPlacements.Any(ep => ep.Element is ScrollingButton))
                {
                    // With button navigation, any ScrollingButton in the rectangle rejects a
                    // horizontal shift outright. No fitting around it is attempted.
                    return false;
                }
            }

            fromPositions = originalElementPlacements.Select(ep => ep.GridPosition).ToList();
            // Each item keeps its row, and only its column moves by the offset.
            toPositions = originalElementPlacements.Select(ep => new GridPosition(ep.GridPosition.Column + horizontalOffset, ep.GridPosition.Row)).ToList();

            return true;
        }
    }
}
