using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ProjectSys
{
    /// <summary>
    /// The media (images, sounds, video) a project embeds or links, looked up by reference name.
    /// Each embedded item is a media record under a reference name that the atoms store; the atoms
    /// that use an item register their reference path. The media records lie in the root project of
    /// the manager's open store, so Save writes them and Open finds them again; while no store is
    /// open they are kept here only.
    /// </summary>
    public class MpsMediaCacheManager
    {
        private readonly MpsManager _manager;
        private readonly Dictionary<string, MediaDataRecord> _records = new Dictionary<string, MediaDataRecord>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, HashSet<string>> _references = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        public MpsMediaCacheManager(MpsManager manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// The media records of the open store's root project, or those kept here while none is open.
        /// </summary>
        private IEnumerable<MediaDataRecord> Records => _manager?.RootProject != null ? _manager.RootProject.OfType<MediaDataRecord>() : _records.Values;

        /// <summary>
        /// Embeds the file's data in a new media record and returns the record's reference name.
        /// The media is named mediaName, or by the file's own name when mediaName is null.
        /// </summary>
        public string CreateEmbeddedLink(string fileName, string mediaName, EmbeddingLinkCreateOptions options)
        {
            return Add(mediaName ?? Path.GetFileName(fileName), File.ReadAllBytes(fileName));
        }

        /// <summary>
        /// Keeps the image data in a new media record named mediaName and returns the record's
        /// reference name; empty when there is no data.
        /// </summary>
        public string CreateLinkedImage(byte[] imageData, string mediaName)
        {
            if (imageData == null || imageData.Length == 0)
                return string.Empty;

            return Add(mediaName, imageData);
        }

        /// <summary>
        /// The media record with the reference name and its media's file name; null and an empty
        /// name when there is none.
        /// </summary>
        public MediaDataRecord GetRecordByRefName(string refName, out string fileName)
        {
            var record = string.IsNullOrEmpty(refName) ? null : Records.FirstOrDefault(r => string.Equals(r.Name, refName, StringComparison.OrdinalIgnoreCase));
            if (record != null)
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
            foreach (var record in Records)
            {
                if (record.MediaName == fileName && record.AltStreamCount > 0)
                    return record.GetAltStream(0).GetData();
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

        /// <summary>
        /// Makes a media record of the name and data under a new reference name, puts it in the
        /// open store's root project (which assigns its record ID), or keeps it here while no store
        /// is open, and returns the reference name.
        /// </summary>
        private string Add(string mediaName, byte[] data)
        {
            var record = new MediaDataRecord
            {
                Name = Guid.NewGuid().ToString("N"),
                MediaName = mediaName
            };
            if (_manager?.RootProject != null)
                _manager.AddRecord(_manager.RootProject, record);
            else
            {
                record.RecordID = _records.Count + 1;
                _records[record.Name] = record;
            }
            record.SetMedia(data);
            return record.Name;
        }
    }
}
