/*
 * Carries the metadata of one downloadable text-to-speech voice as a data contract, compares two
 * such records by value, and converts one into a TtsVoiceInfo. InstallQueue looks up queued and
 * running installs with Equals, so two separately built instances holding the same values resolve
 * to the same install token.
 */
using System.Runtime.Serialization;
using Briteza.Tts;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// No Name is given on the contract or its members, so data contract serialization reads and
    /// writes each [DataMember] property under its own property name.
    /// </summary>
    [DataContract]
    public class DownloadableTtsVoiceInfo : IDownloadableTtsVoiceInfo
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string PreviewBinaryUrl { get; set; }

        [DataMember]
        public long PreviewBinaryFileSizeInBytes { get; set; }

        [DataMember]
        public long VoiceBinaryFileSizeInBytes { get; set; }

        [DataMember]
        public string VoiceBinaryUrl { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public VoiceAge Age { get; set; }

        [DataMember]
        public string EngineId { get; set; }

        [DataMember]
        public VoiceGender Gender { get; set; }

        [DataMember]
        public string LanguageCode { get; set; }

        [DataMember]
        public string VersionId { get; set; }

        /// <summary>
        /// All twelve data members must match. Strings use ordinary == comparison, so values that
        /// differ only in case are unequal. The is test also accepts subclasses.
        /// </summary>
        public override bool Equals(object other)
        {
            if (!(other is DownloadableTtsVoiceInfo))
            {
                return false;
            }
            DownloadableTtsVoiceInfo otherInfo = other as DownloadableTtsVoiceInfo;
            return this.Id == otherInfo.Id && this.Age == otherInfo.Age && this.EngineId == otherInfo.EngineId
                && this.Gender == otherInfo.Gender && this.LanguageCode == otherInfo.LanguageCode && this.Name == otherInfo.Name
                && this.DisplayName == otherInfo.DisplayName && this.PreviewBinaryUrl == otherInfo.PreviewBinaryUrl
                && this.PreviewBinaryFileSizeInBytes == otherInfo.PreviewBinaryFileSizeInBytes
                && this.VersionId == otherInfo.VersionId && this.VoiceBinaryUrl == otherInfo.VoiceBinaryUrl
                && this.VoiceBinaryFileSizeInBytes == otherInfo.VoiceBinaryFileSizeInBytes;
        }

        /// <summary>
        /// XORs the hashes of the same twelve members that Equals compares, so equal instances
        /// produce equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode() ^ Age.GetHashCode() ^ EngineId.GetHashCode() ^
                Gender.GetHashCode() ^ LanguageCode.GetHashCode() ^ Name.GetHashCode() ^
                DisplayName.GetHashCode() ^ PreviewBinaryUrl.GetHashCode() ^
                PreviewBinaryFileSizeInBytes.GetHashCode() ^ VersionId.GetHashCode() ^
                VoiceBinaryUrl.GetHashCode() ^ VoiceBinaryFileSizeInBytes.GetHashCode();
        }

        /// <summary>
        /// Returns a new TtsVoice object, converting the properties of this DownloadableTtsVoiceInfo to
        /// properties of the new TtsVoice
        /// </summary>
        /// <returns>TtsVoice object with same properties as this DownloadableTtsVoiceInfo</returns>
        public TtsVoiceInfo ToTtsVoiceInfo()
        {
            // Only descriptive fields carry over: Name becomes Key, EngineId becomes EngineUid,
            // LanguageCode becomes Language and VersionId becomes Version. Id, both URLs and both
            // file sizes are dropped.
            return new TtsVoiceInfo()
            {
                DisplayName = this.DisplayName,
                Key = Name,
                EngineUid = EngineId,
                Age = Age,
                Gender = Gender,
                Language = LanguageCode,
                Version = VersionId
            };
        }
    }
}
