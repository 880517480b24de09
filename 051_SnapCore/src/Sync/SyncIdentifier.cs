/*
 * Identifies a synced item by a type string plus a unique id string, with value equality over both
 * strings; Invalid is a fixed sentinel pair.
 */
using System;

namespace Snap.Core.Sync
{
    public partial struct SyncIdentifier
    {
        public static SyncIdentifier Invalid = new SyncIdentifier("Invalid", "00000000-0000-0000-0000-000000000000");

        public SyncIdentifier(string type, string uniqueId)
        {
            Type = type;
            UniqueId = uniqueId;
        }

        public string Type { get; }
        
        public string UniqueId { get; }

        public override bool Equals(object obj)
        {
            if (!(obj is SyncIdentifier))
                return false;

            var otherSyncIdentifier = (SyncIdentifier)obj;
            return otherSyncIdentifier.Type.Equals(Type) && otherSyncIdentifier.UniqueId.Equals(UniqueId); 
        }

        public override int GetHashCode()
        {
            // XOR of the two string hashes, so identifiers that are equal under Equals always hash
            // alike.
            return Type.GetHashCode() ^ UniqueId.GetHashCode();
        }
    }
}
