using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Briteza.Tts.ElevenLabs.Caching;

/// <summary>
///     In-memory caching implementation for TTS responses with automatic expiration.
///     Stores and retrieves synthesized speech data to reduce API calls and improve response times.
/// </summary>
/// <remarks>
///     This cache implementation uses ConcurrentDictionary and includes:
///     <list type="bullet">
///         <item>Automatic expiration of cached items with configurable TTL</item>
///         <item>Thread-safe operations</item>
///         <item>Periodic cleanup of expired entries</item>
///     </list>
/// </remarks>
public sealed class InMemorySpeechCache : ISpeechCache
{
    private readonly Timer _cleanupTimer;
    private readonly ConcurrentDictionary<string, CacheEntry> _cache = new();

    private readonly TimeSpan _defaultCacheExpiry;

    /// <summary>
    ///     Initializes a new instance of the <see cref="InMemorySpeechCache" /> class.
    /// </summary>
    /// <param name="defaultCacheExpiry">
    ///     Default expiry time for cached items. If null, defaults to 5 minutes.
    /// </param>
    public InMemorySpeechCache(TimeSpan? defaultCacheExpiry = null)
    {
        // A zero expiry makes every entry read as expired at once, because expiry is checked with
        // <=.
        _defaultCacheExpiry = defaultCacheExpiry ?? TimeSpan.FromMinutes(5);

        // Set up periodic cleanup of expired entries to prevent memory bloat
        _cleanupTimer = new Timer(CleanupExpiredEntries, null,
            TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5));
    }

    /// <inheritdoc />
    public Task<CachedTtsResponse?> GetAsync(string key, CancellationToken cancellationToken = default)
    {
        if (!_cache.TryGetValue(key, out var entry))
        {
            return Task.FromResult<CachedTtsResponse?>(null);
        }

        if (entry.IsExpired)
        {
            // Expired entries are also dropped on read, so a stale hit is never returned while the
            // timer sweep is pending.
            _cache.TryRemove(key, out _);
            return Task.FromResult<CachedTtsResponse?>(null);
        }

        // Cast back to CachedTtsResponse and return the cached reference directly
        return Task.FromResult(entry.Value as CachedTtsResponse);
    }

    /// <inheritdoc />
    public Task SetAsync(string key, CachedTtsResponse value, CancellationToken cancellationToken = default)
    {
        // Expiry is fixed when the entry is stored. Setting the same key again replaces the entry
        // and restarts the full period.
        var entry = new CacheEntry(value, DateTimeOffset.UtcNow.Add(_defaultCacheExpiry));
        _cache[key] = entry;

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public void Clear()
    {
        _cache.Clear();
    }

    /// <summary>
    ///     Disposes the cache and stops the cleanup timer.
    /// </summary>
    public void Dispose()
    {
        _cleanupTimer.Dispose();
        _cache.Clear();
    }

    /// <summary>
    ///     Timer callback to clean up expired cache entries and prevent memory leaks.
    /// </summary>
    /// <param name="state">Timer callback state (unused).</param>
    private void CleanupExpiredEntries(object? state)
    {
        var now = DateTimeOffset.UtcNow;
        foreach (var kvp in _cache)
        {
            if (kvp.Value.ExpiresAt.HasValue && kvp.Value.ExpiresAt.Value <= now)
            {
                _cache.TryRemove(kvp.Key, out _);
            }
        }
    }

    /// <summary>
    ///     Represents a cached item with optional expiry time.
    /// </summary>
    private sealed class CacheEntry
    {
        public CacheEntry(object value, DateTimeOffset? expiresAt)
        {
            Value = value;
            ExpiresAt = expiresAt;
        }

        public object Value { get; }

        /// <summary>
        /// Only SetAsync creates entries, and it always sets this, so the null case never occurs
        /// here.
        /// </summary>
        public DateTimeOffset? ExpiresAt { get; }

        public bool IsExpired => ExpiresAt.HasValue && ExpiresAt.Value <= DateTimeOffset.UtcNow;
    }
}
