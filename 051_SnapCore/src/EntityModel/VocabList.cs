using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Sync;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Vocab lists for Prediction
    /// </summary>
    [SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
    [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
    public partial class VocabList : IPersistable, IEquatable<VocabList>, SQLite.Net.ISerializable<string>, ISyncableItem, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Finals

        /// <summary>
        /// Loads this list's entries through the Entries relationship; it is run lazily by
        /// GetWordListEntries.
        /// </summary>
        private static readonly OneToManyQuery<VocabList, VocabListEntry> WordListEntriesQuery =
            new OneToManyQuery<VocabList, VocabListEntry>(wl => wl.Entries);

        private static readonly TableColumn TimestampTableColumn =
            TableColumn.Factory<VocabList, DateTime>(vocabList => vocabList.Timestamp);

        private static readonly TableColumn SyncHashTableColumn =
            TableColumn.Factory<VocabList, long>(vocabList => vocabList.SyncHash);

        private static readonly TableColumn IdTableColumn =
            TableColumn.Factory<VocabList, int>(vocabList => vocabList.Id);

        /// <summary>
        /// Placeholders are bound by position in UpdateSyncValue: 1 is the timestamp, 2 the sync
        /// hash, 3 the Id. Reordering the SET or WHERE parts means changing those bind indices too.
        /// </summary>
        private static readonly String UpdateSyncValueQuery = String.Format(@"UPDATE {0} SET {1} = ?, {2} = ? WHERE {3} = ?",
            TimestampTableColumn.TableName, TimestampTableColumn, SyncHashTableColumn, IdTableColumn);

        #endregion

        #region Primary Key

        /// <summary>
        /// Id is unique in the system. It is managed by the database.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int Id { get; private set; }

        #endregion

        /// <summary>
        /// A unique identifier used to identify this VocabList for syncing and to breakdown merge conflicts.
        /// </summary>
        [SQLite.Net.Attributes.NotNull, Indexed(Unique = true)]
        public Guid UniqueId { get; private set; }

        public string Name { get; set; }

        public DateTime Timestamp { get; private set; }

        public long SyncHash { get; private set; }

        /// <summary>
        /// The page the list is mapped to. Lists in this page set schema are mapped to no page, so
        /// this is Guid.Empty.
        /// </summary>
        [Ignore]
        public Guid MappedPageUniqueId => Guid.Empty;

        /// <summary>
        /// The page that replaces the next-page link for this list; Guid.Empty, as no list here
        /// overrides it.
        /// </summary>
        [Ignore]
        public Guid OverrideNextPageUniqueId => Guid.Empty;

        /// <summary>
        /// The page that replaces the previous-page link for this list; Guid.Empty, as no list here
        /// overrides it.
        /// </summary>
        [Ignore]
        public Guid OverridePreviousPageUniqueId => Guid.Empty;

        /// <summary>
        /// The commands a list sends its words with; lists in this schema keep none.
        /// </summary>
        [Ignore]
        public IReadOnlyList<Commands.CommandHandler> SendingCommands => Array.Empty<Commands.CommandHandler>();

        #region Relationships

        // One Many: WordList->WordListEntry. This statement must appear before corresponding 'foreignkey' in many to one rleationship.
        [OneToMany(CascadeOperations = CascadeOperation.None)]
        public ObservableCollection<VocabListEntry> Entries
        {
            // The first read queries the database through PageSet, so PageSet must be set before
            // Entries is touched, even on a new unsaved list.
            get => GetWordListEntries();
            private set
            {
                // ObservableCollection has no value equality, so this only skips reassigning the
                // same instance.
                if (Equals(Entries, value))
                    return;
                SetWordListEntries(value);
                OnPropertyChanged(nameof(Entries));
            }
        }

        private ObservableCollection<VocabListEntry> _vocabListEntries;

        #endregion Relationships

        #region Database Insert/Update

        /// <summary>
        /// Insert or update the record in the database.
        /// </summary>
        public bool Save(bool bSaveChildren = true)
        {
            return PerformSaveTransaction(() => DoSave(bSaveChildren));
        }

        /// <summary>
        /// Perform the deletion of the record from the database.
        /// </summary>
        /// <returns></returns>
        public bool Remove()
        {
            // Id 0 means the row was never inserted or was already removed, so there is nothing to
            // delete and no transaction or sync stamp is made.
            return Id == 0 || PerformSaveTransaction(DoRemove);
        }

        /// <summary>
        /// Perfoms save transaction
        /// </summary>
        /// <param name="saveTransaction"></param>
        /// <returns></returns>
        public bool PerformSaveTransaction(Func<bool> saveTransaction)
        {
            //Only the top saveTransaction should be wrapped into a SQL transaction.
            if (_inSaveTransaction)
            {
                // Nested calls, such as an entry saving through this list or DoSave saving its
                // entries, run inside the outer transaction and may return false; only the
                // outermost call turns false into a rollback.
                return saveTransaction();
            }

            // Without a page set there is no database, so no SQL transaction is opened.
            if (PageSet == null)
                return saveTransaction();

            _inSaveTransaction = true;
            try
            {
                PageSet.Execute(db =>
                {
                    db.RunInTransaction(() =>
                    {
                        var wasExisting = Id != 0;

                        // Throwing makes RunInTransaction roll back every write of this call,
                        // including entries already saved or removed. At top level this method
                        // therefore returns true or throws, never false.
                        if (!saveTransaction())
                            throw new Exception("Saving VocabList failed.");

                        var nowExisting = Id != 0;
                        // True for an insert (0 to a new Id), an update and a removal (Id back to
                        // 0); a removal reaches UpdateSyncValue with Id 0 and is recorded as a
                        // deletion.
                        if (wasExisting || nowExisting)
                        {
                            UpdateSyncValue(new SyncValue(DateTime.UtcNow));
                            // The page set is stamped too, so a change to any of its lists marks
                            // the page set as changed for sync.
                            PageSet.UpdateSyncValue(new SyncValue(DateTime.UtcNow));
                        }
                    });
                });
            }
            finally
            {
                // Reset in finally so a thrown save does not leave later calls treated as nested
                // and run without a transaction.
                _inSaveTransaction = false;
            }

            return true;
        }

        /// <summary>
        /// Insert or update the record in the database.
        /// </summary>
        /// <returns></returns>
        bool DoSave(bool bSaveChildren = true)
        {
            // Without a page set there is no database to write to, and this counts as success.
            if (PageSet == null)
                return true;

            // Record is new (insert)
            if (Id == 0)
            {
                // The record was not inserted into the database
                if (PageSet.Execute(db => db.Insert(this)) == 0)
                {
                    return false;
                }
            }
            // Record is new from being modified (update)
            else
            {
                // The record was not updated in the database
                if (PageSet.Execute(db => db.Update(this)) == 0)
                {
                    return false;
                }
            }

            // Each entry save re-enters PerformSaveTransaction as a nested call, so the list and
            // its entries commit together.
            if (bSaveChildren == true)
            {
                // Save the entries
                foreach (VocabListEntry entry in Entries)
                {
                    if (entry.Save() == false)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Perform the deletion of the record from the database.
        /// </summary>
        /// <returns></returns>
        bool DoRemove()
        {
            // No entry could be removed
            if (Entries.Any(entry => entry.Remove() == false))
            {
                return false;
            }

            // Entries are deleted above before this row because each holds a VocabListId pointing
            // at it; Any stops at the first failing entry and the outer transaction undoes the
            // deletions already made.
            var wasInserted = Id != 0;

            // The record exists in the database
            if (wasInserted && PageSet.Execute(db => db.Delete(this)) == 0)
            {
                return false;
            }

            // Reset the record's id
            Id = 0;
            // With Id back to 0, a second Remove does nothing and the sync stamp records a
            // deletion.
            return true;
        }

        #endregion Database Insert/Update

        public VocabList()
        {
        }

        #region Fields

        [Ignore]
        public PageSet PageSet { get; private set; }

        private bool _inSaveTransaction;

        #endregion

        #region IEquatable

        /// <summary>
        /// Checks if this object is equal to the other vocab list,
        /// by comparing identifiers.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(VocabList other)
        {
            // Equality rests on UniqueId, not Id, so a saved and an unsaved instance of the same
            // list compare equal, while two lists from Factory differ unless DeepCopy carried the
            // UniqueId over.
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Requiring the exact runtime type keeps a subclass instance from equaling a base
            // instance with the same UniqueId.
            if (GetType() != other.GetType())
                return false;

            return UniqueId == other.UniqueId;
        }

        #endregion

        #region ISerializable

        /// <summary>
        /// Serializes all the entry's text to one string.
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            //The list is always stored in the same order, so we simply join all the items
            //with newline.
            return String.Join("\n", this.Entries.Select(e => e.Text).OrderBy(e => e));
        }

        #endregion ISerializable

        #region Factory

        /// <summary>
        /// Sets the page set without saving or stamping anything.
        /// </summary>
        public void __InternalSetPageSet(PageSet pageSet)
        {
            this.PageSet = pageSet;
        }

        public static VocabList Factory(PageSet pageSet)
        {
            return new VocabList
            {
                // Give the vocab list a unique identifier
                UniqueId = Guid.NewGuid(),
                PageSet = pageSet
            };
        }

        /// <summary>
        /// Texts are compared ignoring case and only the first spelling is kept: "Go", "go", "GO"
        /// give one entry "Go". A non-empty entryTexts needs a non-null pageSet, because each word
        /// is checked by its VocabPlannerService.
        /// </summary>
        public static VocabList Factory(PageSet pageSet, string name, IEnumerable<string> entryTexts, bool persist)
        {
            var r = new VocabList
            {
                // Give the vocab list a unique identifier
                UniqueId = Guid.NewGuid(),
                PageSet = pageSet,
                Name = name,
            };

            if (entryTexts != null)
            {
                foreach (var entryText in entryTexts)
                {
                    // Make sure each entry is unique
                    if (r.Entries.Any(e => string.Equals(e.Text, entryText, StringComparison.OrdinalIgnoreCase)) == false)
                    {
                        r.FactoryEntry(entryText, persist: persist, valid: r.PageSet.VocabPlannerService.IsWordValid(entryText));
                    }
                }
            }

            return r;
        }

        #endregion

        #region Other

        /// <summary>
        /// Creates a new VocabListEntry and assigns it the VocabList
        /// </summary>
        /// <param name="text"></param>
        /// <param name="recent"></param>
        /// <param name="persist"></param>
        /// <param name="valid"></param>
        /// <returns></returns>
        public VocabListEntry FactoryEntry(string text, bool recent = false, bool persist = true, bool valid = true)
        {
            var r = VocabListEntry.Factory(text, recent, valid);
            AddEntry(r, persist);
            return r;
        }

        /// <summary>
        /// Adds a VocabListEntry and assigns it the VocabList
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="persist"></param>
        /// <returns></returns>
        public void AddEntry(VocabListEntry entry, bool persist = true)
        {
            // The entry must point at this list before Save, because its save runs through this
            // list's transaction and reads this list's Id.
            entry.__InternalSetVocabList(this);

            // Optionally persist the entry
            if (persist)
            {
                entry.Save();
            }

            Entries.Add(entry);
        }

        /// <summary>
        /// Removes the entry from this vocablist (and also removes it from the data store 
        /// if persist == true)
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="persist"></param>
        /// <returns></returns>
        public bool RemoveEntry(VocabListEntry entry, bool persist = true)
        {
            // Optionally persist the entry
            if (persist)
            {
                entry.Remove();
            }

            // Collection removal uses VocabListEntry.Equals, so this removes the first entry whose
            // text matches ignoring case, which may be another instance. The result says whether
            // such an entry was found.
            return Entries.Remove(entry);
        }

        /// <summary>
        /// Removes the entries, with or without persisting.
        /// </summary>
        /// <param name="entries"></param>
        /// <param name="persist"></param>
        /// <returns></returns>
        public bool RemoveEntries(IEnumerable<VocabListEntry> entries, bool persist = true)
        {
            // The whole batch runs in one transaction, and sync values are stamped even when
            // persist is false. entries must not be this list's own Entries collection, since
            // removing from it while enumerating throws.
            return PerformSaveTransaction(() =>
            {
                foreach (var entry in entries)
                {
                    if (persist)
                    {
                        // At top level a failed delete throws, and the deletions already made in
                        // this batch are rolled back.
                        if (entry.Remove() == false)
                            return false;
                    }

                    Entries.Remove(entry);
                }

                return true;
            });
        }

        /// <summary>
        /// Finds an entry with given text. If no such entry exists, returns null;
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public VocabListEntry FindEntryWithText(string text)
        {
            // Matching ignores case and returns the first match in collection order; a null text
            // matches an entry whose Text is null.
            return Entries.FirstOrDefault(e => string.Equals(e.Text, text, StringComparison.OrdinalIgnoreCase));
        }

        public VocabList DeepCopy(PageSet toPageSet = null)
        {
            var vocabListCopy = Factory(toPageSet ?? PageSet);
            if (vocabListCopy == null)
            {
                return null;
            }

            //Needed when replacing vocabulary lists, to pass a merge with the same
            //things as the original VL
            if (!ReferenceEquals(vocabListCopy.PageSet, PageSet))
            {
                // A copy into another page set keeps the UniqueId and sync value, so sync sees it
                // as the same list; within the same page set the copy keeps its fresh UniqueId and
                // is a separate list.
                vocabListCopy.UniqueId = UniqueId;
                vocabListCopy.SyncValue = SyncValue;
            }

            CopyMonitor.PerformCopy(this, vocabListCopy, context =>
            {
                var entriesCopy = new ObservableCollection<VocabListEntry>();

                foreach (var entry in Entries)
                {
                    var entryCopy = entry.DeepCopy();
                    // Each entry copy is attached to the list copy; like the list copy it is
                    // unsaved, with Id 0.
                    entryCopy.__InternalSetVocabList(vocabListCopy);
                    entriesCopy.Add(entryCopy);
                }

                context.Set(nameof(Entries), entriesCopy);
                context.Set(nameof(Name), Name);

                // Excluded so CopyMonitor neither overwrites the identity and sync values set
                // above nor gives the copy this list's Id.
                context.DontCopy(nameof(Id));
                context.DontCopy(nameof(UniqueId));
                context.DontCopy(nameof(PageSet));
                context.DontCopy(nameof(Timestamp));
                context.DontCopy(nameof(SyncHash));
                context.DontCopy(nameof(SyncValue));
            });

            return vocabListCopy;
        }

        /// <summary>
        /// Returns true if this is equal to the given object (same class and same UniqueId's).
        /// </summary>
        /// <param name="obj">The object to compare this vocablist to.</param>
        /// <returns>True if this is equal to <code>obj</code>, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as VocabList);
        }

        /// <summary>
        /// Gets the hash code of this vocabulary list (just returns the hash of the
        /// unique identifier).
        /// </summary>
        /// <returns>The hash.</returns>
        public override int GetHashCode()
        {
            // Matches Equals, which uses UniqueId only.
            return UniqueId.GetHashCode();
        }

        /// <summary>
        /// Gets the entries as ObservableCollection so they can be modified.
        /// </summary>
        ObservableCollection<VocabListEntry> GetWordListEntries()
        {
            // Once loaded, the collection is cached for the life of this object and the database
            // is not read again.
            if (_vocabListEntries != null)
                return _vocabListEntries;
            var entriesEnum = PageSet.Execute(db => WordListEntriesQuery.Execute(db, this));
            // A null query result is cached as an empty collection, so the lookup is not repeated.
            return entriesEnum != null ? 
                _vocabListEntries = new ObservableCollection<VocabListEntry>(entriesEnum) : 
                _vocabListEntries = new ObservableCollection<VocabListEntry>();
        }

        void SetWordListEntries(ObservableCollection<VocabListEntry> wordListEntries)
        {
            _vocabListEntries = wordListEntries;
        }

        #endregion

        /// <summary>
        /// Id of the object to sync.
        /// </summary>
        [Ignore]
        public SyncIdentifier SyncIdentifier => new SyncIdentifier(nameof(SyncableItemType.VocabList), UniqueId.ToString());

        /// <summary>
        /// Sync value of the item.
        /// </summary>
        [Ignore]
        public SyncValue SyncValue
        {
            get => new SyncValue(Timestamp, SyncHash);

            private set
            {
                if (Equals(SyncValue, value))
                    return;

                // SyncValue carries the timestamp as a long, which is read back here as ticks of a
                // UTC DateTime.
                Timestamp = new DateTime(value.Timestamp, DateTimeKind.Utc);
                SyncHash = value.SyncHash;
                OnPropertyChanged(nameof(SyncValue));
            }
        }

        /// <summary>
        /// Updates the SyncValue
        /// </summary>
        /// <param name="syncValue">The new SyncValue.</param>
        public void UpdateSyncValue(SyncValue syncValue)
        {
            SyncValue = syncValue;

            // Id 0 means the row is gone or was never written: there is nothing to update, but
            // SyncData still gets an item marked deleted.
            var deleted = Id == 0;
            PageSet.Execute(db =>
            {
                if (!deleted)
                {
                    // This direct UPDATE writes only the two sync columns and leaves the other
                    // columns of the row as they are in the database.
                    var stmt = db.Platform.SQLiteApi.Prepare2(db.Handle, UpdateSyncValueQuery);
                    if (stmt != null)
                    {
                        db.Platform.SQLiteApi.BindInt64(stmt, 1, SyncValue.Timestamp);
                        db.Platform.SQLiteApi.BindInt64(stmt, 2, SyncValue.SyncHash);
                        db.Platform.SQLiteApi.BindInt(stmt, 3, Id);
                        db.Platform.SQLiteApi.Step(stmt);
                        db.Platform.SQLiteApi.Finalize(stmt);
                    }
                }

                // Runs for both live and deleted lists, so every stamp reaches the sync data.
                SyncData.Update(db, SyncData.Factory(this, deleted), true);
            });
        }
    }
}
