namespace DataManager
{
    /// <summary>
    /// How a record's data stream is stored: as written, or packed with SharpZipLib's deflater.
    /// </summary>
    public enum RecordCompressionEnum
    {
        None,
        ZipLib
    }
}
