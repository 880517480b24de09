namespace Briteza.Tts.ElevenLabs.Caching;

/// <summary>
///     Represents alignment information stored in cache.
/// </summary>
/// <param name="Characters">Individual characters aligned to audio.</param>
/// <param name="CharacterStartTimesSeconds">Start timestamps for each character in seconds.</param>
/// <param name="CharacterEndTimesSeconds">End timestamps for each character in seconds.</param>
public sealed record CachedAlignmentInfo(
    char[] Characters,
    double[] CharacterStartTimesSeconds,
    double[] CharacterEndTimesSeconds);
