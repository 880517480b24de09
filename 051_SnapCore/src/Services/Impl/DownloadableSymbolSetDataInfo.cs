using System;
using System.IO;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// DataContract class for the downloadable symbol set info.
    /// </summary>
    [DataContract]
    public class DownloadableSymbolSetDataInfo : IDownloadableItemInfo
    {
        /// <summary>
        /// User friendly display name. Only used by UX, should not be used as an identifier.
        /// </summary>
        public string DisplayName { get; set; } = "";

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            DisplayName = "";
        }
        /// <summary>
        /// Sym file name suggested by the server.
        /// </summary>
        [DataMember]
        public string FileName { get; set; }
        /// <summary>
        /// Type of symbol set data(keyboard, wordPack, dictionary, language model)
        /// </summary>
        [DataMember]
        public SymbolSetDataType DataType { get; set; }
        /// <summary>
        /// Version of the symbol set (usually SNAP version).
        /// Example string would be "SNAP-3.3.1-0"
        /// </summary>
        [DataMember]
        public string Version { get; set; }
        /// <summary>
        /// File size, in bytes, of the symbol set.
        /// </summary>
        [DataMember]
        public long BinaryFileSizeInBytes { get; set; }
        /// <summary>
        /// A link that can be used to download the symbol set.
        /// </summary>
        private string _binaryUrl;
        [DataMember]
        public string BinaryUrl
        {
            get => _binaryUrl;
            // Trimming makes URLs that differ only by surrounding whitespace compare equal. Null
            // stays null.
            set => _binaryUrl = value?.Trim();
        }

        /// <summary>
        /// overriden version of Object.Equals()
        /// </summary>
        /// <param name="other">other DownloadableSymbolSetDataInfo</param>
        /// <returns></returns>
        public override bool Equals(object other)
        {
            // DataType is not compared, so entries that differ only in DataType are equal.
            // DisplayName is not a data member and stays empty after deserialization unless it is
            // set afterwards.
            if (!(other is DownloadableSymbolSetDataInfo))
            {
                return false;
            }
            DownloadableSymbolSetDataInfo otherInfo = other as DownloadableSymbolSetDataInfo;
            return this.Version == otherInfo.Version
                   && this.DisplayName == otherInfo.DisplayName 
                   && this.FileName == otherInfo.FileName 
                   && this.BinaryFileSizeInBytes == otherInfo.BinaryFileSizeInBytes
                   && this.BinaryUrl == otherInfo.BinaryUrl;
        }
        
        /// <summary>
        /// overriden version of Object.GetHashCode()
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hashes the same fields that Equals compares, so equal objects hash equal. FileName,
            // Version and BinaryUrl must be non-null, because each is dereferenced here.
            return Version.GetHashCode() ^ DisplayName.GetHashCode() ^ FileName.GetHashCode() ^
                   BinaryFileSizeInBytes.GetHashCode() ^ BinaryUrl.GetHashCode();
        }
    }
}
