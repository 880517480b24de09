using System;
using Snap.Core.Sync;
using SQLite.Net.Attributes;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Describes a ChangeSet, reflecting the difference of the data between two published versions
    /// of a Page Set. The version the ChangeSet is based on is recorded in FromTimestamp and FromSyncHash,
    /// the new version in ToTimestamp and ToSyncHash. Title, Author and Device help to tell
    /// ChangeSets apart, and the Target Page Set Unique ID names the Page Set the ChangeSet applies to.
    /// </summary>
    public class ChangeSetProperties
    {
        public string Title { get; private set; }

        public string Author { get; private set; }

        public string Device { get; private set; }

        public Guid TargetPageSetUniqueId { get; private set; }

        public DateTime FromTimestamp { get; private set; }

        /// <summary>
        /// Together with FromTimestamp this forms the base SyncValue. ToSyncHash and ToTimestamp
        /// form the resulting one.
        /// </summary>
        public long FromSyncHash { get; private set; }

        public DateTime ToTimestamp { get; private set; }

        public long ToSyncHash { get; private set; }

        public static ChangeSetProperties Factory(
            Guid targetPageSetUniqueId,
            SyncValue fromSyncValue,
            SyncValue toSyncValue,
            string title,
            string author,
            string device)
        {
            // Both timestamps are read as UTC ticks, the same conversion Synchronization uses, so
            // stored From and To values compare directly with its baseline.
            return new ChangeSetProperties
            {
                Title = title,
                Author = author,
                Device = device,
                TargetPageSetUniqueId = targetPageSetUniqueId,
                FromSyncHash = fromSyncValue.SyncHash,
                FromTimestamp = new DateTime(fromSyncValue.Timestamp, DateTimeKind.Utc),
                ToSyncHash = toSyncValue.SyncHash,
                ToTimestamp = new DateTime(toSyncValue.Timestamp, DateTimeKind.Utc)
            };
        }
    }
}
