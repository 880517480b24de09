using System;
using System.Threading;
using System.Threading.Tasks;

namespace Briteza.Tts.ElevenLabs.Caching;

/// <summary>
///     Provides caching for synthesized speech data.
///     Implementations manage cache expiration.
/// </summary>
public interface ISpeechCache : IDisposable
{
    /// <summary>
    ///     Retrieves cached TTS response data for the specified cache key.
    /// </summary>
    /// <param name="key">Unique cache key for the response.</param>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    /// <returns>Cached TTS response if found and not expired, otherwise <c>null</c>.</returns>
    Task<CachedTtsResponse?> GetAsync(string key, CancellationToken cancellationToken = default);

    /// <summary>
    ///     Stores TTS response data in the cache with automatic expiration handling.
    /// </summary>
    /// <param name="key">Unique cache key for the response.</param>
    /// <param name="value">TTS response data to cache.</param>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    /// <returns>A task that represents the asynchronous cache operation.</returns>
    Task SetAsync(string key, CachedTtsResponse value, CancellationToken cancellationToken = default);

    /// <summary>
    ///     Clears all cached items from this cache instance.
    /// </summary>
    void Clear();
}
