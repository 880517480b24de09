using System.Linq;
using System.Reflection;
using SQLite.Net.Attributes;
using Snap.Core.Common;
using SQLiteNetExtensions.Extensions;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Binary data shared between items through its Identifier. The unique index allows one row per
    /// Identifier, and RefCount holds how many saved holders point at that row.
    /// </summary>
    public class PageSetData : IPageSetData, IBritezaData
    {
        private static string _byIdentifierQueryFormatString;

        public int RefCount { get; private set; }

        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; private set; }

        [Indexed(Unique = true)]
        public string Identifier { get; private set; }

        public byte[] Data { get; private set; }

        /// <summary>
        /// The query is built once by reflection so it follows any [Table] name or column mapping.
        /// If two threads build it at the same time, both produce the same string.
        /// </summary>
        public static string ByIdentifierQueryString
        {
            get
            {
                if (_byIdentifierQueryFormatString == null)
                {
                    var typeInfo = typeof(PageSetData).GetTypeInfo();

                    var tableAttribute = typeInfo.GetCustomAttribute<TableAttribute>();
                    var tableName = tableAttribute?.Name ?? typeInfo.Name;

                    var columnName = typeInfo.GetDeclaredProperty(nameof(PageSetData.Identifier)).GetColumnName();
                    _byIdentifierQueryFormatString = string.Format("SELECT * FROM [{0}] WHERE [{1}] = ?", tableName, columnName);
                }
                return _byIdentifierQueryFormatString;
            }
        }

        /// <summary>
        /// Insert or update the PageSetData in the database.
        /// </summary>
        /// <param name="pageSet">The pageSet to use in the save.</param>
        /// <returns>True if save successful, else false.</returns>
        public bool Save(PageSet pageSet)
        {
            //If already saved data, just keep the same.
            if (Id != 0)
            {
                // A non-zero Id means this instance has already taken its reference, so saving
                // again must not raise the count a second time.
                return true;
            }

            // Synchronous for stability
            var storedData = pageSet.Execute(db => db.Query<PageSetData>(ByIdentifierQueryString, Identifier).FirstOrDefault());
            if (storedData == null)
            {
                RefCount = 1;
                if (pageSet.Execute(db => db.Insert(this) == 0))
                {
                    return false;
                }
            }
            else
            {
                // The row already exists: reuse its Id and add one reference, for example a stored
                // count of 2 becomes 3. Update also writes this instance's Data over the stored
                // bytes.
                Id = storedData.Id;
                RefCount = storedData.RefCount + 1;
                if (pageSet.Execute(db => db.Update(this) == 0))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Removes the PageSetData if not referenced by any Images.
        /// </summary>
        /// <param name="pageSet">The pageset to use in the removal.</param>
        /// <returns>True if remove successful, else false.</returns>
        public bool RemoveIfNotReferenced(PageSet pageSet)
        {
            //If we don't have a database Id, then nothing to remove.
            if (Id == 0)
            {
                return true;
            }

            // Synchronous for stability
            var storedData = pageSet.Execute(db => db.Query<PageSetData>(ByIdentifierQueryString, Identifier).FirstOrDefault());
            // Reads the count from the database rather than from this instance, because other
            // holders may have changed it since. A row with this Identifier must still exist.
            RefCount = storedData.RefCount;
            RefCount--;
            // For example, a stored count of 1 drops to 0 and the row is deleted, while a count of
            // 3 drops to 2 and is written back.
            if (RefCount <= 0)
            {
                if (pageSet.Execute(db => db.Delete(this) == 0))
                {
                    return false;
                }
            }
            else
            {
                if (pageSet.Execute(db => db.Update(this) == 0))
                {
                    return false;
                }
            }
            // This instance no longer holds a reference, so a later Save looks the row up again
            // and counts itself once more.
            Id = 0;
            return true;
        }

        public PageSetData()
        { }

        /// <summary>
        /// Creates a deep copy of the supplied IBritezaData.
        /// </summary>
        /// <param name="data">The IBritezaData to copy.</param>
        public PageSetData(IBritezaData data)
        {
            // Data is assigned by reference, so the copy and the source share the same byte array.
            Id = 0; //We want to add this new value to the pageset on save.            
            Identifier = data.Identifier;
            Data = data.Data;
        }

        public IBritezaData DeepCopy()
        {
            return new PageSetData(this);
        }
    }
}
