using System;
using System.IO;
using System.Runtime.Serialization;
using Snap.Core.Locale;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// A DataContract class representing Symbol Set downloadable metadata, mostly used for
    /// the 'available symbol set's JSON payload.
    /// </summary>
    [DataContract]
    public class DownloadableSymbolSetInfo : IDownloadableItemInfo, ILocalizable
    {
        /// <summary>
        /// Constant Guid, identifying the symbol set.
        /// </summary>
        [DataMember]
        public Guid Guid { get; set; }
        /// <summary>
        /// The actual name of the symbol set, as shown on web site/not localized.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }
        /// <summary>
        /// Sym file name suggested by the server.
        /// </summary>
        [DataMember]
        public string FileName { get; set; }
        /// <summary>
        /// Version of the symbol set (usually SNAP version).
        /// </summary>
        [DataMember]
        public string Version { get; set; }
        /// <summary>
        /// The actual description of the symbol set, as shown on the web site/not localized.
        /// </summary>
        [DataMember]
        public string Description { get; set; }
        /// <summary>
        /// The key that would retrieve the localized version of Description from resource files.
        /// </summary>
        [DataMember]
        private string DescriptionKey { get; set; }
        /// <summary>
        /// The key that would retrieve the localized version of DisplayName from resource files.
        /// </summary>
        [DataMember]
        private string DisplayNameKey { get; set; }
        /// <summary>
        /// File size, in bytes, of the symbol set.
        /// </summary>
        [DataMember]
        public long SymbolSetBinaryFileSizeInBytes { get; set; }
        /// <summary>
        /// A link that can be used to download the symbol set.
        /// </summary>
        private string _symbolSetBinaryUrl;
        [DataMember]
        public string SymbolSetBinaryUrl
        {
            get => _symbolSetBinaryUrl;
            // Trimmed so that whitespace around the URL does not affect equality. Null stays null.
            set => _symbolSetBinaryUrl = value?.Trim();
        }

        /// <summary>
        /// Localizes the Description and DisplayName if the keys for them
        /// are non-empty
        /// </summary>
        public void Localize()
        {
            // Overwrites DisplayName and Description in place, and a null lookup keeps the server
            // text. The private key members are still filled by the DataContract serializer.
            // Because Equals and GetHashCode include both texts, localizing one copy and not
            // another makes them unequal. Localizing an object while it sits in a hash set, or
            // while InstallQueue matches it, changes its identity.
            if (!string.IsNullOrEmpty(DisplayNameKey))
            {
                DisplayName = Localizer.Instance.Localize(DisplayNameKey, Localizer.Instance.CurrentLocale) ?? DisplayName;
            }
            if (!string.IsNullOrEmpty(DescriptionKey))
            {
                Description = Localizer.Instance.Localize(DescriptionKey, Localizer.Instance.CurrentLocale) ?? Description;
            }
        }

        /// <summary>
        /// overriden version of Object.Equals()
        /// </summary>
        /// <param name="other">other DownloadableSymbolSetInfo</param>
        /// <returns></returns>
        public override bool Equals(object other)
        {
            if (!(other is DownloadableSymbolSetInfo))
            {
                return false;
            }
            DownloadableSymbolSetInfo otherInfo = other as DownloadableSymbolSetInfo;
            // The localization keys are excluded. Two entries with the same Guid but a different
            // Version or text count as different items.
            return this.Guid == otherInfo.Guid && this.Version == otherInfo.Version
                   && this.Description == otherInfo.Description && this.DisplayName == otherInfo.DisplayName 
                   && this.FileName == otherInfo.FileName 
                   && this.SymbolSetBinaryFileSizeInBytes == otherInfo.SymbolSetBinaryFileSizeInBytes
                   && this.SymbolSetBinaryUrl == otherInfo.SymbolSetBinaryUrl;
        }
        
        /// <summary>
        /// overriden version of Object.GetHashCode()
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Guid, Version, Description, DisplayName, FileName and SymbolSetBinaryUrl must be
            // non-null, because each is dereferenced.
            return Guid.GetHashCode() ^ Version.GetHashCode() 
                   ^ Description.GetHashCode() ^ DisplayName.GetHashCode() ^ FileName.GetHashCode() ^
                   SymbolSetBinaryFileSizeInBytes.GetHashCode() ^ SymbolSetBinaryUrl.GetHashCode();
        }
    }
}
