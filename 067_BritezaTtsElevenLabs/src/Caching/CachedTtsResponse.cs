using System.Collections.Generic;

namespace Briteza.Tts.ElevenLabs.Caching;

/// <summary>
///     Represents TTS response stored in cache.
/// </summary>
/// <param name="Items">Collection of audio responses.</param>
public sealed record CachedTtsResponse(IReadOnlyCollection<CachedTtsResponseItem> Items);
