using JetBrains.Annotations;

namespace Briteza.Tts.ElevenLabs;

/// <summary>
///     Provides extension point for user implemented normalization of spoken text.
///     Presents no-op implementation by default and offered for convenience.
/// </summary>
[PublicAPI]
public interface IElevenLabsSpeechTextNormalizer
{
    /// <summary>
    ///     Normalizes specified text for a spoken synthesis.
    /// </summary>
    /// <param name="text">Raw text to normalize.</param>
    /// <returns>Normalized text ready for synthesis by a TTS engine.</returns>
    string Normalize(string text);
}
