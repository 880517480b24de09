/*
 * Supplies the TTS engine with two voice locations: first the read-only engine folder inside the
 * installed package, then a user-writable folder under the app's local data, which the constructor
 * creates.
 */
using System.Collections.Generic;
using System.IO;
using Windows.ApplicationModel;
using Windows.Storage;
using Briteza.Tts;
using File = System.IO.File;

namespace Snap.Windows.Adapter.Server.Utilities
{
    public class NuanceTtsVoicePathProvider : ITtsVoicePathProvider
    {
        private readonly string _installLocation;

        public NuanceTtsVoicePathProvider()
        {
            _installLocation = Path.Combine(ApplicationData.Current.LocalFolder.Path,
                "Voices", "Nuance", "3.5.0", "Voices");
            // CreateDirectory also creates any missing parent folders and does nothing if the
            // folder already exists.
            Directory.CreateDirectory(_installLocation);
        }

        public IEnumerable<VoicePath> GetVoicePaths()
        {
            // Yielded lazily, so the package path is read only when the caller enumerates the
            // paths.
            yield return new VoicePath(
                Path.Combine(
                    Package.Current.InstalledLocation.Path,
                    "Assets", "Data", "VoiceEngines",
                    "Nuance", "3.5.0", "Engine"),
                VoicePathType.ReadOnly);

            yield return new VoicePath(_installLocation, VoicePathType.User);
        }
    }
}
