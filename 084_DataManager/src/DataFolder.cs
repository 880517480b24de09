using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DataManager
{
    /// <summary>
    /// A record that holds other records, found by name. Enumerating a folder gives its records
    /// in order.
    /// </summary>
    public class DataFolder : DataRecord, IEnumerable<DataRecord>
    {
        /// <summary>
        /// The object type ID of a plain folder.
        /// </summary>
        public const int FolderObjectTypeID = 1010;

        public DataFolder()
        {
        }

        public DataFolder(string name) : base(name)
        {
        }

        public override int ObjectTypeID => FolderObjectTypeID;

        public override bool IsFolder => true;

        public List<DataRecord> Records { get; } = new List<DataRecord>();

        /// <summary>
        /// The records held that are no folders, in order.
        /// </summary>
        public IEnumerable<DataRecord> FileCollection => Records.Where(r => !r.IsFolder);

        public void Add(DataRecord record)
        {
            Records.Add(record);
        }

        /// <summary>
        /// The first record of the name, or null.
        /// </summary>
        public DataRecord GetRecord(string name)
        {
            return Records.Find(r => r.Name == name);
        }

        /// <summary>
        /// The first folder of the name held directly in this one, or null.
        /// </summary>
        public DataFolder GetFolder(string name)
        {
            return Records.Find(r => r is DataFolder && r.Name == name) as DataFolder;
        }

        /// <summary>
        /// Places the record just after the target when forward is set, else just before it (with no
        /// target: last or first), and writes the store. False when the folder does not hold both, or
        /// the store cannot be written.
        /// </summary>
        public bool SetOrderOf(DataRecord record, DataRecord target, bool forward)
        {
            if (!Records.Contains(record) || (target != null && !Records.Contains(target)))
                return false;

            if (record != target)
            {
                Records.Remove(record);
                int index = target == null ? (forward ? Records.Count : 0) : Records.IndexOf(target) + (forward ? 1 : 0);
                Records.Insert(index, record);
            }
            return DataManager != null && DataManager.Save();
        }

        public IEnumerator<DataRecord> GetEnumerator()
        {
            return Records.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
