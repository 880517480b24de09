using System;
using System.Collections.Generic;
using Briteza.DataStructures;

namespace Snap.Core.Common;

/// <summary>
/// A read-only version of a <see cref="IGridCollection{T}"/>.  This interface ensures that no changes
/// will be made to the collection but the contents can however be observed for changes.
/// </summary>
/// <typeparam name="T">The type of object to store in the collection</typeparam>
public interface IReadOnlyGridCollection<T> : IReadOnlyObservableMappedCollection<T, GridPosition>
    where T : class
{
    /// <summary>
    /// Gets the total number of columns that the grid contains
    /// </summary>
    int Columns { get; }

    /// <summary>
    /// Gets the total number of rows that the grid has actually allocated.
    /// Returns the lowest allocated row, might be lower than <see cref="Rows"/>
    /// </summary>
    int TotalRows { get; }

    /// <summary>
    /// Gets an enumerator that moves through the grid collection from left to right top to bottom.
    /// </summary>
    IEnumerable<T> GetIterator();

    /// <summary>
    /// Gets an enumerator that starts at the given origin and proceeds through
    /// the given size of the collection.
    /// </summary>
    /// <param name="origin">The column row origin</param>
    /// <param name="size">The size to iterate</param>
    /// <param name="skipEmpty">
    /// If true, return items even if they are empty.
    /// The enumerator will always walk of continuous square defined by
    /// the max x and y values.  That means if the x max and y max are occupied, but nothing
    /// in between them, the enumerator will return null items.
    /// </param>
    /// <param name="columnsFirst">If true, moves down columns before moving to next row</param>
    /// <returns>
    /// <see cref="System.Collections.Generic.IEnumerator{T}"/>
    /// </returns>
    IEnumerable<T> GetIterator(GridPosition origin, GridDimension size, bool skipEmpty = true, bool columnsFirst = true);

    /// <summary>
    /// Provides a lazy-loaded enumerable that returns positions for objects that would pass a specific
    /// condition
    /// </summary>
    /// <param name="condition"></param>
    /// <returns></returns>
    IEnumerable<GridPosition> GetPositions(Func<T, bool> condition);

    /// <summary>
    /// Provides an enumerator that enumerates positions for objects that pass a specific condition within
    /// the bounds given.
    /// </summary>
    /// <param name="condition"></param>
    /// <param name="origin"></param>
    /// <param name="size"></param>
    /// <returns></returns>
    IEnumerable<GridPosition> GetPositions(Func<T, bool> condition, GridPosition origin, GridDimension size);
}

/// <summary>
/// Provides a read-only interface to a spanning grid collection, which is empty of writing functionality
/// </summary>
/// <typeparam name="T"></typeparam>
public interface IReadOnlySpanningGridCollection<T> : IReadOnlyGridCollection<T>
    where T : class, ISpanable
{
    /// <summary>
    /// Gets the item currently occupying the provided position.  If the item is "spanning", the
    /// returned object will reside at a previous position
    /// </summary>
    /// <param name="atPosition"></param>
    /// <returns></returns>
    T GetOccupyingItem(ref GridPosition atPosition);

    /// <summary>
    /// Gets the position of the "spanning" item that occupies the requested position.  If there is no
    /// item occupying the position, or the item at the position does not spand multiple cells, the position
    /// value will be the same as the requested atPosition
    /// </summary>
    /// <param name="atPosition"></param>
    /// <param name="itemPosition"></param>
    /// <returns></returns>
    bool GetPositionOfOccupyingItem(GridPosition atPosition, out GridPosition itemPosition);
}

/// <summary>
/// Items in a spanning grid implement this so the collection knows how many cells each one covers.
/// A covered cell that does not hold the item itself resolves back to the item's own earlier
/// position through GetOccupyingItem or GetPositionOfOccupyingItem.
/// </summary>
public interface ISpanable
{
    /// <summary>
    /// This is the extent of cells the item covers, counted from the position where it is stored. A
    /// span of one cell means the occupying position and the requested position are the same.
    /// </summary>
    GridSpan GridSpan { get; }
}
