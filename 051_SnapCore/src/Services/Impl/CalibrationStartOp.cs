namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// Starts calibration on the eye tracker.
    /// </summary>
    public struct CalibrationStartOp : CalibrationRunOp
    {
    }
}
