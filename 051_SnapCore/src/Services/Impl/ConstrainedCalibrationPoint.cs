using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Snap.Core.Services;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// Represents the data that we maintain for a CalibrationPoint
    /// </summary>
    public class ConstrainedCalibrationPoint
    {
        /// <summary>
        /// Invalid samples are stored as well, so the valid share can be measured over the full
        /// window.
        /// </summary>
        private struct GazeHistoryPoint
        {
            public GazeHistoryPoint(bool isValid, EyeGaze2dPoint gazePoint)
            {
                IsValid = isValid;
                GazePoint = gazePoint;
            }

            public bool IsValid { get; }
            public EyeGaze2dPoint GazePoint { get; }
        }

        private readonly SizeF _screenSizeMM;
        private int _historyInsertIndex;
        private readonly List<GazeHistoryPoint> _historyPoints = new List<GazeHistoryPoint>();

        /// <summary>
        /// A CalibrationPoint's ID
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// The CalibrationPoint's position
        /// </summary>
        public EyeGaze2dPoint Position { get; }

        /// <summary>
        /// The calibration constraint
        /// </summary>
        public CalibrationPointConstraint? Constraint { get; }

        /// <summary>
        /// If false, then this CalibrationPoint data should not be used in a calibration
        /// </summary>
        public bool CanCalibrate { get; private set; }

        /// <summary>
        /// With a null constraint, every Update marks the point usable and no history is kept.
        /// </summary>
        public ConstrainedCalibrationPoint(Guid id, EyeGaze2dPoint position,
            CalibrationPointConstraint? constraint, SizeF screenSizeMM)
        {
            Id = id;
            Position = position;
            Constraint = constraint;
            _screenSizeMM = screenSizeMM;
        }

        /// <summary>
        /// Updates the GazePoint data, and returns true if the calibration point can be used for calibration
        /// </summary>
        /// <param name="isValid"> Whether the given gaze point is valid. Gaze points may be
        /// invalid if the person is not being tracked by the tracker.</param>
        /// <param name="gazePoint"> The Gaze point for the user. May be uninitialized (i.e. equal to
        /// the default value of a EyeGaze2dPoint) if isValid is false.</param>
        public void Update(bool isValid, EyeGaze2dPoint gazePoint)
        {
            if (Constraint == null)
            {
                CanCalibrate = true;
                return;
            }

            // Fill phase: until the window holds MinSamplesRequired samples, samples are only
            // collected and the point is never usable. The sample that fills the window is stored
            // here too, so checks first run on the following call.
            if (_historyPoints.Count < Constraint.Value.MinSamplesRequired)
            {
                _historyPoints.Add(new GazeHistoryPoint(isValid, gazePoint));
                CanCalibrate = false;
                return;
            }
            
            var historyPoint = new GazeHistoryPoint(isValid, gazePoint);
            // Once the window is full it acts as a ring buffer: the oldest slot is overwritten and
            // the index wraps at MinSamplesRequired. With 3 required samples, slots are
            // overwritten in the order 0, 1, 2, 0 and so on.
            if (_historyInsertIndex < _historyPoints.Count)
            {
                _historyPoints[_historyInsertIndex] = historyPoint;
            }
            else
            {
                _historyPoints.Add(historyPoint);
            }
            _historyInsertIndex++;
            if (_historyInsertIndex >= Constraint.Value.MinSamplesRequired)
            {
                _historyInsertIndex = 0;
            }

            var validGazePoints = new List<EyeGaze2dPoint>(Constraint.Value.MinSamplesRequired);
            foreach (var g in _historyPoints)
            {
                if (g.IsValid)
                {
                    validGazePoints.Add(g.GazePoint);
                }
            }

            // Invalid samples stay in the window, so this fraction is taken over the whole window.
            // For example, 7 valid out of 10 gives 0.7, which means the constraint is compared as
            // a fraction from 0 to 1.
            double percentOfValidSamples = (double) validGazePoints.Count / _historyPoints.Count;
            if (validGazePoints.Count == 0 || percentOfValidSamples < Constraint.Value.MinValidSamplesPercentage)
            {
                // can't calibrate because not enough samples were valid.
                CanCalibrate = false;
                return;
            }

            var gazeAverage = new PointF();
            foreach (var g in validGazePoints)
            {
                gazeAverage.X += g.X;
                gazeAverage.Y += g.Y;
            }
            gazeAverage.X /= validGazePoints.Count;
            gazeAverage.Y /= validGazePoints.Count;

            // Coordinate differences are scaled by the screen size in millimetres, so positions
            // are expected as fractions of the screen. An offset of 0.01 on a 300 mm wide screen
            // is 3 mm.
            var xDistance = (Position.X - gazeAverage.X)*_screenSizeMM.Width;
            var yDistance = (Position.Y - gazeAverage.Y)*_screenSizeMM.Height;
            var distanceFromCalibrationPoint = Math.Sqrt(Math.Pow(xDistance, 2) + Math.Pow(yDistance, 2));
            if (distanceFromCalibrationPoint > Constraint.Value.MaxDistanceFromCalibrationPointMM)
            {
                // can't calibrate because sample is too far away from the calibration point
                CanCalibrate = false;
                return;
            }

            // Spread is measured around the mean gaze point, not around the target. A steady but
            // offset gaze passes this step, which is why the distance check above runs first.
            var distances = new List<double>();
            foreach (var g in validGazePoints)
            {
                double xDist = (g.X - gazeAverage.X) * _screenSizeMM.Width;
                double yDist = (g.Y - gazeAverage.Y) * _screenSizeMM.Height;

                distances.Add(Math.Sqrt(Math.Pow(xDist, 2) + Math.Pow(yDist, 2)));
            }

            double mean = distances.Average();
            double variance = 0;
            foreach (double d in distances)
            {
                variance += Math.Pow(d - mean, 2);
            }

            // Divides by N, not N - 1, so this is the population variance of the distances.
            variance /= distances.Count;
            double stdDeviation = Math.Sqrt(variance);

            if (stdDeviation > Constraint.Value.MaxStandardDeviationMM)
            {
                // can't calibrate because sample doesn't have low enough deviation
                CanCalibrate = false;
                return;
            }

            // if you've made it this far, CanCalibrate is true
            CanCalibrate = true;
        }
    }
}
