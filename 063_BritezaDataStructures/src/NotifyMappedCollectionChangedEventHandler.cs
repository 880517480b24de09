/*
 * Handler signature for mapped-collection change events: the sender plus the changed items and
 * positions.
 */
namespace Briteza.DataStructures
{
    public delegate void NotifyMappedCollectionChangedEventHandler<TItem, TPosition>(object sender,
        NotifyMappedCollectionChangedEventArgs<TItem, TPosition> e);
}
