namespace Snap.Core.Common {
  using System;
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// Extension methods and related types for <see cref="SpanningGridCollection{T}"/> and <see cref="GridPosition"/>
  /// and <see cref="GridSpan"/>.
  /// </summary>
  public static class SpanningGridCollectionExtensions {
    /// <summary>
    /// Determines how to resize an occupying item by certain deltas at its top, left, bottom and right.
    /// </summary>
    /// <typeparam name="T">The type of occupying <see cref="ISpanable"/> object in the <see cref="SpanningGridCollection{T}"/>.</typeparam>
    /// <param name="gridCollection">The <see cref="SpanningGridCollection{T}"/> in which the item is being resized.</param>
    /// <param name="itemPosition">The position of the occupying item in the grid collection to be resized.</param>
    /// <param name="canDeleteItemAtPosition">The delegate that is invoked to determine if an occupying item at a
    /// specified position can be deleted in order to make room for the resize operation.</param>
    /// <param name="canDisplaceItemAtPosition">The delegate that is invoked to determine if an occupying item at a
    /// specified position can be displaced in order to make room for the resize operation.</param>
    /// <param name="deltaTopEdge">The delta amount to move the top edge of the item at the specified position.
    /// If negative, the item increases in size, if positive, it is decreased in size.
    /// </param>
    /// <param name="deltaLeftEdge">The delta amount to move the left edge of the item at the specified position.
    /// If negative, the item increases in size, if positive, it is decreased in size.
    /// </param>
    /// <param name="deltaBottomEdge">The delta amount to move the bottom edge of the item at the specified position.
    /// If negative, the item increases in size, if positive, it is decreased in size.
    /// </param>
    /// <param name="deltaRightEdge">The delta amount to move the right edge of the item at the specified position.
    /// If negative, the item increases in size, if positive, it is decreased in size.
    /// </param>
    /// <param name="newGridPosition">On successful return contains the new grid position of the resized item.</param>
    /// <param name="newGridSpan">On successful return contains the new grid span of the resized item.</param>
    /// <param name="deletePositions">On successful return contains a list of grid positions that should be deleted to make room
    /// for the operation (based on the <paramref name="canDeleteItemAtPosition"/> predicate from which those positions
    /// were obtained).</param>
    /// <param name="moveFromPositions">On successful return contains a list of grid positions for occupying items that
    /// should be moved to make room for the operation (based on the <paramref name="canDisplaceItemAtPosition"/> predicate
    /// from which those positions were obtained).</param>
    /// <param name="moveToPositions">On successful return contains a list of grid positions where the occupying items
    /// at the <paramref name="moveFromPositions"/> should be moved.</param>
    /// <param name="newEmptyPositions">On successful return may contains a list of grid positions where the resize
    /// operation resulted in newly empty positions.  This includes when the size of an item is decreased,
    /// and the positions previously occupied by that item are now empty, or in cases where items are move
    /// out of the way because <paramref name="canDisplaceItemAtPosition"/> returned <c>true</c>.</param>
    /// <returns>Returns <c>true</c> if the resize operation is valid based on the <paramref name="canDeleteItemAtPosition"/>
    /// and <paramref name="canDisplaceItemAtPosition"/> predicates passed in, otherwise returns <c>false</c>.</returns>
    public static bool ComputeItemResize<T>(
      this SpanningGridCollection<T> gridCollection,
      GridPosition itemPosition,
      CanDeleteItemAtGridPositionDelegate canDeleteItemAtPosition,
      CanDisplaceItemAtGridPositionDelegate canDisplaceItemAtPosition,
      int deltaTopEdge,
      int deltaLeftEdge,
      int deltaBottomEdge,
      int deltaRightEdge,
      out GridPosition newGridPosition,
      out GridSpan newGridSpan,
      out IReadOnlyList<GridPosition> deletePositions,
      out IReadOnlyList<GridPosition> moveFromPositions,
      out IReadOnlyList<GridPosition> moveToPositions,
      out IReadOnlyList<GridPosition> newEmptyPositions)
      where T : class, ISpanable {

      // All out values start as null or default, and every early false return leaves them that
      // way; only a true return fills them in.
      newEmptyPositions = null;

      // initialize the out parameters
      moveFromPositions = moveToPositions = deletePositions = null;
      newGridPosition = default;
      newGridSpan = default;

      // get the size of the item at the specified position
      var gridItem = gridCollection.Get(itemPosition);
      // itemPosition must be a position that Get resolves to an item; any other cell gives false.
      if (gridItem == null) {
        return false; // no item found at the specified grid position
      }
      var originalGridSpan = gridItem.GridSpan;

      // number of columns and rows the item is being resized by, positive values will shrink it while negative values will increase it in size.
      if ((deltaLeftEdge * deltaRightEdge) > 0) { // don't allow changing top and left, or bottom and right by the same sign (e.g.both positive or both negative)
        // A positive product means both edges move the same way, for example left -1 and right -1,
        // which would slide the item rather than resize it. A zero on either side passes.
        return false;
      }
      if ((deltaTopEdge * deltaBottomEdge) > 0) { // don't allow changing top and left, or bottom and right by the same sign (e.g.both positive or both negative)
        return false;
      }

      // Here growth is positive: left -2 and right 0 give deltaColumns 2, while left +1 and right
      // 0 give -1. After the sign checks, a zero total on both axes only happens when all four
      // deltas are zero, so a no-op returns false.
      var deltaColumns = deltaRightEdge - deltaLeftEdge;
      var deltaRows = deltaBottomEdge - deltaTopEdge;
      if (deltaColumns == 0 && deltaRows == 0) {
        return false;
      }

      // ensure neither the new column nor row span dimension would end up zero associated with the delta
      if ((originalGridSpan.ColumnSpan + deltaColumns) < 1) {
        return false;
      }
      if ((originalGridSpan.RowSpan + deltaRows) < 1) {
        return false;
      }

      // Get the original position and dimensions
      var newColumnPosition = itemPosition.Column;
      var newRowPosition = itemPosition.Row;
      var newColumnSpan = originalGridSpan.ColumnSpan;
      var newRowSpan = originalGridSpan.RowSpan;

      // Initialize the out parameter lists to empty (not null)
      var tentativeMoveFromPositions = new List<GridPosition>(); // tentative first, since need to determine how many moves we can make
      var computedMoveToPositions = new List<GridPosition>();
      var computedDeletePositions = new HashSet<GridPosition>();
      var computedNewEmptyPositions = new HashSet<GridPosition>();

      // when the columns or rows are shrunk, capture the newly emptied positions
      if (deltaColumns < 0 || deltaRows < 0) {
        // find any new grid positions resulting from shrinking the item's span
        var originalPositions = new HashSet<GridPosition>(new GridRect(newColumnPosition, newRowPosition, newColumnSpan, newRowSpan));

        // moving the item, so the position has to move
        if (deltaColumns < 0) {
          // Only the left edge moves the origin: column 3 span 4 with left +1 becomes column 4
          // span 3, and the dropped column joins the newly empty set.
          newColumnPosition += deltaLeftEdge;
          newColumnSpan += deltaColumns;
        }
        if (deltaRows < 0) {
          newRowPosition += deltaTopEdge;
          newRowSpan += deltaRows;
        }

        // exclude the positions that are still in the target rect
        var targetRect = new GridRect(newColumnPosition, newRowPosition, newColumnSpan, newRowSpan);
        originalPositions.ExceptWith(targetRect);

        // grid positions that become available for use because shrinking
        computedNewEmptyPositions.UnionWith(originalPositions);
      }

      // when the columns or rows are increased, find and move other items out of the way
      if (deltaColumns > 0 || deltaRows > 0) {

        // find any new grid positions resulting from expanding the item's span
        var originalPositions = new HashSet<GridPosition>(new GridRect(newColumnPosition, newRowPosition, newColumnSpan, newRowSpan));

        // moving the item, so the position has to move
        if (deltaColumns > 0) { // expanding horizontally to the left or right depending on if resizing left or right edge
          // Column 3 span 2 with left -1 becomes column 2 span 3; with right +1 instead it stays
          // at column 3 with span 3.
          newColumnPosition += deltaLeftEdge;
          newColumnSpan += deltaColumns;
        }
        // The item must end within the grid width: column 2 with span 3 needs at least 5 columns.
        if (newColumnPosition < 0 || (newColumnPosition + newColumnSpan) > gridCollection.Columns) { // off the grid horizontally
          return false;
        }
        if (deltaRows > 0) { // expanding vertically to the top or bottom depending on if resizing top or bottom edge
          newRowPosition += deltaTopEdge;
          newRowSpan += deltaRows;
        }
        // Only the top is bounded vertically; growing down past TotalRows is not rejected here.
        if (newRowPosition < 0) { // here, the grid collection won't take itself off the vertical grid (won't change TotalRows)
          return false;
        }

        // compute the new target rect occupied by the grid item after resize
        var targetRect = new GridRect(newColumnPosition, newRowPosition, newColumnSpan, newRowSpan);

        // compute the difference between the target rect and where the item currently is positioned
        var expansionPositions = new HashSet<GridPosition>(targetRect.Where(gp => !originalPositions.Contains(gp)));

        // add item positions that collide with expansion positions to the expansionItemPositions set
        var expansionItemPositions = new HashSet<GridPosition>();
        // Items are keyed by their own position, so an item touching several new cells is handled
        // once.
        foreach (var expansionPosition in expansionPositions) {
          if (gridCollection.GetPositionOfOccupyingItem(expansionPosition, out var occupyingItemPosition)) {
            expansionItemPositions.Add(occupyingItemPosition);
          }
        }

        // check each expansion item if it can be deleted or displaced without taking all of the item's space into account
        foreach (var expansionItemPosition in expansionItemPositions) {
          var expansionRect = new GridRect(expansionItemPosition, gridCollection.Get(expansionItemPosition).GridSpan);

          // see if this position can be deleted to make room
          if (canDeleteItemAtPosition(expansionItemPosition)) {
            computedDeletePositions.Add(expansionItemPosition);
          }
          // see if the item can be displaced to make room
          else if (canDisplaceItemAtPosition(expansionItemPosition, null)) {
            tentativeMoveFromPositions.Add(expansionItemPosition); // will need to compute toPositions as bestPosition later
          }
          // cannot delete or move the item, so the whole resize case fails
          else {
            return false;
          }

          // The part of a cleared item outside the new cells becomes free and can receive
          // displaced items.
          var newAvailablePositions = expansionRect.Where(gp => !expansionPositions.Contains(gp));
          computedNewEmptyPositions.UnionWith(newAvailablePositions); // may already contain the expansion item removed positions
        }

        // now we know how many moves there need to be, and the positions that will move to, find a specific position, if any, to move occupying items to
        var allAvailablePositions = new HashSet<GridPosition>(computedNewEmptyPositions);
        var allCandidatePositions = new HashSet<GridPosition>(allAvailablePositions);

        // create a HashSet of emptyPositions
        var emptyPositions = new HashSet<GridPosition>();

        // create a HashSet for the occupied positions NOT INCLUDING delete positions
        var occupiedPositions = new HashSet<GridPosition>();

        // foreach GridPosition in new GridRect(0, 0, gridCollection.Columns, gridCollection.TotalRows):
        foreach (var position in new GridRect(0, 0, gridCollection.Columns, gridCollection.TotalRows)) {

          // ignore this position if it is already in the target area (in the targetRect) or already in the allCandidatePositions HashSet
          if (!targetRect.Contains(position) && !allCandidatePositions.Contains(position)) {
            var positionItem = gridCollection.Get(position);

            // if Get(gridPosition) returns null add that GridPosition to the emptyPositions HashSet
            if (positionItem == null) {
              // A null Get with an occupying item means the cell is covered by an item anchored
              // elsewhere; only a deletable one adds its span as candidates.
              if (gridCollection.GetPositionOfOccupyingItem(position, out var occupyingItemPosition)) {
                // this is a delete position as it is occupied but not covered by any item, so ignore this position as nothing to add except the deletable item's occupied span
                if (canDeleteItemAtPosition(occupyingItemPosition)) {
                  var deleteRect = new GridRect(occupyingItemPosition, gridCollection.Get(occupyingItemPosition).GridSpan);
                  occupiedPositions.UnionWith(deleteRect);
                  allCandidatePositions.UnionWith(deleteRect);
                }
              }
              else {
                emptyPositions.Add(position);
                allCandidatePositions.Add(position);
              }
            }

            // if canDeleteItemAtGridPosition delegate returns true for the given GridPosition add it to the occupiedPositions
            // NOT INCLUDING delete positions and add it's GridSpan to ALL CANDIDATES
            else if (canDeleteItemAtPosition(position)) {
              var rect = new GridRect(position, positionItem.GridSpan);
              occupiedPositions.UnionWith(rect);
              allCandidatePositions.UnionWith(rect);
            }

            // removed else since if this point is reached, no changes are made
          }
        }

        // order moveFromPosition set by the spans of the global position, start with largest span
        tentativeMoveFromPositions = tentativeMoveFromPositions.OrderByDescending(gp => gridCollection.Get(gp).GridSpan.Area).ToList();

        // for each moveFromPosition, see if there is allCandidatePosition where the span will fit (reuse for same size span)
        foreach (var moveItemOriginPosition in tentativeMoveFromPositions) {
          // Items are processed largest area first, so big items pick from the most free space and
          // smaller ones fill what remains. Placement is greedy and never revisits an earlier
          // choice.
          var itemSpan = gridCollection.Get(moveItemOriginPosition).GridSpan;
          var foundNewPosition = false;

          // order the candidate positions by the distance from the origin move item
          foreach (var candidatePosition in allCandidatePositions.OrderBy(gp => gp.Distance(moveItemOriginPosition))) {
            // Candidates are tried nearest first by Distance. The whole span must fit in candidate
            // cells, and the delegate gets the concrete destination so it can refuse it.
            var targetGridRect = new GridRect(candidatePosition, itemSpan);

            // and check for conditions
            if (targetGridRect.All(gp => allCandidatePositions.Contains(gp)) && canDisplaceItemAtPosition(moveItemOriginPosition, candidatePosition)) {
              // Newly emptied & Empty are both valid target containers for move algorithm
              // so clean-up position sets generated so far to show this is a move'd source's new destination
              foreach (var position in targetGridRect) {
                // Each cell taken stops being free: a newly empty or empty cell is simply
                // consumed.
                if (computedNewEmptyPositions.Contains(position)) {
                  computedNewEmptyPositions.Remove(position);
                }
                else if (emptyPositions.Contains(position)) { // case 170781
                  emptyPositions.Remove(position);
                }
                // delete position is now a move position, so the rest of its span becomes newly empty
                else {
                  // A cell that was neither newly empty nor empty came from a deletable item, so
                  // landing on it turns that item into a delete. The rest of its span becomes
                  // newly empty, minus this cell.
                  gridCollection.GetPositionOfOccupyingItem(position, out var deletePosition);
                  computedDeletePositions.Add(deletePosition);
                  var deleteRect = new GridRect(deletePosition, gridCollection.Get(deletePosition).GridSpan);
                  computedNewEmptyPositions.UnionWith(deleteRect);
                  computedNewEmptyPositions.Remove(position);
                }
                // remove allCandidatePositions regardless
                allCandidatePositions.Remove(position);
              }
              // moveToPositions[i] pairs with moveFromPositions[i], since both follow the
              // area-sorted order. Taken cells leave the candidate set, so later moves cannot
              // overlap this one.
              computedMoveToPositions.Add(candidatePosition);
              foundNewPosition = true;
              break;
            }
          }

          // the new found position couldn't displace its occupying item, so the whole show stops here
          if (!foundNewPosition) {
            // One item with no room fails the whole resize, even if others were already placed.
            return false;
          }
        }
      }

      // set the out parameters
      newGridPosition = new GridPosition(newColumnPosition, newRowPosition);
      newGridSpan = new GridSpan(newColumnSpan, newRowSpan);
      // On success every list is non-null, possibly empty. The delete and empty lists come from
      // sets, so they hold no duplicates and have no set order.
      moveFromPositions = tentativeMoveFromPositions;
      moveToPositions = computedMoveToPositions;
      deletePositions = new List<GridPosition>(computedDeletePositions);
      newEmptyPositions = new List<GridPosition>(computedNewEmptyPositions);

      return true;
    }

    /// <summary>
    /// Delegate for use in <see cref="ComputeItemResize"/> that is invoked to determine if the item at a given position can be deleted.
    /// </summary>
    /// <param name="itemPosition">The position of the item to check.</param>
    /// <returns>Returns <c>true</c> if the item can be deleted, otherwise returns <c>false</c>.</returns>
    public delegate bool CanDeleteItemAtGridPositionDelegate(GridPosition itemPosition);

    /// <summary>
    /// Delegate for use in <see cref="ComputeItemResize"/> that is invoked to determine if the item at a given position can be displaced.
    /// </summary>
    /// <param name="itemPosition">The position of the item to check.</param>
    /// <param name="toPosition">The new position that the item could be displaced to.</param>
    /// <returns>Returns <c>true</c> if the item can be displaced, otherwise returns <c>false</c>.</returns>
    public delegate bool CanDisplaceItemAtGridPositionDelegate(GridPosition itemPosition, GridPosition? toPosition);

    /// <summary>
    /// Row-major (sequential) addressing of the cells of a spanning grid collection: with 4 columns,
    /// index 6 is column 2 of row 1.
    /// </summary>
    extension<T>(IReadOnlySpanningGridCollection<T> gridCollection) where T : class, ISpanable {
      /// <summary>
      /// The number of cells the allocated rows hold, one past the last sequential index.
      /// </summary>
      public int Maximum => gridCollection.Columns * gridCollection.TotalRows;

      /// <summary>
      /// The position of the cell with the given sequential index.
      /// </summary>
      public GridPosition SequentialIndexToGridPosition(int index) {
        return new GridPosition(index % gridCollection.Columns, index / gridCollection.Columns);
      }

      /// <summary>
      /// True when an item is stored at the position or spans over it.
      /// </summary>
      public bool PositionGridOccupied(GridPosition position) {
        return gridCollection.GetPositionOfOccupyingItem(position, out _);
      }

      /// <summary>
      /// Every cell of the allocated rows, in sequential order.
      /// </summary>
      public IEnumerable<GridPosition> SequentialGridPositionIterator() {
        for (var index = 0; index < gridCollection.Maximum; index++) {
          yield return gridCollection.SequentialIndexToGridPosition(index);
        }
      }

      /// <summary>
      /// The next position after the allocated rows when items are packed row by row: the first
      /// cell of a new row.
      /// </summary>
      public GridPosition AlignedGridGenerator() {
        return gridCollection.SequentialIndexToGridPosition(gridCollection.Maximum);
      }

      /// <summary>
      /// The next position after the allocated rows when the last column of each row is kept for
      /// navigation buttons; the first cell of a new row is never a navigation cell.
      /// </summary>
      public GridPosition NavigationGridGenerator() {
        return gridCollection.AlignedGridGenerator();
      }
    }
  }
}
