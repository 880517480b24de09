using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using SQLite.Net;
using Snap.Core.Common;
using Snap.Core.DataModel;

namespace Snap.Core.Services
{
    /// <summary>
    /// One cached row per page set; the cache reads the first row matching PageSetUniqueId.
    /// </summary>
    public class SyncPermissionsEntry : IPersistable
    {
        #region Constructors
        private IConnectionOwner<SQLiteConnection> _connectionOwner;

        /// <summary>
        /// Used when SQLite.Net materializes rows; such entries cannot save until a connection
        /// owner is attached.
        /// </summary>
        public SyncPermissionsEntry() { }
        public SyncPermissionsEntry(IConnectionOwner<SQLiteConnection> connectionOwner)
        {
            _connectionOwner = connectionOwner;
        }
        #endregion
        #region Public Properties
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public Guid PageSetUniqueId { get; set; }
        public QuadaDorUser Owner { get; set; }
        /// <summary>
        /// Determines whether or not the current user (or if not logged in the machine) is authorized to sync the pageset
        /// </summary>
        public bool AuthorizedForSync { get; set; } = true;
        [Ignore]
        public IReadOnlyList<QuadaDorUser> SyncPermissions { get; set; }
        /// <summary>
        /// This is the stored column; SyncPermissions itself is ignored by SQLite and round-trips
        /// as JSON text here, a null list as "null".
        /// </summary>
        public string SyncPermissionsText
        {
            get => JsonConvert.SerializeObject(SyncPermissions);
            set => SyncPermissions = JsonConvert.DeserializeObject<IReadOnlyList<QuadaDorUser>>(value);
        }
        public DateTime LastUpdated { get; set; }

        #endregion
        #region IPersistable Methods

        /// <summary>
        /// Saves the entry.
        /// </summary>
        /// <returns> 'false' if save failed, otherwise 'true' </returns>
        public bool Save(bool bSaveChildren = true)
        {
            // Entries without a connection owner report success without writing anything.
            if (_connectionOwner == null)
                return true; // Cannot save un-owned Permission

            LastUpdated = DateTime.Now;
            // Id 0 marks an unsaved entry; SQLite.Net fills the auto-increment Id on insert.
            if (Id == 0)
            {
                if (_connectionOwner.Execute(db => db.Insert(this)) == 0)
                    return false; // Failed to insert entry
            }
            else if (_connectionOwner.Execute(db => db.Update(this)) == 0)
                return false; // Failed to update entity

            return true;
        }
        /// <summary>
        /// Removes the specified object.
        /// </summary>
        /// <returns>True - is successful, otherwise false.</returns>
        public bool Remove()
        {
            if (Id != 0)
            {
                if (_connectionOwner.Execute(db => db.Delete(this)) == 0)
                    return false; // Unable to delete entry
            }

            // Reset so a later Save inserts a fresh row.
            Id = 0;
            return true;
        }
        #endregion //Public functions

        public void Update(SyncPermissionsInfo info)
        {
            AuthorizedForSync = info.AuthorizedForSync;
            Owner = info.Owner;
            SyncPermissions = info.SyncPermissions;
        }

        public void __InternalSetConnectionOwner(IConnectionOwner<SQLiteConnection> connectionOwner)
        {
            _connectionOwner = connectionOwner;
        }
    }
}
