using System;

namespace Briteza.Tts
{
    /// <summary>
    /// Describes one voice of one engine. ToString gives a one-line form that the string
    /// constructor reads back: EngineUid|Language|Gender|Age|Quality|Version|Key|DisplayName.
    /// Traits, Tag and the Briteza manifest values are not part of that line.
    /// </summary>
    public class TtsVoiceInfo
    {
        private const char Separator = '|';
        private const int FieldCount = 8;

        public TtsVoiceInfo()
        {
        }

        /// <summary>
        /// Copies every value of other.
        /// </summary>
        public TtsVoiceInfo(TtsVoiceInfo other)
        {
            EngineUid = other.EngineUid;
            Key = other.Key;
            DisplayName = other.DisplayName;
            Language = other.Language;
            Gender = other.Gender;
            Age = other.Age;
            Quality = other.Quality;
            Version = other.Version;
            Tag = other.Tag;
            Traits = other.Traits;
            BritezaId = other.BritezaId;
            BritezaVersion = other.BritezaVersion;
            VariantName = other.VariantName;
            VariantGeneration = other.VariantGeneration;
        }

        /// <summary>
        /// Reads the line ToString writes. Missing fields keep their defaults and enum names that
        /// are not known give Unknown. DisplayName is last, so it may itself contain the separator.
        /// </summary>
        public TtsVoiceInfo(string serialized)
        {
            var fields = (serialized ?? string.Empty).Split(Separator, FieldCount);
            EngineUid = Field(fields, 0);
            Language = Field(fields, 1);
            Gender = ParseEnum(Field(fields, 2), VoiceGender.Unknown);
            Age = ParseEnum(Field(fields, 3), VoiceAge.Unknown);
            Quality = ParseEnum(Field(fields, 4), VoiceQuality.Unknown);
            Version = Field(fields, 5);
            Key = Field(fields, 6);
            DisplayName = Field(fields, 7);
        }

        public string EngineUid { get; set; }

        /// <summary>
        /// The engine's own id of the voice.
        /// </summary>
        public string Key { get; set; }

        public string DisplayName { get; set; }

        public string Language { get; set; }

        public VoiceGender Gender { get; set; }

        public VoiceAge Age { get; set; }

        public VoiceQuality Quality { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Engine-specific data, e.g. the system token id of a native voice.
        /// </summary>
        public object Tag { get; set; }

        public VoiceTraits Traits { get; set; }

        /// <summary>
        /// Id and version from the voice package's Briteza manifest, when it has one.
        /// </summary>
        public string BritezaId { get; set; }

        public string BritezaVersion { get; set; }

        public string VariantName { get; set; }

        public int VariantGeneration { get; set; }

        /// <summary>
        /// The same voice: same engine (case-insensitive), same language (case-insensitive) and same
        /// key; voices without a key compare by display name instead. Version, quality and the other
        /// values may differ.
        /// </summary>
        public bool IsEquivalent(TtsVoiceInfo other)
        {
            if (other is null)
            {
                return false;
            }
            if (!string.Equals(EngineUid, other.EngineUid, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(Language, other.Language, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (string.IsNullOrEmpty(Key) && string.IsNullOrEmpty(other.Key))
            {
                return string.Equals(DisplayName, other.DisplayName, StringComparison.Ordinal);
            }
            return string.Equals(Key, other.Key, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is TtsVoiceInfo other && IsEquivalent(other);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(EngineUid ?? string.Empty);
        }

        public override string ToString()
        {
            return string.Join(Separator, EngineUid, Language, Gender, Age, Quality, Version, Key, DisplayName);
        }

        private static string Field(string[] fields, int index)
        {
            return index < fields.Length && fields[index].Length > 0 ? fields[index] : null;
        }

        private static T ParseEnum<T>(string value, T fallback) where T : struct
        {
            return Enum.TryParse<T>(value, false, out var result) && Enum.IsDefined(typeof(T), result) ? result : fallback;
        }
    }
}
