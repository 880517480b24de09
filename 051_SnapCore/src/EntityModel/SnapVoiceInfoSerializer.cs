using System;
using System.Collections.Generic;
using System.Text;
using Briteza.Tts;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Helper class to manage serializing/deserializing our existing <see cref="TtsVoiceInfo"/> stored in <see cref="PageSetMetaData"/>
    /// </summary>
    internal static class SnapVoiceInfoSerializer
    {
        // NOTE: Briteza.Tts.TtsVoiceInfo is missing a lot of fields we need. Instead of changing the nuget package, serialize extra info as additional lines

        // The string MUST start with a certain prefix (to be safe while parsing, and avoid interfering with other line content)
        private const string SnapPrefix = "Snap.";
        // TtsVoiceInfo has no parsing utilities, so we have to unrelyably construct one from what we know can not be overridden
        public static TtsVoiceInfo Deserialize(string serialized)
        {
            // Expected text is the TtsVoiceInfo line followed by optional prefixed lines, for
            // example the voice line, then "Snap.Traits=4", then "Snap.Key=abc".
            var lines = serialized.Split('\n');
            // The first line is serialized by TtsVoiceInfo and it controls what type to parse
            var voice = new TtsVoiceInfo(lines[0]);
            foreach (var property in ParseSnapProperties(lines))
            {
                // Note that we could use reflection here, but explicit switch is simpler (since we are storing a few structs, not arbitrary objects)
                switch (property.key)
                {
                    case nameof(TtsVoiceInfo.Traits):
                        // An unparsable Traits value leaves Traits as constructed from the first
                        // line.
                        if (int.TryParse(property.value, out var traitsFlags))
                            voice.Traits = (VoiceTraits)traitsFlags;
                        break;
                    // Key is applied only if Traits was already set, so a Traits line must come
                    // before a Key line; Serialize writes them in that order.
                    case nameof(TtsVoiceInfo.Key):
                        // Only add key if voice should have it
                        if (voice.Traits.HasFlag(VoiceTraits.MultipleSpeakers))
                            voice.Key = property.value;
                        break;
                    default:
                        // Ignore all other properties
                        continue;
                }
            }

            return voice;
        }

        public static string Serialize(TtsVoiceInfo voiceInfo)
        {
            // Tts.TtsVoiceInfo is missing a lot of fields we need. Instead of changing the nuget package, serialize extra info as additional lines
            var sb = new StringBuilder(voiceInfo.ToString());
            // None is the default, so it produces no extra line.
            if (voiceInfo.Traits != VoiceTraits.None)
            {
                AppendProperty(sb, nameof(TtsVoiceInfo.Traits), ((int)voiceInfo.Traits).ToString());
            }

            // Note that the key will only be serialized if the voice has it.
            if (voiceInfo.Traits.HasFlag(VoiceTraits.MultipleSpeakers) && !string.IsNullOrEmpty(voiceInfo.Key))
                AppendProperty(sb, nameof(TtsVoiceInfo.Key), voiceInfo.Key);

            return sb.ToString();
        }

        private static void AppendProperty(StringBuilder sb, string name, string value)
        {
            sb.Append('\n').Append(SnapPrefix)
                .Append(name).Append('=')
                .Append(value);
        }

        private static IEnumerable<(string key, string value)> ParseSnapProperties(string[] lines)
        {
            // We skip the first line since that is parsed and controlled externally
            for (int i = 1; i < lines.Length; i++)
            {
                var line = lines[i];
                // Lines without the exact, case-sensitive prefix are skipped, not treated as
                // errors.
                if (!line.StartsWith(SnapPrefix, StringComparison.Ordinal))
                    continue;

                // Split at the first '=', so values may contain '=': "Snap.Key=a=b" gives key
                // "Key" and value "a=b".
                var equalsIndex = line.IndexOf('=');

                // Note that while we could technically add properties that do not have a corresponding "value"
                // We expect that every single line has a value
                if (equalsIndex < 0)
                    continue;

                var key = line.Substring(SnapPrefix.Length, equalsIndex - SnapPrefix.Length);
                var value = line.Substring(equalsIndex + 1);
                yield return (key, value);
            }
        }
    }
}
