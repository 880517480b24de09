namespace Snap.Core.Common
{
    /// <summary>
    /// Row type for queries that select a single value, named "Item" (e.g. "SELECT Id AS Item FROM ...").
    /// </summary>
    public class GenericObjectWrapper<T>
    {
        public T Item { get; set; }
    }
}
