using System;
using System.IO;
using Snap.Core.IO;
using Snap.Core.Services;
using Snap.Core.Services.RoyaltyRegistry;

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    /// <summary>
    /// Lazily supplies a per-device ID kept in the user data directory, so it survives restarts.
    /// </summary>
    internal sealed class WinUiRoyaltyDeviceIdProvider : IRoyaltyDeviceIdProvider
    {
        private readonly IFileStore _fileStore;
        private readonly string _royaltyDeviceIdPath;

        private string _localDeviceId;
        private bool _initialized;

        /// <summary>
        /// Creates a new WinUiRoyaltyDeviceIdProvider.
        /// </summary>
        /// <param name="fileStore">Used to store the royalty device id file.</param>
        /// <param name="appPaths">Used to locate the user data directory to store the royalty device id file.</param>
        public WinUiRoyaltyDeviceIdProvider(IFileStore fileStore, IAppPaths appPaths)
        {
            _fileStore = fileStore;
            _royaltyDeviceIdPath = Path.Combine(appPaths.UserDataDir, "royalty.device.id");
        }
        
        /// <summary>
        /// The device id of the local device.
        /// </summary>
        public string LocalDeviceId
        {
            get
            {
                // Resolved once per instance; later reads return the cached value without touching
                // the file.
                if (!_initialized)
                {
                    _localDeviceId = GetOrCreateLocalDeviceId();
                    _initialized = true;
                }

                return _localDeviceId;
            }
        }

        private string GetOrCreateLocalDeviceId()
        {
            // A missing or empty file gets a fresh random GUID, which is written back and reused
            // on later runs.
            if (_fileStore.TryReadTextFile(_royaltyDeviceIdPath, out var storedDeviceId) && !string.IsNullOrEmpty(storedDeviceId))
            {
                return storedDeviceId;
            }

            var deviceId = Guid.NewGuid().ToString();
            _fileStore.WriteFile(_royaltyDeviceIdPath, deviceId);
            return deviceId;
        }
    }
}
