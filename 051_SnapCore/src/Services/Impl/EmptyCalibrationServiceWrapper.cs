using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

namespace Snap.Core.Services.Impl
{
	/// <summary>
	/// Wrapper for IEyeControlCalibrationService from Eye Tracking SDK.
	/// 
	/// Implements a wrapper that represents an active calibration process to an unavailable eye
	/// tracker. Does no actual calibration, but exists mostly to keep calibration code from
	/// crashing everywhere in the app.
	/// </summary>
	public class EmptyCalibrationServiceWrapper : ICalibrationService
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public EmptyCalibrationServiceWrapper()
		{
			// we have no way to actually call these events in a way that would be meaningful to a caller, so we'll
			// just try to call it once. If we someday retrieve states across process boundaries or something like that,
			// these code blocks could be moved outside the constructor.
			AvailabilityChanged?.Invoke(false, this);
			GazePointAvailable?.Invoke(default(GazePoint));
			EyePositionAvailable?.Invoke(default(EyePosition));
		}

		/// <inheritdoc />
		public event CalibrationServiceAvailabilityChanged AvailabilityChanged;

		/// <inheritdoc />
		public event GazePointAvailable GazePointAvailable;

		/// <inheritdoc />
		public event EyePositionAvailable EyePositionAvailable;

		/// <inheritdoc />
		public bool IsAvailable => false;

		/// <inheritdoc />
		public SizeF ScreenSizeMM => SizeF.Empty;

		/// <inheritdoc />
		public bool CalibratePoint(float x, float y)
		{
			// False means the point was not recorded.
			return false;
		}

		/// <inheritdoc />
		public Task<bool> ComputeAndApplyCalibration()
		{
			return Task.FromResult(false);
		}

		/// <inheritdoc />
		public Task<List<EyeGazeCalibrationPointData>> ComputeCalibrationResult(EnabledEye enabledEye, byte[] calibrationData)
		{
			// Returns an empty list rather than null, so callers can iterate without checks.
			return Task.FromResult(new List<EyeGazeCalibrationPointData>());
		}

		/// <inheritdoc />
		public EyeGazeTrackBox? GetTrackBox()
		{
			// Null signals that no track box is available.
			return null;
		}

		/// <inheritdoc />
		public Task<bool> LoadEyeTrackerProfile()
		{
			// Profile loads always report failure.
			return Task.FromResult(false);
		}

		/// <inheritdoc />
		public Task<bool> PersistEyeTrackerProfile()
		{
			// Profile saves always report failure.
			return Task.FromResult(false);
		}

		/// <inheritdoc />
		public bool RemoveCalibrationPoint(float x, float y)
		{
			return false;
		}

		/// <inheritdoc />
		public Task<byte[]> RetrieveCalibrationData()
		{
			return Task.FromResult<byte[]>(null);
		}

		/// <inheritdoc />
		public void SetConfigurationMode(bool configuring)
		{
			
		}

		/// <inheritdoc />
		public bool StartCalibration()
		{
			// Calibration never starts, so StopCalibration and point calls also return false.
			return false;
		}

		/// <inheritdoc />
		public bool StopCalibration()
		{
			return false;
		}

		/// <inheritdoc />
		public void Dispose()
		{
			
		}
	}
}
