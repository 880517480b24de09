using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

namespace Snap.Core.Services
{
    /// <summary>
    /// Eye tracker calibration: points are calibrated one by one, then the calibration is computed
    /// and applied. EmptyCalibrationServiceWrapper stands in when there is no eye tracker.
    /// </summary>
    public interface ICalibrationService
    {
        event CalibrationServiceAvailabilityChanged AvailabilityChanged;

        event GazePointAvailable GazePointAvailable;

        event EyePositionAvailable EyePositionAvailable;

        bool IsAvailable { get; }

        SizeF ScreenSizeMM { get; }

        bool StartCalibration();

        bool StopCalibration();

        bool CalibratePoint(float x, float y);

        bool RemoveCalibrationPoint(float x, float y);

        Task<bool> ComputeAndApplyCalibration();

        Task<List<EyeGazeCalibrationPointData>> ComputeCalibrationResult(EnabledEye enabledEye, byte[] calibrationData);

        Task<byte[]> RetrieveCalibrationData();

        EyeGazeTrackBox? GetTrackBox();

        Task<bool> LoadEyeTrackerProfile();

        Task<bool> PersistEyeTrackerProfile();

        void SetConfigurationMode(bool configuring);
    }
}
