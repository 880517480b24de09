namespace Snap.Core.Tts
{
    /// <summary>
    /// The kinds of errors reported by the ElevenLabs service.
    /// </summary>
    public enum ElevenLabsErrorKind
    {
        /// <summary>
        /// Unknown is zero, so an unset kind defaults to it.
        /// </summary>
        Unknown = 0,
        Unauthorized = 1,
        BadRequest = 2
    }
}
