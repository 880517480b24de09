namespace ProjectSys
{
    /// <summary>
    /// A media item (image, sound, video) a project embeds: the media's file name, with its data
    /// in the first stream.
    /// </summary>
    public class MediaDataRecord : DataManager.DataRecord
    {
        public string MediaName { get; set; }
    }
}
