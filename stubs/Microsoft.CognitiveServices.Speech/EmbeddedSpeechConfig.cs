// Plain stand-in for the Microsoft.CognitiveServices.Speech client (not served here): no network, produces no audio.
using System.Collections.Generic;

namespace Microsoft.CognitiveServices.Speech
{
    /// <summary>
    /// Keeps the voice folders, the output format and the chosen voice.
    /// </summary>
    public sealed class EmbeddedSpeechConfig
    {
        private EmbeddedSpeechConfig(IReadOnlyList<string> paths)
        {
            Paths = paths;
        }

        public IReadOnlyList<string> Paths { get; }

        public SpeechSynthesisOutputFormat OutputFormat { get; private set; }

        public string VoiceName { get; private set; }

        public static EmbeddedSpeechConfig FromPaths(params string[] paths)
        {
            return new EmbeddedSpeechConfig(paths ?? new string[0]);
        }

        public void SetSpeechSynthesisOutputFormat(SpeechSynthesisOutputFormat format)
        {
            OutputFormat = format;
        }

        public void SetSpeechSynthesisVoice(string name, string key)
        {
            VoiceName = name;
        }
    }
}
