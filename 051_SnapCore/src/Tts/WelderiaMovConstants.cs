namespace Snap.Core.Tts
{
    /// <summary>
    /// The set of constants for Welderia MOV API.
    /// </summary>
    public static class WelderiaMovConstants
    {
        /// <summary>
        /// Welderia engine uid string.
        /// </summary>
        public const string EngineUid = "5CB8F477-2A91-4FBF-92E3-D59C4AD7CE42";
    }
}
