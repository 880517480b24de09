namespace Briteza.Tts.Manifest
{
    /// <summary>
    /// What a voice package's briteza.manifest file says about the voice it holds.
    /// </summary>
    public class VoicePackageManifest
    {
        public string Id { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Replaces the engine's own name of the voice when set.
        /// </summary>
        public string VoiceName { get; set; }

        public VoicePackageManifestVariant Variant { get; set; }
    }
}
