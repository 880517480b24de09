namespace Snap.Core.Services
{
    /// <summary>
    /// The container format of audio data, recognized from its first bytes.
    /// </summary>
    public enum AudioDataType
    {
        Unknown,
        Aac,
        Aif,
        Mp3,
        Wav,
        Wma,
        M4a
    }
}
