/*
 * Returns a per-user anonymous analytics ID stored in the current user's registry hive. A stored
 * non-empty value always wins. Otherwise the seed, or a new GUID when the seed is empty, is
 * written back and returned. Read and write failures are only logged as warnings, so callers
 * always get an ID even when it cannot be persisted.
 */
using System;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Snap.Core.MixPanel;

namespace Snap.Windows.WinUI.Common.MixPanel;

internal sealed class WinUiAnalyticsAnonymousIdProvider : ISharedAnalyticsIdProvider
{
    private const string RegistryPath = @"SOFTWARE\Tobii Peltemex\Analytics";
    private const string AnonymousIdValueName = "AnonymousId";

    private readonly ILogger _logger;

    public WinUiAnalyticsAnonymousIdProvider(ILogger<WinUiAnalyticsAnonymousIdProvider> logger)
    {
        _logger = logger;
    }

    public string GetOrCreate(string seedValue)
    {
        try
        {
            using RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath);
            if (key?.GetValue(AnonymousIdValueName) is string value && !string.IsNullOrEmpty(value))
            {
                return value;
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Exception reading analytics registry key.");
        }

        string newId;
        // Example: with no stored value, seed "abc" is saved and returned; a later call with seed
        // "xyz" still returns "abc" once the write succeeded.
        if (!string.IsNullOrEmpty(seedValue))
        {
            newId = seedValue;
        }
        else
        {
            newId = Guid.NewGuid().ToString();
        }
        try
        {
            using RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath, true);
            if (key != null) key.SetValue(AnonymousIdValueName, newId);
            else _logger.LogWarning("Failed to create analytics registry key — anonymous ID will not persist.");
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Exception writing analytics registry key.");
        }

        return newId;
    }
}
