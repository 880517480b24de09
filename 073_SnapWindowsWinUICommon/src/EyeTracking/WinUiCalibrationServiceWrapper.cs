/*
 * Implements ICalibrationService by forwarding every member to a calibration service obtained
 * lazily from the eye-tracking provider. The first access to any property, event or method calls
 * GetOrCreateEyeTracker. If the result does not implement ICalibrationService, an
 * EmptyCalibrationServiceWrapper is used instead, and that choice holds for the wrapper's
 * lifetime.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using Snap.Core.Services;
using Snap.Core.Services.Impl;

namespace Snap.Windows.WinUI.Common.EyeTracking
{
	public sealed class WinUiCalibrationServiceWrapper : ICalibrationService
	{
		private readonly IEyeTrackingProvider _eyeTrackingProvider;
		private readonly Lazy<ICalibrationService> _calibrationService;

		public WinUiCalibrationServiceWrapper(IEyeTrackingProvider eyeTrackingProvider)
		{
			_eyeTrackingProvider = eyeTrackingProvider;

			// A null tracker also falls back to the empty service, because "as" yields null.
			// Lazy's default mode runs the factory at most once, even when first accesses happen
			// concurrently.
			_calibrationService = new Lazy<ICalibrationService>(() => _eyeTrackingProvider.GetOrCreateEyeTracker() as ICalibrationService
																   ?? new EmptyCalibrationServiceWrapper());
		}

		public bool IsAvailable => _calibrationService.Value.IsAvailable;

		public SizeF ScreenSizeMM => _calibrationService.Value.ScreenSizeMM;

		/// <summary>
		/// Even subscribing to or removing an event handler forces the tracker to be created.
		/// </summary>
		public event CalibrationServiceAvailabilityChanged AvailabilityChanged
		{
			add => _calibrationService.Value.AvailabilityChanged += value;
			remove => _calibrationService.Value.AvailabilityChanged -= value;
		}

		public event GazePointAvailable GazePointAvailable
		{
			add => _calibrationService.Value.GazePointAvailable += value;
			remove => _calibrationService.Value.GazePointAvailable -= value;
		}

		public event EyePositionAvailable EyePositionAvailable
		{
			add => _calibrationService.Value.EyePositionAvailable += value;
			remove => _calibrationService.Value.EyePositionAvailable -= value;
		}

		public bool CalibratePoint(float x, float y)
		{
			return _calibrationService.Value.CalibratePoint(x, y);
		}

		public Task<bool> ComputeAndApplyCalibration()
		{
			return _calibrationService.Value.ComputeAndApplyCalibration();
		}

		public Task<List<EyeGazeCalibrationPointData>> ComputeCalibrationResult(EnabledEye enabledEye, byte[] calibrationData)
		{
			return _calibrationService.Value.ComputeCalibrationResult(enabledEye, calibrationData);
		}

		public EyeGazeTrackBox? GetTrackBox()
		{
			return _calibrationService.Value.GetTrackBox();
		}

		public Task<bool> LoadEyeTrackerProfile()
		{
			return _calibrationService.Value.LoadEyeTrackerProfile();
		}

		public Task<bool> PersistEyeTrackerProfile()
		{
			return _calibrationService.Value.PersistEyeTrackerProfile();
		}

		public bool RemoveCalibrationPoint(float x, float y)
		{
			return _calibrationService.Value.RemoveCalibrationPoint(x, y);
		}

		public Task<byte[]> RetrieveCalibrationData()
		{
			return _calibrationService.Value.RetrieveCalibrationData();
		}

		public void SetConfigurationMode(bool configuring)
		{
			_calibrationService.Value.SetConfigurationMode(configuring);
		}

		public bool StartCalibration()
		{
			return _calibrationService.Value.StartCalibration();
		}

		public bool StopCalibration()
		{
			return _calibrationService.Value.StopCalibration();
		}
	}
}
