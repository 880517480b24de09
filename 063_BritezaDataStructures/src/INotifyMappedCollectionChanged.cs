namespace Briteza.DataStructures
{
    /// <summary>
    /// Tells listeners which items changed in a collection whose items are stored at positions.
    /// </summary>
    public interface INotifyMappedCollectionChanged<TItem, TPosition>
    {
        event NotifyMappedCollectionChangedEventHandler<TItem, TPosition> MappedCollectionChanged;
    }
}
