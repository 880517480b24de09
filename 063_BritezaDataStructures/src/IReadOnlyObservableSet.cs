using System.Collections.Generic;
using System.Collections.Specialized;

namespace Briteza.DataStructures
{
    /// <summary>
    /// A set that can be read and watched, but not changed, through this interface.
    /// </summary>
    public interface IReadOnlyObservableSet<T> : IReadOnlyCollection<T>, INotifyCollectionChanged
    {
    }
}
