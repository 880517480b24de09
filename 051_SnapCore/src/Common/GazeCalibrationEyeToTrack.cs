namespace Snap.Core.Common
{
    /// <summary>
    /// The eyes calibrated for gaze selection.
    /// </summary>
    public enum GazeCalibrationEyeToTrack
    {
        Both,
        Left,
        Right
    }
}
