namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// One step of a calibration run; CalibrationRunner executes the steps in order.
    /// </summary>
    public interface CalibrationRunOp
    {
    }
}
