using System;
using Briteza.Tts;

namespace Snap.Core.EntityModel.PronunciationExceptions
{
    /// <summary>
    /// Used to identify a group of pronunciation exceptions contained by a PronunciationExceptionGroup object.
    /// </summary>
    /// <remarks>
    /// Used by the SymbolMaker Pronunciations exceptions editor control.
    /// VoiceName here is called 'Name' in BritezaVoiceObject - I reused instead of creating a new object.
    /// </remarks>
    public class PronunciationGroup
    {
        /// <summary>
        /// The voice's DisplayName becomes Name.
        /// </summary>
        public PronunciationGroup(TtsVoiceInfo voiceInfo, string osName) : this(voiceInfo.EngineUid, voiceInfo.DisplayName, osName, voiceInfo.Language) { }

        public PronunciationGroup(string engineUid, string name, string osName, string language)
        {
            EngineUid = engineUid;
            Name = name;
            OsName = osName;
            Language = language;
        }

        /// <summary>
        /// Parameterless constructor used when the group is materialised from a query.
        /// </summary>
        public PronunciationGroup()
        {
        }

        /// <summary>
        /// Get the unique id of the uploader that uploaded the exceptions.
        /// </summary>
        public string EngineUid { get; private set; }

        /// <summary>
        /// Get the voice name associated with this exception.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// OsName and Language, like EngineUid and Name, must keep these names. The DISTINCT query
        /// in PronunciationExceptionCollection maps its column aliases onto them.
        /// </summary>
        public string OsName { get; private set; }
        public string Language { get; private set; }

        /// <summary>
        /// A voice matches on engine uid (ordinal, case-insensitive) and name (current culture,
        /// case-insensitive). A null or empty Language matches any voice language. OsName is not
        /// compared, so the caller must already have filtered by operating system.
        /// </summary>
        public bool IncludesVoice(TtsVoiceInfo voice)
        {
            return string.Equals(EngineUid, voice.EngineUid, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(Name, voice.DisplayName, StringComparison.CurrentCultureIgnoreCase) &&
                   (string.IsNullOrEmpty(Language) || string.Equals(Language, voice.Language, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Unlike IncludesVoice, equality also requires OsName to match and treats an empty
        /// Language as a distinct value.
        /// </summary>
        public override bool Equals(object otherObject)
        {
            if (!(otherObject is PronunciationGroup))
                return false;
            PronunciationGroup other = (PronunciationGroup)otherObject;
            return string.Equals(EngineUid, other.EngineUid, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(Name, other.Name, StringComparison.CurrentCultureIgnoreCase) &&
                   string.Equals(OsName, other.OsName, StringComparison.CurrentCultureIgnoreCase) &&
                   string.Equals(Language, other.Language, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(EngineUid, StringComparer.OrdinalIgnoreCase);
            hash.Add(Name, StringComparer.CurrentCultureIgnoreCase);
            hash.Add(OsName, StringComparer.CurrentCultureIgnoreCase);
            hash.Add(Language, StringComparer.OrdinalIgnoreCase);
            return hash.ToHashCode();
        }
    }
}
