using System.IO;
using DataManager;

namespace ProjectSys
{
    /// <summary>
    /// One project of a project store, known by its name: a folder of pages and sub-projects.
    /// Its properties are kept in its first stream and its thumbnail (image file data) in the
    /// second; both are written to the file by Save.
    /// </summary>
    public class MpsProject : DataFolder
    {
        public const int ProjectObjectTypeID = 1011;

        private const int PropertiesStream = 0;
        private const int ThumbnailStream = 1;

        private ContentPropertyList _properties;

        public MpsProject()
        {
        }

        public MpsProject(string name) : base(name)
        {
        }

        public override int ObjectTypeID => ProjectObjectTypeID;

        /// <summary>
        /// The project's properties, read from the record on first use.
        /// </summary>
        public ContentPropertyList Properties
        {
            get
            {
                if (_properties == null)
                {
                    _properties = new ContentPropertyList();
                    GetAltStream(PropertiesStream)?.Load((reader, tag) => _properties.Load(reader), null);
                }
                return _properties;
            }
        }

        /// <summary>
        /// Writes the properties to the record and the store to its file; false when the store
        /// cannot be written.
        /// </summary>
        public bool Save()
        {
            if (!SaveSpecificAltStream(PropertiesStream, (writer, tag) => Properties.Save(writer), null, RecordCompressionEnum.None))
                return false;
            return DataManager != null && DataManager.Save();
        }

        /// <summary>
        /// Gives the project the name and writes the store; false when it cannot be written.
        /// </summary>
        public bool Rename(string newName)
        {
            Name = newName;
            return DataManager != null && DataManager.Save();
        }

        /// <summary>
        /// Keeps the image data as the project's thumbnail; Save writes it to the file.
        /// </summary>
        public void SaveThumbnail(byte[] data)
        {
            if (AltStreamCount <= PropertiesStream)
                SaveSpecificAltStream(PropertiesStream, (writer, tag) => Properties.Save(writer), null, RecordCompressionEnum.None);
            SaveSpecificAltStream(ThumbnailStream, (writer, tag) =>
            {
                writer.Write(data);
                return true;
            }, null, RecordCompressionEnum.None);
        }

        /// <summary>
        /// The thumbnail's image data as kept; null when the project has none.
        /// </summary>
        public byte[] LoadThumbnailRaw()
        {
            return HasThumbnail() ? GetAltStream(ThumbnailStream).GetData() : null;
        }

        public bool HasThumbnail()
        {
            return GetAltStream(ThumbnailStream)?.DataLength > 0;
        }

        /// <summary>
        /// Drops the thumbnail; Save writes the change to the file.
        /// </summary>
        public void ClearThumbnail()
        {
            if (AltStreamCount > ThumbnailStream)
                SaveSpecificAltStream(ThumbnailStream, (writer, tag) => true, null, RecordCompressionEnum.None);
        }

        /// <summary>
        /// The first page held directly in the project; null when it holds none.
        /// </summary>
        public MpsPage FirstPage()
        {
            foreach (DataRecord record in this)
            {
                if (record is MpsPage page)
                    return page;
            }
            return null;
        }

        /// <summary>
        /// Sets the project's script variables back to their start values, the persistent ones
        /// too when asked. No script interpreter is part of this build, so the project holds no
        /// variables to reset.
        /// </summary>
        public void ResetAllVariables(bool includePersistent)
        {
        }
    }
}
