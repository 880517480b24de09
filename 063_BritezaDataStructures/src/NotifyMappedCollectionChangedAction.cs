namespace Briteza.DataStructures
{
    /// <summary>
    /// The kind of change a mapped collection reports. Each change is sent on its own, in the
    /// order removed, moved, added.
    /// </summary>
    public enum NotifyMappedCollectionChangedAction
    {
        Added,
        Removed,
        Moved
    }
}
