namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// Waits until the user steps the calibration on (a step event or switch release).
    /// </summary>
    public struct CalibrationStepEventWaitOp : CalibrationRunOp
    {
    }
}
