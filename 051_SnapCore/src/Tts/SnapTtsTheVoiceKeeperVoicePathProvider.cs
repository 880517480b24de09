/*
 * Tells the TTS library where TheVoiceKeeper voices live: a read-only folder under the app's
 * read-only data directory and a writable user folder under the user data directory. The
 * constructor creates the user folder if it is missing.
 */
using System.Collections.Generic;
using System.IO;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Briteza.Tts;

namespace Snap.Core.Tts
{
    public class SnapTtsTheVoiceKeeperVoicePathProvider : ITtsVoicePathProvider
    {
        private readonly IAppPaths _appPaths;
        private readonly IFileStore _fileStore;
        private readonly string _installLocation;

        public SnapTtsTheVoiceKeeperVoicePathProvider()
        {
            _appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
            _fileStore = CoreIoc.Provider.Resolve<IFileStore>();
            _installLocation = Path.Combine(_appPaths.UserDataDir, "Voices", "TheVoiceKeeper");

            _fileStore.EnsureFolderExists(_installLocation);
        }

        public IEnumerable<VoicePath> GetVoicePaths()
        {
            // Paths are built afresh on each enumeration, read-only location first, then user
            // folder.
            yield return new VoicePath(Path.Combine(_appPaths.ReadonlyAppDataDir, "VoiceEngines", "TheVoiceKeeper"), VoicePathType.ReadOnly);
            yield return new VoicePath(_installLocation, VoicePathType.User);
        }
    }
}
