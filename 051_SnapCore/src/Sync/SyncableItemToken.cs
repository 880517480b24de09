/*
 * Describes one synced item's state: its identifier, its version value and a deleted flag.
 * Equality and hashing cover only these three and ignore Description, so tokens differing only in
 * description compare equal.
 */
namespace Snap.Core.Sync
{
    public struct SyncableItemToken
    {
        /// <summary>
        /// Combines the two other sentinels, not deleted, with a null description.
        /// </summary>
        public static SyncableItemToken Invalid = new SyncableItemToken(Snap.Core.Sync.SyncIdentifier.Invalid, Snap.Core.Sync.SyncValue.Invalid, false, null);

        public SyncIdentifier SyncIdentifier { get; }

        public SyncValue SyncValue { get; }

        public bool Deleted { get; }

        public string Description { get; }

        public SyncableItemToken(SyncIdentifier syncIdentifier, SyncValue syncValue, bool deleted, string description)
        {
            this.SyncIdentifier = syncIdentifier;
            this.SyncValue = syncValue;
            this.Deleted = deleted;
            this.Description = description;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SyncableItemToken))
                return false;

            var otherSyncableItemToken = (SyncableItemToken)obj;

            return otherSyncableItemToken.SyncIdentifier.Equals(SyncIdentifier) && otherSyncableItemToken.SyncValue.Equals(SyncValue) && otherSyncableItemToken.Deleted == Deleted; 
        }

        public override int GetHashCode()
        {
            // Description is left out to match Equals.
            return SyncIdentifier.GetHashCode() ^ SyncValue.GetHashCode() ^ Deleted.GetHashCode();
        }
    }
}
