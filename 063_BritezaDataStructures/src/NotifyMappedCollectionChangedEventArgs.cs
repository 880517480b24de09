using System;
using System.Collections.Generic;

namespace Briteza.DataStructures
{
    /// <summary>
    /// Items of a mapped collection that were added, removed or moved, each list paired by index
    /// with the positions of its items.
    /// </summary>
    public abstract class NotifyMappedCollectionChangedEventArgs<TItem, TPosition> : EventArgs
    {
        public abstract NotifyMappedCollectionChangedAction Action { get; }

        public abstract IReadOnlyList<TItem> AddedItems { get; }

        public abstract IReadOnlyList<TPosition> AddedPositions { get; }

        public abstract IReadOnlyList<TItem> RemovedItems { get; }

        public abstract IReadOnlyList<TPosition> RemovedPositions { get; }

        public abstract IReadOnlyList<TItem> MovedItems { get; }

        public abstract IReadOnlyList<TPosition> FromPositions { get; }

        public abstract IReadOnlyList<TPosition> ToPositions { get; }
    }
}
