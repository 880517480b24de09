/*
 * Tells the TTS layer where voice files live: two providers each name one user-data voice folder,
 * and a third names an engine folder and a voice folder. The first two resolve IAppPaths lazily
 * inside an iterator, while the third resolves its services and creates its voice folder at
 * construction.
 */
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Services;
using System.Collections.Generic;
using System.IO;
using Briteza.Tts;

namespace Snap.Core.Tts
{
    public class SnapTtsWelderiaVoicePathProvider : ITtsVoicePathProvider
    {
        /// <inheritdoc />
        public IEnumerable<VoicePath> GetVoicePaths()
        {
            var appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
            // As an iterator, this resolves IAppPaths only when enumerated, again on each
            // enumeration.
            yield return new VoicePath(Path.Combine(appPaths.UserDataDir, "Voices", "Welderia"), VoicePathType.System);
        }
    }

    public class SnapTtsWelderiaMovVoicePathProvider : ITtsVoicePathProvider
    {
        /// <inheritdoc />
        public IEnumerable<VoicePath> GetVoicePaths()
        {
            var appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
            yield return new VoicePath(Path.Combine(appPaths.UserDataDir, "Voices", "WelderiaMov"), VoicePathType.System);
        }
    }

    public class SnapTtsNuanceVoicePathProvider : ITtsVoicePathProvider
    {
        private readonly IAppPaths _appPaths;
        private readonly IFileStore _fileStore;
        private readonly string _installLocation;

        public SnapTtsNuanceVoicePathProvider()
        {
            _appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
            _fileStore = CoreIoc.Provider.Resolve<IFileStore>();

            // Created up front, so the System path returned below exists when first enumerated.
            _installLocation = Path.Combine(_appPaths.UserDataDir, "Voices", "Nuance", "3.5.0", "Voices");
            _fileStore.EnsureFolderExists(_installLocation);
        }

        /// <inheritdoc />
        public IEnumerable<VoicePath> GetVoicePaths()
        {
            // The Engine path comes from read-only app data and is yielded before the System path
            // from user data.
            yield return new VoicePath(Path.Combine(_appPaths.ReadonlyAppDataDir, "VoiceEngines", "Nuance", "3.5.0", "Engine"), VoicePathType.Engine);
            yield return new VoicePath(_installLocation, VoicePathType.System);
        }
    }
}
