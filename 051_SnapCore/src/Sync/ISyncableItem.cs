using System.Collections.Generic;

namespace Snap.Core.Sync
{
    /// <summary>
    /// Defines a syncable item that has a sync identifier, sync value, and tokens that represent all the syncable constituents of the item.
    /// </summary>
    public interface ISyncableItem
    {
        /// <summary>
        /// Gets the sync identifier of the syncable entity.
        /// </summary>
        SyncIdentifier SyncIdentifier { get; }

        /// <summary>
        /// Gets the sync value of the syncable entity.
        /// </summary>
        /// <value>
        /// The sync value.
        /// </value>
        SyncValue SyncValue { get; }
    }


    /// <summary>
    /// Defines a entity to which a change set may be applied
    /// </summary>
    public interface ISyncableItemCollection
    {
        /// <summary>
        /// Gets all the sync-able items that constitutes this syncable collection entity.
        /// </summary>
        /// <returns>all the sync able items; including self</returns>
        IReadOnlyList<SyncableItemToken> GetSyncableItemTokens();
    }
}
