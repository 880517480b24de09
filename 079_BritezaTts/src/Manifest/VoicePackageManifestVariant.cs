namespace Briteza.Tts.Manifest
{
    /// <summary>
    /// Which variant of a voice a package holds, and its generation.
    /// </summary>
    public class VoicePackageManifestVariant
    {
        public string Name { get; set; }

        public int Generation { get; set; }
    }
}
