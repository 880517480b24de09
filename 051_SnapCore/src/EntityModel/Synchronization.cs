using System;
using System.Linq;
using SQLite.Net;
using SQLite.Net.Attributes;
using Snap.Core.DataModel;
using Snap.Core.Sync;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Each time a sync happens, we persist the sync value from the server, so we know the baseline for following synchronization operations.
    /// </summary>
    public class Synchronization
    {
        private IConnectionOwner<SQLiteConnection> _connectionOwner;

        /// <summary>
        /// Zero until the first insert, when SQLite assigns the key. Persist relies on this to
        /// choose between insert and update.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; private set; }

        /// <summary>
        /// Records the type of server synchronized against.
        /// </summary>
        public string SyncServerIdentifier { get; set; }

        // These two fields may seem redundant because we have the same info
        // available as a SyncValue(SyncHash, PageSetTimestamp) field, however it has
        // been denormalized deliberately to make it more readable directly in a raw
        // database browser.

        public DateTime PageSetTimestamp { get; private set; }

        public long PageSetSyncHash { get; private set; } 

        [Ignore]
        public SyncValue SyncValue { 
            get { return new SyncValue(PageSetTimestamp, PageSetSyncHash); }
            set {
                // value.Timestamp is read as ticks and marked UTC. For example, 864000000000 ticks
                // is one day after DateTime.MinValue.
                PageSetTimestamp = new DateTime(value.Timestamp, DateTimeKind.Utc);
                PageSetSyncHash = value.SyncHash;
            }
        }

        /// <summary>
        /// Must be called before Persist, which uses the owner without a null check.
        /// </summary>
        public void __InternalSetConnectionOwner(IConnectionOwner<SQLiteConnection> connectionOwner)
        {
            _connectionOwner = connectionOwner;
        }

        public void Persist()
        {
            _connectionOwner.Execute(db => {
                var rows = (Id == 0) ? db.Insert(this) : db.Update(this);
                if (rows == 0) {
                    throw(new Exception("Fatal error, failed to persist Synchronization"));
                }
            });
        }
    }
}
