using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using Snap.Core.DataModel;

namespace Snap.Core.EntityModel
{
    using System;

    /// <summary>
    /// Description of a vocab list entrys.
    /// </summary>
    [SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
    public partial class VocabListEntry : IPersistable, IEquatable<VocabListEntry>, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Primary Key

        /// <summary>
        /// Id is unique in the system. It is managed by the database.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; private set; }

        #endregion

        /// <summary>
        /// Equals and GetHashCode depend on Text, so it must not change while the entry sits in a
        /// hashed collection.
        /// </summary>
        public string Text { get; private set; }

        #region Relationships

        /// <summary>
        /// Foreign Key to VocabList. Set when this is saved to VocabList.
        /// </summary>
        [ForeignKey(typeof(VocabList))]
        public int VocabListId { get; private set; }

        /// <summary>
        /// Many to One: VocabListEntry-> VocabList. Set when this is saved to VocabList.
        /// </summary>
        private VocabList __vocabList;

        [ManyToOne(CascadeOperations = CascadeOperation.None)]
        public VocabList VocabList
        {
            get => __vocabList;
            private set
            {
                // VocabList equality is by UniqueId, so assigning a different instance with the
                // same UniqueId is ignored and the old reference is kept.
                if (Equals(__vocabList, value))
                    return;
                __vocabList = value;
                OnPropertyChanged(nameof(VocabList));
            }
        }

        #endregion Relationships

        #region Database Insert/Update

        /// <summary>
        /// Insert or update the record in the database.
        /// </summary>
        /// <returns></returns>
        public bool Save(bool bSaveChildren = true)
        {
            // With no list the entry has nowhere to be saved, so this returns false and writes
            // nothing. Otherwise it joins the list's transaction if one is open.
            return VocabList?.PerformSaveTransaction(() => DoSave(bSaveChildren)) ?? false;
        }

        /// <summary>
        /// Perform the deletion of the record from the database.
        /// </summary>
        public bool Remove()
        {
            // An entry with Id 0 is not in the database, so removal succeeds even without a list;
            // a saved entry with no list returns false.
            return Id == 0 || (VocabList?.PerformSaveTransaction(DoRemove) ?? false);
        }

        /// <summary>
        /// Insert or update the record in the database.
        /// </summary>
        /// <returns></returns>
        /// <remarks>For VocabListEntry: Calls VocabList.Save() instead if the VocabList is not saved yet.</remarks>
        bool DoSave(bool bSaveChildren = true)
        {
            // An unsaved list has no Id for the foreign key, so the list is saved instead; that
            // saves the entries in its Entries collection, and its result is returned.
            if (VocabList.Id == 0)
                return VocabList.Save();

            // Copied on every save so the foreign key follows the list's current Id.
            VocabListId = VocabList.Id;

            // This is a new vocablist word (insert)
            if (Id == 0)
            {
                if (VocabList.PageSet.Execute(db => db.Insert(this)) == 0)
                {
                    return false;
                }
            }
            // This is an existing vocablist word (update)
            else
            {
                // The record was not updated in the database
                if (VocabList.PageSet.Execute(db => db.Update(this)) == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Perform the deletion of the record from the database.
        /// </summary>
        bool DoRemove()
        {
            var wasInserted = Id != 0;

            // The record exists in the database
            if (wasInserted && VocabList.PageSet.Execute(db => db.Delete(this)) == 0)
            {
                return false;
            }

            // Reset the record's id
            Id = 0;
            // Cleared together with Id so the detached entry no longer points at the old list row.
            VocabListId = 0;
            return true;
        }

        #endregion Database Insert/Update

        public VocabListEntry()
        {
        }

        #region Fields

        /// <summary>
        /// Recent and Valid are not stored, so entries loaded from the database start with both
        /// false, while Factory defaults Valid to true.
        /// </summary>
        [Ignore]
        public bool Recent { get; set; }

        [Ignore]
        public bool Valid { get; set; }

        #endregion

        #region IEquatable

        public bool Equals(VocabListEntry other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            // Only Text counts, compared ignoring case. Entries in different lists with the same
            // word are equal, and two null texts are equal.
            return string.Equals(Text, other.Text, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Factory

        public static VocabListEntry Factory(string text, bool recent = false, bool valid = true)
        {
            return new VocabListEntry
            {
                Text = text,
                Recent = recent,
                Valid = valid
            };
        }

        #endregion

        public VocabListEntry DeepCopy()
        {
            // Starts with a null Text; Text, Recent and Valid are copied from this entry below.
            var copy = Factory(null);
            if (copy == null)
            {
                return null;
            }

            CopyMonitor.PerformCopy(this, copy, context =>
            {
                context.Copy(nameof(Text));
                context.Copy(nameof(Recent));
                context.Copy(nameof(Valid));

                // The copy is detached with Id 0; the caller attaches it with
                // __InternalSetVocabList before saving it.
                context.DontCopy(nameof(Id));
                context.DontCopy(nameof(VocabList));
                context.DontCopy(nameof(VocabListId));
            });
            return copy;
        }

        /// <summary>
        /// Sets the vocab list.
        /// 
        /// NOTE FOR DEVELOPERS: Don't call this method. It exists for copy monitor purposes.
        /// </summary>
        /// <param name="vocabList"></param>
        public void __InternalSetVocabList(VocabList vocabList)
        {
            VocabList = vocabList;
        }

        /// <summary>
        /// Returns true if this is equal to the given object (same class and same text).
        /// </summary>
        /// <param name="obj">The object to compare this vocablist to.</param>
        /// <returns>True if this is equal to <code>obj</code>, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as VocabListEntry);
        }

        /// <summary>
        /// Gets the hash code of this vocablist entry (uses the text only).
        /// </summary>
        /// <returns>The hash.</returns>
        public override int GetHashCode()
        {
            // Uses the same ordinal, case-insensitive rule as Equals; a null Text hashes to 0.
            return Text == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Text);
        }
    }
}
