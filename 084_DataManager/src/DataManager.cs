namespace DataManager
{
    /// <summary>
    /// A store of records. Subclasses make the record classes of their own object type IDs.
    /// </summary>
    public class DataManager
    {
        /// <summary>
        /// The record for an object type ID; IDs the store does not know give a plain record.
        /// </summary>
        protected virtual DataRecord CreateRecord(int objectType)
        {
            return new DataRecord();
        }
    }
}
