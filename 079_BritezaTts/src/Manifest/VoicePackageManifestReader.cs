using System.IO;
using System.Text.Json;

namespace Briteza.Tts.Manifest
{
    /// <summary>
    /// Reads briteza.manifest, a JSON file, e.g.
    /// {"id": "en-US-Ava", "version": "2.1", "voiceName": "Ava", "variant": {"name": "Child", "generation": 2}}.
    /// Property names are matched ignoring case. A file that is not valid JSON throws.
    /// </summary>
    public class VoicePackageManifestReader : IVoicePackageManifestReader
    {
        private const string ManifestFileName = "briteza.manifest";

        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        public bool TryReadManifest(string voiceDataPath, out VoicePackageManifest manifest)
        {
            manifest = null;
            var path = Path.Combine(voiceDataPath ?? string.Empty, ManifestFileName);
            if (!File.Exists(path))
            {
                return false;
            }
            manifest = JsonSerializer.Deserialize<VoicePackageManifest>(File.ReadAllText(path), Options);
            return manifest != null;
        }
    }
}
