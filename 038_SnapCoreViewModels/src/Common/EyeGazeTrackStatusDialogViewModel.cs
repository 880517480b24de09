using System;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Content;
using Briteza.DataStructures;
using Briteza.Device;

namespace Snap.Core.ViewModels.Common
{
    /// <summary>
    /// The view-model for the eye-gaze track status dialog
    /// </summary>
    public class EyeGazeTrackStatusDialogViewModel : AccessibleDialogViewModelBase, ILocalizable, IDisposable
    {
        private readonly ICalibrationService _calibrationService;

        private readonly bool _isIos;

        /// <summary>
        /// One entry per eye-position sample: the mean distance from the centre, or null when
        /// neither eye was valid. It is evaluated and cleared once it holds 50 entries.
        /// </summary>
        private readonly List<float?> _eyePositionHistory = new List<float?>();

        private string _platformTrackStatusDisconnectedInstructions;

        private BritezaSize _dialogSize;
        private EyeGazeTrackBox _trackBox;
        private bool _enableEyePositionWarning;
        private string _instructionText;
        private string _eyePositionWarningText;
        private bool _calibrationServiceAvailable;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public EyeGazeTrackStatusDialogViewModel(PageSetViewModel pageSetViewModel, Action<ModalResult> resultAction)
            : base(pageSetViewModel.PageSet, resultAction)
        {
            PageSetViewModel = pageSetViewModel;
            // Only iOS gets device-specific disconnected instructions; every other platform shows
            // the generic text.
            _isIos = CoreIoc.Provider.Resolve<IDevice>().GetInfo().OperatingSystem == Briteza.Device.OperatingSystem.iOS;
            _calibrationService = CoreIoc.Provider.Resolve<ICalibrationService>();
            _calibrationService.AvailabilityChanged += CalibrationServiceAvailabilityChanged;
            _calibrationService.EyePositionAvailable += CalibrationServiceEyePositionAvailable;
            // Runs the handler once with the current availability, so the initial state does not
            // wait for the first change event.
            CalibrationServiceAvailabilityChanged(_calibrationService.IsAvailable, _calibrationService);

            // Must follow the call above. That call ran before the platform disconnected text was
            // set, so InstructionText can be null until here.
            Localize();
        }

        /// <summary>
        /// Gets the page-set view-model.
        /// </summary>
        public PageSetViewModel PageSetViewModel { get; }

        /// <summary>
        /// Gets/sets the dialog size (pass-through)
        /// </summary>
        public BritezaSize DialogSize
        {
            get => _dialogSize;
            set
            {
                // Width and height are derived from the size, so they are announced on every size
                // change.
                if (EqualityComparer<BritezaSize>.Default.Equals(_dialogSize, value))
                {
                    return;
                }

                _dialogSize = value;

                RaisePropertyChanged(() => DialogWidth);
                RaisePropertyChanged(() => DialogHeight);
                RaisePropertyChanged(() => DialogSize);
            }
        }

        /// <summary>
        /// Gets the dialog width
        /// </summary>
        public float DialogWidth => DialogSize.Width;

        /// <summary>
        /// Gets the dialog height
        /// </summary>
        public float DialogHeight => DialogSize.Height;

        /// <summary>
        /// Gets/sets the track-box info
        /// </summary>
        public EyeGazeTrackBox TrackBox
        {
            get => _trackBox;
            private set
            {
                if (EqualityComparer<EyeGazeTrackBox>.Default.Equals(_trackBox, value))
                {
                    return;
                }

                _trackBox = value;

                RaisePropertyChanged(() => TrackBox);
            }
        }

        /// <summary>
        /// Returns true if the eye is too close or too far from the track box
        /// </summary>
        public bool EnableEyePositionWarning
        {
            get => _enableEyePositionWarning;
            private set
            {
                if (_enableEyePositionWarning == value)
                {
                    return;
                }

                _enableEyePositionWarning = value;

                RaisePropertyChanged(() => EnableEyePositionWarning);
            }
        }

        /// <summary>
        /// Gets/sets dialog instruction text
        /// </summary>
        public string InstructionText
        {
            get => _instructionText;
            private set
            {
                if (string.Equals(_instructionText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _instructionText = value;

                RaisePropertyChanged(() => InstructionText);
            }
        }

        /// <summary>
        /// Get/sets eye position warning text
        /// </summary>
        public string EyePositionWarningText
        {
            get => _eyePositionWarningText;
            private set
            {
                if (string.Equals(_eyePositionWarningText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _eyePositionWarningText = value;

                RaisePropertyChanged(() => EyePositionWarningText);
            }
        }

        /// <summary>
        /// Get if calibration service is available
        /// </summary>
        public bool CalibrationServiceAvailable
        {
            get => _calibrationServiceAvailable;
            private set
            {
                if (_calibrationServiceAvailable == value)
                {
                    return;
                }

                _calibrationServiceAvailable = value;

                RaisePropertyChanged(() => CalibrationServiceAvailable);
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region Localization

        /// <inheritdoc />
        public virtual void Localize()
        {
            // Cached so an availability change can pick the text without checking the platform
            // again.
            _platformTrackStatusDisconnectedInstructions = _isIos ?
                Strings.TrackStatusTDEyeTrackingDeviceDisconnectedInstructions :
                Strings.TrackStatusGenericDisconnectedInstructions;

            InstructionText = CalibrationServiceAvailable ?
                Strings.TrackStatusConnectedInstructions :
                _platformTrackStatusDisconnectedInstructions;

            EyePositionWarningText = Strings.TrackStatusEyePositionWarning;
        }

        #endregion Localization

        /// <summary>
        /// Forwards every sample, plus a blank sample with both eyes invalid whenever availability
        /// changes.
        /// </summary>
        public event EyePositionAvailable OnEyePositionAvailable;

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing lets the service stop calling into this instance after disposal.
                _calibrationService.AvailabilityChanged -= CalibrationServiceAvailabilityChanged;
                _calibrationService.EyePositionAvailable -= CalibrationServiceEyePositionAvailable;
            }
        }

        /// <summary>
        /// Handle the calibration-service availability change
        /// </summary>
        /// <param name="calibrationServiceAvailable">Whether the calibration service is available</param>
        /// <param name="calibrationService">The calibration service</param>
        private void CalibrationServiceAvailabilityChanged(bool calibrationServiceAvailable, ICalibrationService calibrationService)
        {
            // Set first, because the instruction text below reads this property.
            CalibrationServiceAvailable = calibrationServiceAvailable;

            // first, clear eye position tracking
            ClearEyePositionTracking();
            // A blank sample with both eyes invalid at the origin tells listeners to drop any eyes
            // they are showing.
            OnEyePositionAvailable?.Invoke(new EyePosition(false, new EyeGaze3dPoint(0, 0, 0), false, false, new EyeGaze3dPoint(0, 0, 0), false));

            UpdateTrackBox(calibrationServiceAvailable ? calibrationService.GetTrackBox() : (EyeGazeTrackBox?)null);

            InstructionText = CalibrationServiceAvailable ?
                Strings.TrackStatusConnectedInstructions :
                _platformTrackStatusDisconnectedInstructions;
        }

        /// <summary>
        /// Update what to show in eye-position
        /// </summary>
        /// <param name="eyePosition">eye position available</param>
        private void CalibrationServiceEyePositionAvailable(EyePosition eyePosition)
        {
            // update warning flags
            UpdateEyePositionTracking(eyePosition.LeftEyeValid, eyePosition.LeftEyePosition, eyePosition.RightEyeValid, eyePosition.RightEyePosition);
            OnEyePositionAvailable?.Invoke(eyePosition);
        }

        /// <summary>
        /// Clears eye tracking positions and warnings
        /// </summary>
        private void ClearEyePositionTracking()
        {
            _eyePositionHistory.Clear();
            EnableEyePositionWarning = false;
        }

        /// <summary>
        /// Update the track box info
        /// </summary>
        private void UpdateTrackBox(EyeGazeTrackBox? trackBox)
        {
            // With no service, a placeholder unit cube from (0,0,0) to (1,1,1) is used. Its centre
            // (0.5, 0.5, 0.5) is the point that CalculateAvgDistanceFromCenter treats as optimal.
            if (trackBox.HasValue)
            {
                TrackBox = trackBox.Value;
            }
            else
            {
                // create a dummy track box here.
                TrackBox = new EyeGazeTrackBox(
                    new EyeGaze3dPoint(0f, 1f, 0f),
                    new EyeGaze3dPoint(1f, 1f, 0f),
                    new EyeGaze3dPoint(0f, 0f, 0f),
                    new EyeGaze3dPoint(1f, 0f, 0f),
                    new EyeGaze3dPoint(0f, 1f, 1f),
                    new EyeGaze3dPoint(1f, 1f, 1f),
                    new EyeGaze3dPoint(0f, 0f, 1f),
                    new EyeGaze3dPoint(1f, 0f, 1f));
            }
        }

        /// <summary>
        /// Visual track box state tells user to track eyes up and close
        /// Optimal eye location for eye-tracking hardware lens is around mid point location in the track box.
        /// The warning is enabled when the average distance from that point over the collected history is too large.
        /// </summary>
        private void UpdateEyePositionTracking(bool leftEyeValid, EyeGaze3dPoint leftEyePosition, bool rightEyeValid, EyeGaze3dPoint rightEyePosition)
        {
            // The warning is re-evaluated once per 50 samples, not on every sample.
            const int historyMaxLength = 50;

            var avgDistanceFromCenter = CalculateAvgDistanceFromCenter(leftEyeValid, leftEyePosition, rightEyeValid, rightEyePosition);
            _eyePositionHistory.Add(avgDistanceFromCenter);
            // Below 50 entries the warning keeps its previous value.
            if (_eyePositionHistory.Count < historyMaxLength)
            {
                return;
            }

            if (_eyePositionHistory.Count > historyMaxLength)
            {
                return;
            }

            var avgDistancesFromCenter = new List<float>();
            foreach (var distanceFromCenter in _eyePositionHistory)
            {
                if (distanceFromCenter != null)
                {
                    avgDistancesFromCenter.Add((float)distanceFromCenter);
                }
            }

            float? avgDistance = null;
            // More than half of the entries must have a valid eye. With 50 entries that means at
            // least 26; otherwise the warning is turned off.
            if (avgDistancesFromCenter.Count > (int)((float)_eyePositionHistory.Count * 0.5f))
            {
                var totalDistanceFromCenter = avgDistancesFromCenter.Sum(x => x);
                avgDistance = totalDistanceFromCenter / avgDistancesFromCenter.Count;
            }

            // Example: both eyes at (0.6, 0.6, 0.6) give 0.3, which is at least 0.25, so the
            // warning is on. Both at (0.55, 0.5, 0.5) give 0.05, so it is off.
            if (avgDistance == null || (avgDistance != null && avgDistance < 0.25))
            {
                EnableEyePositionWarning = false;
            }
            else
            {
                EnableEyePositionWarning = true;
            }

            // Cleared, so each evaluation uses a fresh block of 50 samples rather than a sliding
            // window.
            _eyePositionHistory.Clear();
        }

        /// <summary>
        /// Calculate average distance from the center based on left and right eye positions.
        /// </summary>
        private static float? CalculateAvgDistanceFromCenter(bool leftEyeValid, EyeGaze3dPoint leftEyePosition, bool rightEyeValid, EyeGaze3dPoint rightEyePosition)
        {
            // distance to the optimal position left eye
            var leftEyeFromOptimal = Math.Abs(0.5f - leftEyePosition.X) + Math.Abs(0.5f - leftEyePosition.Y) + Math.Abs(0.5f - leftEyePosition.Z);

            // distance to the optimal position right eye
            var rightEyeFromOptimal = Math.Abs(0.5f - rightEyePosition.X) + Math.Abs(0.5f - rightEyePosition.Y) + Math.Abs(0.5f - rightEyePosition.Z);

            // Each distance is the sum of absolute per-axis offsets from 0.5. Coordinates of an
            // invalid eye are ignored. With both eyes valid, 0.2 and 0.4 average to 0.3.
            if (leftEyeValid & rightEyeValid)
            {
                return (leftEyeFromOptimal + rightEyeFromOptimal) / 2f;
            }

            if (leftEyeValid)
            {
                return leftEyeFromOptimal;
            }

            if (rightEyeValid)
            {
                return rightEyeFromOptimal;
            }

            // A null result is still counted in the history length but left out of the average.
            return null;
        }


    }
}
