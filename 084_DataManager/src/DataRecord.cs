namespace DataManager
{
    /// <summary>
    /// One named record of a data manager's store. Each record class reports its own
    /// ObjectTypeID, by which the manager re-creates it.
    /// </summary>
    public class DataRecord
    {
        public DataRecord()
        {
        }

        public DataRecord(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public int RecordID { get; set; }

        public virtual int ObjectTypeID => 0;

        /// <summary>
        /// Takes over the source's name. A clone (bCopy false) also takes its RecordID; a copy
        /// keeps its own.
        /// </summary>
        public virtual bool CopyOrClone(DataRecord srcRecord, bool bCopy)
        {
            Name = srcRecord.Name;
            if (!bCopy)
                RecordID = srcRecord.RecordID;
            return true;
        }
    }
}
