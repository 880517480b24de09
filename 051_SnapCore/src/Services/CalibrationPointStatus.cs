namespace Snap.Core.Services
{
    /// <summary>
    /// Whether the eye tracker could use an eye's samples for a calibration point.
    /// </summary>
    public enum CalibrationPointStatus
    {
        Invalid,
        Valid
    }
}
