using System;
using System.Collections.Generic;
using System.IO;
using DataManager;

namespace ProjectSys
{
    /// <summary>
    /// The media (images, sounds, video) a project embeds or links, looked up by reference name.
    /// Each embedded item is a media record under a reference name that the atoms store; the atoms
    /// that use an item register their reference path.
    /// </summary>
    public class MpsMediaCacheManager
    {
        private readonly Dictionary<string, MediaDataRecord> _records = new Dictionary<string, MediaDataRecord>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, HashSet<string>> _references = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Embeds the file's data in a new media record and returns the record's reference name.
        /// The media is named mediaName, or by the file's own name when mediaName is null.
        /// </summary>
        public string CreateEmbeddedLink(string fileName, string mediaName, EmbeddingLinkCreateOptions options)
        {
            var refName = Guid.NewGuid().ToString("N");
            var record = new MediaDataRecord
            {
                Name = refName,
                RecordID = _records.Count + 1,
                MediaName = mediaName ?? Path.GetFileName(fileName)
            };
            record.AddAltStream(new DataRecord.AltStream(File.ReadAllBytes(fileName), RecordCompressionEnum.None));
            _records[refName] = record;
            return refName;
        }

        /// <summary>
        /// Keeps the image data in a new media record named mediaName and returns the record's
        /// reference name; empty when there is no data.
        /// </summary>
        public string CreateLinkedImage(byte[] imageData, string mediaName)
        {
            if (imageData == null || imageData.Length == 0)
                return string.Empty;

            var refName = Guid.NewGuid().ToString("N");
            var record = new MediaDataRecord
            {
                Name = refName,
                RecordID = _records.Count + 1,
                MediaName = mediaName
            };
            record.AddAltStream(new DataRecord.AltStream(imageData, RecordCompressionEnum.None));
            _records[refName] = record;
            return refName;
        }

        /// <summary>
        /// The media record with the reference name and its media's file name; null and an empty
        /// name when there is none.
        /// </summary>
        public MediaDataRecord GetRecordByRefName(string refName, out string fileName)
        {
            if (!string.IsNullOrEmpty(refName) && _records.TryGetValue(refName, out var record))
            {
                fileName = record.MediaName;
                return record;
            }

            fileName = string.Empty;
            return null;
        }

        /// <summary>
        /// The file name the media with the reference name is stored under; empty when the name
        /// names no embedded media.
        /// </summary>
        public string GetEmbeddedFileName(string refName)
        {
            GetRecordByRefName(refName, out var fileName);
            return fileName;
        }

        /// <summary>
        /// The unpacked data of the media stored under the file name; null when there is none.
        /// </summary>
        public byte[] GetMediaData(string fileName)
        {
            foreach (var record in _records.Values)
            {
                if (record.MediaName == fileName && record.AltStreamCount > 0)
                {
                    byte[] data = null;
                    record.GetAltStream(0).Load((reader, _) => { data = reader.ReadBytes((int)reader.BaseStream.Length); return true; }, null);
                    return data;
                }
            }

            return null;
        }

        /// <summary>
        /// Records that the item at refPath uses the media with the reference name.
        /// </summary>
        public void AddReference(string refName, string refPath)
        {
            if (!_references.TryGetValue(refName, out var paths))
            {
                paths = new HashSet<string>();
                _references[refName] = paths;
            }

            paths.Add(refPath);
        }
    }
}
