using System.Text.RegularExpressions;

namespace Briteza.Tts.MicrosoftNeural;

public static class MicrosoftNeuralVoiceNameParser
{
    private static readonly Regex VoiceRegex = new(@".*\((?<locale>.+-.+), (?<name>.*)Neural\)",
        RegexOptions.Compiled);

    /// <summary>
    /// Example: "Voice (en-US, SampleNeural)" gives name "Sample" and locale "en-US". Input that
    /// does not match gives two empty strings.
    /// </summary>
    public static (string name, string locale) Parse(string voiceName)
    {
        var match = VoiceRegex.Match(voiceName);

        var name = match.Groups["name"].Value;
        var locale = match.Groups["locale"].Value;

        return (name, locale);
    }
}
