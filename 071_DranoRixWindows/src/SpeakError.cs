/*
 * Result codes for speak and buffer calls; the converter maps unrecognized native codes to
 * Success.
 */
namespace DranoRix.Windows
{
    /// <summary>
    /// Operation error codes.
    /// </summary>
    public enum SpeakError
    {
        Process = 0,
        InvalidText = 1,
        AudioError = 2,
        AccessDenied = 3,
        AudioDevice = 4,
        NoVoice = 5,
        Speaking = 6,
        NoMoreData = 7,
        Success = 8
    }
}
