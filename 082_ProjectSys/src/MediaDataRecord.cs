// Stand-in for a project's embedded media record, in this build's own project file form (the real layout is not in the first commit).
using DataManager;

namespace ProjectSys
{
    /// <summary>
    /// A media item (image, sound, video) a project embeds: the media's file name, with its data
    /// in the first stream. The store keeps the record under its own object type ID, and the media
    /// name in the second stream (the plain form chosen here: the name as one BinaryWriter string).
    /// </summary>
    public class MediaDataRecord : DataRecord
    {
        public const int MediaObjectTypeID = 1040;

        private const int MediaNameStream = 1;

        private string _mediaName;

        public override int ObjectTypeID => MediaObjectTypeID;

        /// <summary>
        /// The media's file name; a record read from the store takes it from its second stream.
        /// </summary>
        public string MediaName
        {
            get
            {
                if (_mediaName == null)
                    GetAltStream(MediaNameStream)?.Load((reader, tag) => { _mediaName = reader.ReadString(); return true; }, null);
                return _mediaName;
            }
            set { _mediaName = value; }
        }

        /// <summary>
        /// Keeps the media's data as the first stream and its name as the second.
        /// </summary>
        public void SetMedia(byte[] data)
        {
            SaveSpecificAltStream(0, (writer, tag) => { writer.Write(data); return true; }, null, RecordCompressionEnum.None);
            SaveSpecificAltStream(MediaNameStream, (writer, tag) => { writer.Write(MediaName ?? string.Empty); return true; }, null, RecordCompressionEnum.None);
        }
    }
}
