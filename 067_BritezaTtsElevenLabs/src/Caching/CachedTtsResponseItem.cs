namespace Briteza.Tts.ElevenLabs.Caching;

/// <summary>
///     Represents a single audio response stored in cache.
/// </summary>
/// <param name="Audio">Base64 encoded audio data.</param>
/// <param name="AlignmentInfo">Alignment information for the audio.</param>
public sealed record CachedTtsResponseItem(string Audio, CachedAlignmentInfo AlignmentInfo);
