/*
 * Provides the analytics identity: a per-install ID kept in an analytics.id file in the user data
 * folder, a shared ID from ISharedAnalyticsIdProvider, and the app ID as AppType. Both ID
 * properties are set up on first access through EnsureInitialized. If that throws, the failure is
 * logged and the next access tries again.
 */
using System;
using System.IO;
using Microsoft.Extensions.Logging;
using Snap.Core.IO;
using Snap.Core.Services;

namespace Snap.Core.MixPanel
{
    internal sealed class MixPanelPlatformInfoProvider : IMixPanelPlatformInfoProvider
    {
        private readonly ILogger _logger;
        private readonly IFileStore _fileStore;
        private readonly ISharedAnalyticsIdProvider _sharedAnalyticsIdProvider;
        private readonly string _analyticsIdFilePath;

        private string _analyticsId;
        private string _sharedAnalyticsId;
        /// <summary>
        /// Set only after a full successful initialization, including the file write.
        /// </summary>
        private bool _initialized;

        public MixPanelPlatformInfoProvider(ILogger<MixPanelPlatformInfoProvider> logger, IFileStore fileStore, IAppPaths appPaths, ISharedAnalyticsIdProvider sharedAnalyticsIdProvider, IAppInfoProvider appInfoProvider)
        {
            _logger = logger;
            _fileStore = fileStore;
            _sharedAnalyticsIdProvider = sharedAnalyticsIdProvider;
            _analyticsIdFilePath = Path.Combine(appPaths.UserDataDir, "analytics.id");
            AppType = appInfoProvider.AppId;
        }

        public string AnalyticsId
        {
            get
            {
                EnsureInitialized();
                return _analyticsId;
            }
        }

        /// <summary>
        /// Anonymous, non-PII identifier shared only among applications owned by the same entity
        /// (or only by a group of selected entities) and made available to all of them, so
        /// it can be used to perform cross-application analytics while respecting privacy.
        /// </summary>
        public string SharedAnalyticsId
        {
            get
            {
                EnsureInitialized();
                return _sharedAnalyticsId;
            }
        }

        public string AppType { get; }

        private void EnsureInitialized()
        {
            if (_initialized)
            {
                return;
            }

            try
            {
                // An existing non-empty ID is kept, and the shared ID is looked up seeded with it;
                // if the provider fails, the shared ID stays null.
                if (_fileStore.TryReadTextFile(_analyticsIdFilePath, out var analyticsId) && !string.IsNullOrEmpty(analyticsId))
                {
                    _analyticsId = analyticsId;
                    _sharedAnalyticsId = TryGetOrCreateSharedAnalyticsId(_analyticsId);
                }
                else
                {
                    // A fresh GUID seeds the shared store. A returned canonical ID replaces it,
                    // otherwise the GUID is used, and the same value serves as both the local and
                    // the shared ID.
                    var generatedId = Guid.NewGuid().ToString();
                    var canonicalId = TryGetOrCreateSharedAnalyticsId(generatedId);

                    _analyticsId = canonicalId ?? generatedId;
                    _sharedAnalyticsId = _analyticsId;

                    // If this write throws, the fields keep their new values but _initialized
                    // stays false, so the next access repeats this branch with a new GUID.
                    _fileStore.WriteFile(_analyticsIdFilePath, _analyticsId);
                }

                _initialized = true;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to initialize analytics identity.");
            }
        }

        /// <summary>
        /// Turns provider exceptions into null so one failing store does not abort initialization.
        /// </summary>
        private string TryGetOrCreateSharedAnalyticsId(string seedValue)
        {
            try
            {
                return _sharedAnalyticsIdProvider.GetOrCreate(seedValue);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to obtain anonymous ID from shared store.");
                return null;
            }
        }
    }
}
