using System;
using System.Collections.Generic;

namespace Briteza.DataStructures
{
    /// <summary>
    /// A collection of items stored at positions that can be read and watched, but not changed,
    /// through this interface.
    /// </summary>
    public interface IReadOnlyObservableMappedCollection<T, TPosition> : IReadOnlyCollection<T>,
        INotifyMappedCollectionChanged<T, TPosition>
    {
        /// <summary>
        /// Returns the item at the position, or null when the position holds none.
        /// </summary>
        T Get(TPosition position);

        IEnumerable<T> Get(IEnumerable<TPosition> positions);

        IEnumerable<TPosition> GetPositions(Func<T, bool> condition);
    }
}
