/*
 * A sparse grid of class items with a fixed column count, stored as a list of row arrays where
 * empty cells hold null. Rows are appended on demand when an item is added or moved past the last
 * row, and removals trim trailing rows that became fully empty. Every public change goes through
 * DoAdd and DoRemove and keeps Count in step. It then raises one batched notification through the
 * base class, listing the affected items and their positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Briteza.DataStructures;

namespace Snap.Core.Common
{
    public class GridCollection<T> : NotifyMapppedCollectionChanged<T, GridPosition>, IReadOnlyGridCollection<T> where T : class
    {
        /// <summary>
        /// Each array has exactly Columns slots, and the list length is TotalRows.
        /// </summary>
        private readonly List<T[]> _rows = new List<T[]>();

        public GridCollection(int columns)
        {
            Columns = columns;
        }

        /// <summary>
        /// Wraps the single values in one-element sequences and reuses the batch path.
        /// </summary>
        public void Add(T item, GridPosition atPosition)
        {
            Add(item.AsEnumerable(), atPosition.AsEnumerable());
        }

        public void Add(IEnumerable<T> items, IEnumerable<GridPosition> atPositions)
        {
            var addedItems = new List<T>();
            var addedItemPositions = new List<GridPosition>();

            using (var itemsEnum = items.GetEnumerator())
            using (var positionsEnum = atPositions.GetEnumerator())
            {
                // Pairs items and positions in step. Iteration stops at the shorter sequence, so
                // extra items or positions are ignored.
                while (itemsEnum.MoveNext() && positionsEnum.MoveNext())
                {
                    var item = itemsEnum.Current;
                    var position = positionsEnum.Current;

                    // Get returns null for out-of-range positions, so this only throws for a cell
                    // already holding an item.
                    if (Get(position) != null)
                        throw new InvalidOperationException(
                            $"Attempt to add item at occupied position Column={position.Column} Row={position.Row}");

                    // Example: with 2 rows and position.Row 4, 4 - 2 + 1 = 3 rows are added,
                    // giving rows 0 to 4.
                    var nRowsToAdd = position.Row - _rows.Count + 1;
                    if (nRowsToAdd > 0)
                    {
                        AddEmptyRows(nRowsToAdd);
                    }

                    // Positions with a negative row or column, or a column past the last one, are
                    // skipped without error and left out of the notification.
                    if (position.Row < 0 || position.Column < 0 || position.Column >= Columns)
                        continue;

                    DoAdd(item, position);
                    addedItems.Add(item);
                    addedItemPositions.Add(position);
                    Count++;
                }
            }

            // Raised once for the whole batch, even when nothing was added.
            OnAddedItems(addedItems, addedItemPositions);
        }

        public T Remove(GridPosition atPosition)
        {
            // Unlike Get, this indexes directly, so a position outside the grid throws rather than
            // returning null.
            var removedItem = _rows[atPosition.Row][atPosition.Column];

            if (removedItem != null)
            {
                DoRemove(atPosition);
                Count--;
                // Trimming runs after the item is cleared, so removing the only item in the last
                // row shrinks TotalRows.
                RemoveEmptyTrailingRows();

                OnRemovedItems(new List<T> {removedItem}, new List<GridPosition> {atPosition});
            }

            return removedItem;
        }

        public void Remove(IEnumerable<GridPosition> atPositions)
        {
            var removedItems = new List<T>();
            var removedItemPositions = new List<GridPosition>();

            // Empty cells are skipped. Trailing rows are trimmed once after the loop, and one
            // notification covers all removals.
            foreach (var position in atPositions)
            {
                var item = _rows[position.Row][position.Column];
                if (item == null) continue;

                DoRemove(position);
                Count--;
                removedItems.Add(item);
                removedItemPositions.Add(position);
            }

            RemoveEmptyTrailingRows();

            OnRemovedItems(removedItems, removedItemPositions);
        }

        public void Move(GridPosition fromPosition, GridPosition toPosition)
        {
            var item = _rows[fromPosition.Row][fromPosition.Column];
            if (item == null)
                throw new InvalidOperationException(
                    $"Can't move null found at Column={fromPosition.Column} Row={fromPosition.Row}");

            // When new rows are needed the destination cell is fresh and empty, so the occupancy
            // check only runs for existing rows.
            var nRowsToAdd = toPosition.Row - _rows.Count + 1;
            if (nRowsToAdd > 0)
            {
                AddEmptyRows(nRowsToAdd);
            }
            else if (_rows[toPosition.Row][toPosition.Column] != null)
            {
                throw new InvalidOperationException(
                    $"Can't move item to occupied position at Column={toPosition.Column} Row={toPosition.Row}");
            }

            // Count does not change on a move, and no trailing rows are trimmed here.
            DoRemove(fromPosition);
            DoAdd(item, toPosition);
            OnMovedItems(new List<T> {item}, new List<GridPosition> {fromPosition}, new List<GridPosition> {toPosition});
        }

        public void Move(IEnumerable<GridPosition> fromPositions, IEnumerable<GridPosition> toPositions)
        {
            var positionsToRemove = new List<GridPosition>();
            var positionsToAdd = new List<GridPosition>();
            var items = new List<T>();
            // All sources are cleared before any destination is checked, so a destination that was
            // another moved item's source counts as free.
            foreach (var fromPosition in fromPositions)
            {
                var item = _rows[fromPosition.Row][fromPosition.Column];
                if (item == null)
                    throw new InvalidOperationException(
                        $"Can't move null found at Column={fromPosition.Column} Row={fromPosition.Row}");
                positionsToRemove.Add(fromPosition);
                items.Add(item);
                DoRemove(fromPosition);
            }

            foreach (var toPosition in toPositions)
            {
                var nRowsToAdd = toPosition.Row - _rows.Count + 1;
                if (nRowsToAdd > 0)
                    AddEmptyRows(nRowsToAdd);

                if (_rows[toPosition.Row][toPosition.Column] != null)
                {
                    // Put every item back where it came from before failing.
                    foreach (var addedPosition in positionsToAdd)
                        DoRemove(addedPosition);
                    // items and positionsToRemove share indices, so each item returns to its own
                    // source cell.
                    for (var i = 0; i < items.Count; i++)
                        DoAdd(items[i], positionsToRemove[i]);
                    throw new InvalidOperationException(
                        $"Can't move item to occupied position at Column={toPosition.Column} Row={toPosition.Row}");
                }

                // Destinations pair with items by order: the nth destination receives the nth
                // source's item, using positionsToAdd.Count as the running index.
                DoAdd(items[positionsToAdd.Count], toPosition);
                positionsToAdd.Add(toPosition);
            }

            OnMovedItems(items, positionsToRemove, positionsToAdd);
        }

        public int Columns { get; }
        /// <summary>
        /// Virtual so subclasses can report a different row count. The default iteration bounds use
        /// it.
        /// </summary>
        public virtual int TotalRows => _rows.Count;

        public int Count { get; private set; }

        public IEnumerable<T> GetIterator()
        {
            return GetIterator(new GridPosition(0, 0),
                new GridDimension(Columns, TotalRows));
        }

        public virtual IEnumerable<T> GetIterator(GridPosition origin, GridDimension size, bool skipEmpty = true,
            bool columnsFirst = true)
        {
            // Reads cells directly, so origin and size must lie inside the grid. With skipEmpty
            // false, null cells are yielded too.
            return GridPositions(origin, size, columnsFirst).Select(gridPosition => _rows[gridPosition.Row][gridPosition.Column]).Where(item => !skipEmpty || item != null);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return GetIterator().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Out-of-range positions return null instead of throwing, which the occupancy check in Add
        /// relies on.
        /// </summary>
        public T Get(GridPosition gridPosition)
        {
            if (gridPosition.Row >= 0 && gridPosition.Row < _rows.Count &&
                gridPosition.Column >= 0 && gridPosition.Column < Columns)
                return _rows[gridPosition.Row][gridPosition.Column];
            return default;
        }

        public IEnumerable<T> Get(IEnumerable<GridPosition> positions)
        {
            return positions.Select(Get);
        }

        public IEnumerable<GridPosition> GetPositions(Func<T, bool> condition, GridPosition origin, GridDimension size)
        {
            // The condition receives null for empty cells, so it must handle null.
            return GridPositions(origin, size, true).Where(gp => condition(Get(gp)));
        }

        public IEnumerable<GridPosition> GetPositions(Func<T, bool> condition)
        {
            return GetPositions(condition, new GridPosition(0, 0), new GridDimension(Columns, TotalRows));
        }

        protected IEnumerable<GridPosition> GridPositions(GridPosition origin, GridDimension size, bool columnsFirst)
        {
            // A negative size walks backward from origin, so origin column 3 with Columns -2
            // visits columns 3 and 2. A zero size yields nothing because the loop end equals the
            // start.
            var hAdv = size.Columns > 0 ? 1 : -1;
            var vAdv = size.Rows > 0 ? 1 : -1;

            // With columnsFirst, each row is walked left to right before the next row. Otherwise
            // the outer loop walks columns and the inner one walks rows, despite the variable
            // names.
            if (columnsFirst)
                for (var row = origin.Row; row != origin.Row + size.Rows; row += vAdv)
                for (var col = origin.Column; col != origin.Column + size.Columns; col += hAdv)
                    yield return new GridPosition(col, row);
            else
                for (var row = origin.Column; row != origin.Column + size.Columns; row += hAdv)
                for (var col = origin.Row; col != origin.Row + size.Rows; col += vAdv)
                    yield return new GridPosition(row, col);
        }

        /// <summary>
        /// Subclasses can override these two hooks. The base versions only set or clear the cell.
        /// </summary>
        protected virtual void DoAdd(T item, GridPosition atPosition)
        {
            _rows[atPosition.Row][atPosition.Column] = item;
        }

        protected virtual void DoRemove(GridPosition atPosition)
        {
            _rows[atPosition.Row][atPosition.Column] = default;
        }

        private void AddEmptyRows(int nRows)
        {
            // new T[Columns] starts every cell as null.
            for (var r = 0; r < nRows; r++)
                _rows.Add(new T[Columns]);
        }

        private int RemoveEmptyTrailingRows()
        {
            var nRemovedRows = 0;
            var rowIndex = _rows.Count - 1;

            while (rowIndex >= 0)
            {
                // Stops at the first row from the end that holds any item, so empty rows in the
                // middle stay. The return value is the number of rows removed.
                if (!_rows[rowIndex].All(t => t == null))
                    break;
                _rows.RemoveAt(rowIndex--);
                nRemovedRows++;
            }

            return nRemovedRows;
        }
    }
}
