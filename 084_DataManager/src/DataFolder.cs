using System.Collections.Generic;

namespace DataManager
{
    /// <summary>
    /// A record that holds other records, found by name.
    /// </summary>
    public class DataFolder : DataRecord
    {
        public DataFolder()
        {
        }

        public DataFolder(string name) : base(name)
        {
        }

        public List<DataRecord> Records { get; } = new List<DataRecord>();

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
    }
}
