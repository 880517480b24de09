/*
 * Adapts a VoiceAccountData record to IDownloadableTtsVoiceInfo so that InstallQueue can queue it.
 * Every property reads Source on each access, and Age and Gender are parsed again from its strings
 * every time they are read.
 */
using System;
using Snap.Core.Tts;
using Briteza.Tts;

namespace Snap.Core.Services.Impl
{
    public class DownloadableVoiceAccountInfo : IDownloadableTtsVoiceInfo
    {
        public DownloadableVoiceAccountInfo(VoiceAccountData data)
        {
            Source = data;
        }

        public VoiceAccountData Source { get; }

        public string DisplayName => Source.DisplayName;

        public string EngineId => Source.EngineId;

        public string LanguageCode => Source.Locale;

        public string VersionId => Source.VoiceVersion;

        public VoiceAge Age
        {
            get
            {
                // Parsing ignores case, so strings that differ only in case give the same member.
                // A null or unmatched string falls through to Unknown.
                if (Enum.TryParse(Source.Age, true, out VoiceAge age))
                {
                    return age;
                }

                return VoiceAge.Unknown;
            }
        }

        public VoiceGender Gender
        {
            get
            {
                if (Enum.TryParse(Source.Gender, true, out VoiceGender gender))
                {
                    return gender;
                }

                return VoiceGender.Unknown;
            }
        }

        /// <summary>
        /// Compares display name, engine and language ordinally, plus the parsed Age and Gender.
        /// VersionId and Source are not compared, so two accounts that differ only in voice version
        /// count as equal and are treated as one install by InstallQueue while either is queued or
        /// running.
        /// </summary>
        public override bool Equals(object other)
        {
            if (!(other is DownloadableVoiceAccountInfo otherInfo))
            {
                return false;
            }
            if (!string.Equals(DisplayName, otherInfo.DisplayName, StringComparison.Ordinal))
            {
                return false;
            }
            if (!string.Equals(EngineId, otherInfo.EngineId, StringComparison.Ordinal))
            {
                return false;
            }
            if (!string.Equals(LanguageCode, otherInfo.LanguageCode, StringComparison.Ordinal))
            {
                return false;
            }
            if(Age != otherInfo.Age)
            {
                return false;
            }
            if (Gender != otherInfo.Gender)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hashes the same five values that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return DisplayName.GetHashCode() ^ EngineId.GetHashCode() ^ LanguageCode.GetHashCode() 
                ^ Age.GetHashCode() ^ Gender.GetHashCode();
        }
    }
}
