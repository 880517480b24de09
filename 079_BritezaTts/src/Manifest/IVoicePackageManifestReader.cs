namespace Briteza.Tts.Manifest
{
    public interface IVoicePackageManifestReader
    {
        /// <summary>
        /// Reads the manifest in the voice's data folder. False when the folder holds none.
        /// </summary>
        bool TryReadManifest(string voiceDataPath, out VoicePackageManifest manifest);
    }
}
