using System;
using System.Collections.Generic;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.Services.Impl;
using Briteza.Access;

namespace Snap.Core.ViewModels.Common
{
    /// <summary>
    ///     View-model for the eye-gaze calibration
    /// </summary>
    public class EyeGazeCalibrationViewModel : SnapViewModelBase, ILocalizable, IAccessibilityGroup, IAccessibilityItem, IDisposable
    {
        private EyeGazeCalibrationResultsViewModel _calibrationResultsViewModel;
        public EyeGazeCalibrationViewModel(PageSet pageSet, CalibrationInfo calibrationInfo)
        {
            PageSet = pageSet;

            // The enabled eye is fixed here, but Ops can be replaced later, when failed points are
            // recalibrated.
            CalibratePointsViewModel = new EyeGazeCalibratePointsViewModel(calibrationInfo.EnabledEye, OnCalibrationPointsCompleted);
            CalibratePointsViewModel.Ops = calibrationInfo.Ops;

            Localize();
        }

        /// <summary>
        ///     The page-set for this menu
        /// </summary>
        public PageSet PageSet { get; }

        /// <summary>
        ///     View-model for calibration points
        /// </summary>
        public EyeGazeCalibratePointsViewModel CalibratePointsViewModel { get; }

        /// <summary>
        ///     View-model for calibration results
        /// </summary>
        public EyeGazeCalibrationResultsViewModel CalibrationResultsViewModel
        {
            get => _calibrationResultsViewModel;
            private set
            {
                // Setting the same instance again raises no change notification.
                if (Equals(_calibrationResultsViewModel, value))
                {
                    return;
                }

                _calibrationResultsViewModel = value;

                RaisePropertyChanged(() => CalibrationResultsViewModel);
            }
        }

        /// <inheritdoc />
        public BritezaAccessRect AccessibilityBounds { get; }

        /// <inheritdoc />
        public AccessibilityState AccessibilityState => AccessibilityState.Active;

        /// <inheritdoc />
        public void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
        {
            // Only the results stage adds accessibility items. While points are being calibrated,
            // nothing is added to the model.
            CalibrationResultsViewModel?.BuildAccessibilityModel(model, grouped);
        }

        /// <inheritdoc />
        public void AccessibilityHighlight(HighlightInfo highlightInfo)
        {
            // never happens because the control is always hidden if enabled
        }

        /// <inheritdoc />
        public void PlayAccessibilityCue(AccessibilityCueOptions options, Action finished)
        {
            // The callback runs at once and no cue is played, so a caller waiting on the cue is
            // not held up.
            finished?.Invoke();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc />
        public void Localize()
        {
            CalibratePointsViewModel.Localize();

            CalibrationResultsViewModel?.Localize();
        }

        /// <summary>
        ///     Handle when the calibration points is completed
        /// </summary>
        /// <param name="runner">The calibration runner</param>
        /// <param name="success">Whether the calibration succeed</param>
        private void OnCalibrationPointsCompleted(CalibrationRunner runner, bool success)
        {
            if (!success)
            {
                // failure means the operation was cancelled, there's nothing more to do
                PageSet.StopCalibrationCommand?.Execute(null);

                return;
            }

            // On success the flow moves to the results stage. The runner is handed on so the
            // results can ask to finish or to improve points.
            CalibrationResultsViewModel = new EyeGazeCalibrationResultsViewModel(runner, PageSet, OnCalibrationResultsCompleted, OnCalibrationImprove);
        }

        /// <summary>
        ///     Handle the calibration results completed
        /// </summary>
        /// <param name="accepted">Whether the calibration results are accepted</param>
        private void OnCalibrationResultsCompleted(bool accepted)
        {
            // Accepting and rejecting both end calibration the same way. The accepted flag is not
            // read here.
            PageSet.StopCalibrationCommand?.Execute(null);
        }

        /// <summary>
        ///     Handle improve calibration of failed points
        /// </summary>
        /// <param name="runner">The existing calibration runner</param>
        /// <param name="pointsToImprove">Points to improve</param>
        private void OnCalibrationImprove(CalibrationRunner runner, Guid[] pointsToImprove)
        {
            // Improving reuses the same points view-model with new ops built from the runner's ops
            // and the chosen point ids. Clearing the results sends the flow back to the points
            // stage.
            CalibratePointsViewModel.Ops = CalibrationHelper.CreateImprovementOps(runner.Ops, pointsToImprove, false, false);
            CalibrationResultsViewModel = null;
        }

        /// <summary>
        ///     Dispose instances
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                CalibratePointsViewModel.Dispose();
                CalibrationResultsViewModel?.Dispose();
                // Cleared after disposing so a later Localize or BuildAccessibilityModel skips the
                // disposed instance.
                CalibrationResultsViewModel = null;
            }
        }
    }
}
