/*
 * Works out which of the three tracked hardware accessory types the device is used with, and turns
 * it into a device identification string for analytics. GetDeviceIdentification prefers an
 * accessory of a recognized type that is connected now. Each recognized type it finds, and each
 * one the connection event reports, is written to a JSON file in the user data folder. A later
 * call with nothing connected can then fall back to the last known type. Without the accessory
 * service only that file is consulted, and file errors are logged as warnings, not thrown.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using Snap.Core.Ioc;
using Snap.Core.IO;
using Snap.Core.Services;

namespace Snap.Core.MixPanel
{
    // A simple estimation of accessory type, based on the currently connected or last known accessory.
    internal sealed class HardwareAccessoryAnalyticsService : IHardwareAccessoryAnalyticsService, IDisposable
    {
        /// <summary>
        /// Canonical type names that NormalizeAccessoryType returns. ToDeviceIdentification maps
        /// each one to the identification constant that follows, in the same order.
        /// </summary>
        private const string BlackwoodAccessoryType = "Blackwood";
        private const string MidasAccessoryType = "Midas";
        private const string SpeechCaseAccessoryType = "SpeechCase";
        private const string TdPilotDeviceIdentification = "TD Pilot";
        private const string TdNavioDeviceIdentification = "TD Navio";
        private const string SpeechCaseDeviceIdentification = "Speech Case";
        private const string AnalyticsDataFileName = "AnalyticsData.json";

        private readonly ILogger _logger;
        private readonly IHardwareAccessoryService _hardwareAccessoryService;
        private readonly IFileStore _fileStore;
        private readonly string _analyticsDataFilePath;

        public HardwareAccessoryAnalyticsService(ILogger<HardwareAccessoryAnalyticsService> logger,
            IFileStore fileStore, IAppPaths appPaths)
        {
            _logger = logger;
            _fileStore = fileStore;
            _analyticsDataFilePath = System.IO.Path.Combine(appPaths.UserDataDir, AnalyticsDataFileName);
            // Resolution may fail and leave the field null. Every use of the service checks for
            // null first, so the class still works from the persisted file alone.
            CoreIoc.Provider.TryResolve(out _hardwareAccessoryService);

            if (_hardwareAccessoryService != null)
            {
                _hardwareAccessoryService.HardwareAccessoryConnected += OnHardwareAccessoryConnected;
            }
        }

        /// <summary>
        /// Returns null when no recognized accessory is connected and the file is missing, empty or
        /// unreadable, or holds an unrecognized type.
        /// </summary>
        public string GetDeviceIdentification()
        {
            var connectedAccessoryType = GetConnectedTrackedAccessoryType();
            if (connectedAccessoryType != null)
            {
                // The file is rewritten on every call that finds a connected accessory.
                PersistLastKnownAccessoryType(connectedAccessoryType);
                return ToDeviceIdentification(connectedAccessoryType);
            }

            // Device is running standalone.
            var persistedAccessoryType = TryReadPersistedAccessoryType();
            return ToDeviceIdentification(persistedAccessoryType);
        }

        /// <summary>
        /// Unsubscribes from the connection event so the accessory service no longer calls into
        /// this instance after disposal.
        /// </summary>
        public void Dispose()
        {
            if (_hardwareAccessoryService != null)
            {
                _hardwareAccessoryService.HardwareAccessoryConnected -= OnHardwareAccessoryConnected;
            }
        }

        /// <summary>
        /// Connect events with null info or an untracked type are ignored, so an unrecognized
        /// accessory never overwrites the last known tracked one.
        /// </summary>
        private void OnHardwareAccessoryConnected(HardwareAccessoryInfo info)
        {
            var accessoryType = NormalizeAccessoryType(info?.Type);
            if (accessoryType == null)
            {
                return;
            }

            PersistLastKnownAccessoryType(accessoryType);
        }

        private string GetConnectedTrackedAccessoryType()
        {
            var connectedAccessories = _hardwareAccessoryService?.ConnectedHardwareAccessories;
            if (connectedAccessories == null)
            {
                return null;
            }

            // Null or untracked entries become null and are skipped, and the first recognized
            // entry in enumeration order wins. For example, an unknown type followed by a Midas
            // one yields MidasAccessoryType.
            return connectedAccessories
                .Select(a => NormalizeAccessoryType(a?.Type))
                .FirstOrDefault(t => t != null);
        }

        private string TryReadPersistedAccessoryType()
        {
            // The stored value is normalized again, so a differently cased type still matches and
            // an unknown one reads as null.
            return NormalizeAccessoryType(TryReadPersistedAnalyticsData()?.LastKnownAccessoryType);
        }

        private AnalyticsData TryReadPersistedAnalyticsData()
        {
            try
            {
                // A missing, empty or whitespace-only file counts as no data rather than an error.
                // Malformed JSON throws inside the try and is logged.
                if (!_fileStore.TryReadTextFile(_analyticsDataFilePath, out var json) || string.IsNullOrWhiteSpace(json))
                {
                    return null;
                }

                return System.Text.Json.JsonSerializer.Deserialize<AnalyticsData>(json);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to read analytics accessory data.");
                return null;
            }
        }

        /// <summary>
        /// Overwrites the whole file with the new type and the current UTC time.
        /// </summary>
        private void PersistLastKnownAccessoryType(string accessoryType)
        {
            try
            {
                var data = new AnalyticsData
                {
                    LastKnownAccessoryType = accessoryType,
                    LastUpdatedUtc = DateTime.UtcNow
                };

                _fileStore.WriteFile(_analyticsDataFilePath, System.Text.Json.JsonSerializer.Serialize(data));
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to persist analytics accessory data.");
            }
        }

        private static string NormalizeAccessoryType(string accessoryType)
        {
            // The match ignores case but returns the constant itself, so the exact-match switch in
            // ToDeviceIdentification succeeds. For example, "SPEECHCASE" becomes
            // SpeechCaseAccessoryType, while null or any other string gives null.
            if (string.Equals(accessoryType, BlackwoodAccessoryType, StringComparison.OrdinalIgnoreCase))
            {
                return BlackwoodAccessoryType;
            }

            if (string.Equals(accessoryType, MidasAccessoryType, StringComparison.OrdinalIgnoreCase))
            {
                return MidasAccessoryType;
            }

            if (string.Equals(accessoryType, SpeechCaseAccessoryType, StringComparison.OrdinalIgnoreCase))
            {
                return SpeechCaseAccessoryType;
            }

            return null;
        }

        private static string ToDeviceIdentification(string accessoryType)
        {
            // Expects an already normalized value; null or anything else maps to null.
            return accessoryType switch
            {
                BlackwoodAccessoryType => TdPilotDeviceIdentification,
                MidasAccessoryType => TdNavioDeviceIdentification,
                SpeechCaseAccessoryType => SpeechCaseDeviceIdentification,
                _ => null
            };
        }

        /// <summary>
        /// Shape of the persisted JSON, written and read with System.Text.Json defaults.
        /// </summary>
        private sealed class AnalyticsData
        {
            public string LastKnownAccessoryType { get; set; }

            public DateTime LastUpdatedUtc { get; set; }
        }
    }
}
