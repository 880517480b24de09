namespace Snap.Core.Services
{
    /// <summary>
    /// Tells that the calibration service became available or unavailable.
    /// </summary>
    public delegate void CalibrationServiceAvailabilityChanged(bool calibrationServiceAvailable, ICalibrationService calibrationService);
}
