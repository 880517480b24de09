namespace Snap.Core.Sync
{
    /// <summary>
    /// A document that is synchronized as a whole (a page set); change sets are applied to it.
    /// </summary>
    public interface ISyncableDocument
    {
    }
}
