namespace Briteza.Tts.ElevenLabs;

/// <summary>
/// Provides extension methods for <see cref="ElevenLabsApiScopes" />.
/// </summary>
public static class ElevenLabsApiScopesExtensions
{
    /// <summary>
    /// Check API key scopes are sufficient for TTS.
    /// </summary>
    /// <param name="scopes">The scopes to check.</param>
    /// <returns>True if the API key has sufficient permissions for TTS, otherwise false.</returns>
    public static bool IsValidForTts(this ElevenLabsApiScopes scopes)
    {
        // Masking with the three flags and then comparing means all three must be present; any
        // extra scopes are ignored. User|Voices alone gives false.
        return (scopes & (ElevenLabsApiScopes.User | ElevenLabsApiScopes.Voices | ElevenLabsApiScopes.TextToSpeech)) switch
        {
            (ElevenLabsApiScopes.User | ElevenLabsApiScopes.Voices | ElevenLabsApiScopes.TextToSpeech) => true,
            _ => false,
        };
    }
}
