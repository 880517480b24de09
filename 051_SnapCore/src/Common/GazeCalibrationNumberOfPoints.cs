namespace Snap.Core.Common
{
    /// <summary>
    /// How many points a gaze calibration shows.
    /// </summary>
    public enum GazeCalibrationNumberOfPoints
    {
        One,
        Five,
        Nine
    }
}
