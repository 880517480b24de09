using System;
using Briteza.Tts;

namespace Snap.Core.Tts
{
    /// <summary>
    /// Extension methods for converting between the <see cref="TtsVoiceInfo.EngineUid"/>
    /// value known to this library and the values observed in the Welderia MOV voice management system.
    /// </summary>
    public static class WelderiaMovHelper
    {
        public static bool IsWelderiaMov(this TtsVoiceInfo voiceInfo)
        {
            // The comparison is ordinal and case-sensitive, so a lowercase form of the same Uid
            // does not match. A null EngineUid throws here, while IsWelderiaMovEngine returns false
            // for null.
            return voiceInfo.EngineUid.Equals("5CB8F477-2A91-4FBF-92E3-D59C4AD7CE42", StringComparison.Ordinal);
        }

        public static bool IsWelderiaMovEngine(string engineUid)
        {
            return string.Equals(engineUid, "5CB8F477-2A91-4FBF-92E3-D59C4AD7CE42", StringComparison.Ordinal);
        }

        /// <summary>
        /// Normalize an welderia mov voice name to produce the matching voice name for a regular welderia voice
        /// </summary>
        public static string NormalizeVoiceName(string voiceName)
        {
            if (string.IsNullOrEmpty(voiceName))
            {
                return voiceName;
            }

            // At most one suffix is removed, compared case-insensitively. For example, "Name-MOV5"
            // becomes "Name" and "Name-m2" becomes "Name".
            foreach (var suffix in MovVoiceNameSuffixes)
            {
                if (voiceName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    return voiceName.Substring(0, voiceName.Length - suffix.Length);
                }
            }

            return voiceName;
        }

        private static readonly string[] MovVoiceNameSuffixes = new[] { "-m5", "-mov5", "-m2", "-mov2" };
    }
}
