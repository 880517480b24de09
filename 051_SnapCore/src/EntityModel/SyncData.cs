/*
 * Keeps one lightweight row per syncable item (its id, type, sync value, deletion flag and a
 * display label) so that the sync tokens of all local items can be read back without loading the
 * items themselves. The Factory overloads copy these fields from each kind of entity, Update
 * writes a row as an upsert, Clear empties the table, and SyncableItemTokens turns every stored
 * row back into a SyncableItemToken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.Sync;
using SQLite.Net;
using SQLite.Net.Attributes;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Supports fast loading of all local sync tokens.
    /// </summary>
    public class SyncData
    {
        /// <summary>
        /// The key is UniqueId alone, so an item of one type and an item of another type that share
        /// a Guid occupy the same row.
        /// </summary>
        [PrimaryKey]
        public Guid UniqueId { get; private set; }

        /// <summary>
        /// Holds a SyncableItemType cast to int, so a row keeps loading even if its number is no
        /// longer a defined enum member.
        /// </summary>
        public int Type { get; private set; }

        public DateTime Timestamp { get; private set; }

        public long SyncHash { get; private set; }

        public bool Deleted { get; private set; }
        
        public string Description { get; private set; }

        /// <summary>
        /// Builds the identifier from the enum member's name and the Guid's string form, and pairs
        /// Timestamp and SyncHash into the token's SyncValue.
        /// </summary>
        private SyncableItemToken ToSyncableItemToken()
        {           
            // An undefined number, for example one written by a later enum, becomes
            // SyncableItemToken.Invalid instead of an exception.
            if (!Enum.IsDefined(typeof(SyncableItemType), Type))
            {
                return SyncableItemToken.Invalid;
            }

            return new SyncableItemToken
            (
                new SyncIdentifier(((SyncableItemType)Type).ToString(), UniqueId.ToString()),
                new SyncValue(Timestamp, SyncHash),
                Deleted,
                Description
            );
        }

        public static SyncData Factory(Page page, bool deleted)
        {
            return new SyncData
            {
                UniqueId = page.UniqueId,
                Type = (int)SyncableItemType.Page,
                SyncHash = page.SyncHash,
                Timestamp = page.Timestamp,
                Deleted = deleted,
                Description = page.Title
            };
        }

        public static SyncData Factory(ButtonUsageBlock buttonUsageBlock, bool deleted)
        {
            return new SyncData
            {
                UniqueId = buttonUsageBlock.UniqueId,
                Type = (int)SyncableItemType.ButtonUsageBlock,
                SyncHash = buttonUsageBlock.SyncHash,
                Timestamp = buttonUsageBlock.Timestamp,
                Deleted = deleted,
                Description = buttonUsageBlock.StartTime.ToString()
            };
        }

        public static SyncData Factory(VocabList vocabList, bool deleted)
        {
            return new SyncData
            {
                UniqueId = vocabList.UniqueId,
                Type = (int)SyncableItemType.VocabList,
                SyncHash = vocabList.SyncHash,
                Timestamp = vocabList.Timestamp,
                Deleted = deleted,
                Description = vocabList.Name
            };
        }

        public static SyncData Factory(Whiteboard whiteboard, bool deleted)
        {
            return new SyncData
            {
                UniqueId = whiteboard.UniqueId,
                Type = (int)SyncableItemType.Whiteboard,
                SyncHash = whiteboard.SyncHash,
                Timestamp = whiteboard.Timestamp,
                Deleted = deleted,
                Description = "Whiteboard"
            };
        }

        /// <summary>
        /// Every PageSetProperties row uses the same shared PageSetPropertiesUniqueId, so the table
        /// holds at most one such row and a later call overwrites it.
        /// </summary>
        public static SyncData Factory(PageSetProperties pageSetProperties, bool deleted = false)
        {
            return new SyncData
            {
                UniqueId = PageSetProperties.PageSetPropertiesUniqueId,
                Type = (int)SyncableItemType.PageSetProperties,
                SyncHash = pageSetProperties.SyncHash,
                Timestamp = pageSetProperties.Timestamp,
                Deleted = deleted,
                Description = "Page Set Settings"
            };
        }

        public static SyncData Factory(
            SyncableItemType type, 
            Guid uniqueId, 
            DateTime timestamp,
            long syncHash, 
            bool deleted, 
            string description)
        {
            return new SyncData
            {
                UniqueId = uniqueId,
                Type = (int)type,
                Timestamp = timestamp,
                SyncHash = syncHash,
                Deleted = deleted,
                Description = description
            };
        }

        /// <summary>
        /// Tries an update first; db.Update returns the number of rows changed, and zero means no
        /// row has this UniqueId yet, in which case the row is inserted unless insertIfDoesNotExist
        /// is false.
        /// </summary>
        public static void Update(SQLiteConnection db, SyncData syncData, bool insertIfDoesNotExist = true)
        {
            if ((db.Update(syncData) == 0) & insertIfDoesNotExist)
            {
                db.Insert(syncData);
            }
        }

        public static void Clear(SQLiteConnection db)
        {
            // Removes every row without a filter; the table name comes from the TableColumn built
            // from the UniqueId property.
            db.Execute($"DELETE FROM {SyncDataUniqueIdTc.TableName}");
        }

        /// <summary>
        /// Retrieves only the sync tokens of all locally stored items.
        /// </summary>
        public static IReadOnlyList<SyncableItemToken> SyncableItemTokens(SQLiteConnection db)
        {
            // Reads the whole table and maps each row, so rows with an unknown Type come back as
            // Invalid tokens in the list rather than being left out.
            return db.Table<SyncData>().Select(i => i.ToSyncableItemToken()).ToList();
        }

        // ReSharper disable once InconsistentNaming
        private static readonly TableColumn SyncDataUniqueIdTc = TableColumn.Factory<SyncData, Guid>(syncData => syncData.UniqueId);
    }
}
