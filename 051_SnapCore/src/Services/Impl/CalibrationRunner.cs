/*
 * Runs a scripted eye-gaze calibration described as a sequence of op structs. Prepare subscribes
 * to gaze samples and Start launches Run, which dequeues each op, dispatches it by runtime type to
 * an Execute overload and stops at the first failure. A calibrate op only completes when gaze
 * samples, OnTimer and the spin timer have walked through every constrained point. FinishRun then
 * retrieves the tracker data, matches per-point results to op ids and hands them to the delegate.
 * The delegate's answer decides whether UpdateProfile persists or reverts the tracker profile.
 * _state, the two TaskCompletionSources and the pending point list are shared by all these paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Utilities;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// One dot of a calibrate op. Points with Calibrate false are not sampled, but
    /// GetCalibrationPoints still counts them, so FinishRun expects a computed result for their
    /// position too.
    /// </summary>
    public struct CalibrationPoint
    {
        public CalibrationPoint(Guid id, EyeGaze2dPoint position, bool removeAfterCalibrated, CalibrationPointConstraint? constraint, bool calibrate)
        {
            Id = id;
            Position = position;
            RemoveAfterCalibrated = removeAfterCalibrated;
            Constraint = constraint;
            Calibrate = calibrate;
        }

        public Guid Id { get; }
        public EyeGaze2dPoint Position { get; }
        public bool RemoveAfterCalibrated { get; }
        public CalibrationPointConstraint? Constraint { get; }
        public bool Calibrate { get; }
    }

    /// <summary>
    /// Thresholds handed, together with the screen size in millimetres, to the
    /// ConstrainedCalibrationPoint built for each sampled point.
    /// </summary>
    public struct CalibrationPointConstraint
    {
        public CalibrationPointConstraint(int minSamplesRequired, double minValidSamplesPercentage, double maxDistanceFromCalibrationPointMM, double maxStandardDeviationMM)
        {
            MinSamplesRequired = minSamplesRequired;
            MinValidSamplesPercentage = minValidSamplesPercentage;
            MaxDistanceFromCalibrationPointMM = maxDistanceFromCalibrationPointMM;
            MaxStandardDeviationMM = maxStandardDeviationMM;
        }

        public int MinSamplesRequired { get; }
        public double MinValidSamplesPercentage { get; }
        public double MaxDistanceFromCalibrationPointMM { get; }
        public double MaxStandardDeviationMM { get; }
    }

    public struct CalibrationPointResult
    {
        public CalibrationPointResult(Guid id, EyeGazeCalibrationPointData pointData)
        {
            Id = id;
            PointData = pointData;
        }

        public Guid Id { get; }
        public EyeGazeCalibrationPointData PointData { get; }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Hashing uses only Id, while equality in the Results set still uses the default
            // struct field comparison.
            return Id.GetHashCode();
        }
    }

    /// <summary>
    /// Asks the delegate to show a point at Origin. This op always succeeds.
    /// </summary>
    public struct CalibrationPointCreateOp : CalibrationRunOp
    {
        public CalibrationPointCreateOp(Guid id, EyeGaze2dPoint origin)
        {
            Id = id;
            Origin = origin;
        }

        public Guid Id { get; }
        public EyeGaze2dPoint Origin { get; }
    }

    public struct CalibrationPointRemoveOp : CalibrationRunOp
    {
        public CalibrationPointRemoveOp(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }
    }

    /// <summary>
    /// Computes and applies the data collected so far. When Notify is set, the call is wrapped in
    /// Delegate.Computing notifications.
    /// </summary>
    public struct CalibrationApplyOp : CalibrationRunOp
    {
        public CalibrationApplyOp(bool notify)
        {
            Notify = notify;
        }

        public bool Notify { get; }
    }

    /// <summary>
    /// Pauses the run for DelayMs milliseconds.
    /// </summary>
    public struct CalibrationDelayOp : CalibrationRunOp
    {
        public CalibrationDelayOp(int delayMs)
        {
            DelayMs = delayMs;
        }

        public int DelayMs { get; }
    }

    public struct CalibrationPointMoveOp : CalibrationRunOp
    {
        public CalibrationPointMoveOp(Guid id, EyeGaze2dPoint destination)
        {
            Id = id;
            Destination = destination;
        }

        public Guid Id { get; }
        public EyeGaze2dPoint Destination { get; }
    }

    /// <summary>
    /// Moves are awaited one at a time, in sequence order.
    /// </summary>
    public struct CalibrationPointMoveMultipleOp : CalibrationRunOp
    {
        public CalibrationPointMoveMultipleOp(IEnumerable<(Guid, EyeGaze2dPoint)> moves)
        {
            Moves = moves;
        }

        public IEnumerable<(Guid, EyeGaze2dPoint)> Moves { get; }
    }

    /// <summary>
    /// Completes only after every point whose Calibrate flag is set has been dwelt on and sampled.
    /// </summary>
    public struct CalibrationPointCalibrateOp : CalibrationRunOp
    {
        public CalibrationPointCalibrateOp(IEnumerable<CalibrationPoint> points)
        {
            Points = points;
        }

        public IEnumerable<CalibrationPoint> Points { get; }
    }

    /// <summary>
    /// Identifies the point by its coordinates, since RemoveCalibrationPoint takes X and Y rather
    /// than an id.
    /// </summary>
    public struct CalibrationPointUncalibrateOp : CalibrationRunOp
    {
        public CalibrationPointUncalibrateOp(EyeGaze2dPoint point)
        {
            Point = point;
        }

        public EyeGaze2dPoint Point { get; }
    }

    public class CalibrationRunner : IDisposable
    {
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<CalibrationRunner>>();

        private readonly ICalibrationService _calibrationService;
        private readonly EnabledEye _enabledEye;
        /// <summary>
        /// Points of the current calibrate op still waiting to be sampled. OnTimer removes each one
        /// as it is calibrated, and FinishRun clears the rest.
        /// </summary>
        private readonly List<ConstrainedCalibrationPoint> _constrainedPoints = new List<ConstrainedCalibrationPoint>();
        private readonly INativeAccessController _nativeAccessController;
        /// <summary>
        /// Copy of the ops consumed by Run. Ops keeps the full sequence, which GetCalibrationPoints
        /// needs after the queue has drained.
        /// </summary>
        private readonly Queue<CalibrationRunOp> _opsQueue;
        /// <summary>
        /// Drives OnTimer. It waits 5000 ms while no point is focused and 1000 ms once gaze settles
        /// on a point.
        /// </summary>
        private readonly UITimer _spinTimer;
        private readonly ISwitchService _switchService;
        /// <summary>
        /// True while the tracker samples a point, so incoming gaze samples cannot refocus points
        /// during that time.
        /// </summary>
        private bool _calibratingPoint;
        /// <summary>
        /// Pending task of the running calibrate op. It is completed by OnTimer after the last
        /// constrained point.
        /// </summary>
        private TaskCompletionSource<bool> _calibrationPointTcs;
        /// <summary>
        /// Point the gaze currently qualifies for; OnTimer calibrates it when the timer fires.
        /// </summary>
        private ConstrainedCalibrationPoint _currentConstrainedPoint;
        /// <summary>
        /// Records that this runner switched configuration mode on, so that only this runner
        /// switches it off again.
        /// </summary>
        private bool _setConfiguring;
        private State _state;
        /// <summary>
        /// Pending step wait, completed by StepEvent.
        /// </summary>
        private TaskCompletionSource<bool> _stepEventTcs;

        public CalibrationRunner(ICalibrationService calibrationService, IMainThreadDispatcher mainThreadDispatcher,
            INativeAccessController nativeAccessController,
            IEnumerable<CalibrationRunOp> ops, EnabledEye enabledEye)
        {
            if (calibrationService == null)
            {
                throw new ArgumentNullException(nameof(calibrationService), $"Attempt to open a {nameof(CalibrationRunner)} with an invalid calibration service.");
            }

            if (ops == null)
            {
                throw new ArgumentNullException(nameof(ops), $"Attempt to open a {nameof(CalibrationRunner)} with a null set of ops.");
            }

            // ops is enumerated several times here and again later through Ops, so a lazily
            // produced sequence must yield the same ops each time.
            if (ops.Count() == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(ops), $"Attempt to open a {nameof(CalibrationRunner)} with an empty set of ops.");
            }

            if (!ValidateOps(ops))
            {
                throw new ArgumentOutOfRangeException(nameof(ops), $"Attempt to open a {nameof(CalibrationRunner)} with an invalid set of ops.");
            }

            _calibrationService = calibrationService;
            _spinTimer = new UITimer(mainThreadDispatcher);
            _nativeAccessController = nativeAccessController;
            Ops = ops;
            _enabledEye = enabledEye;

            _opsQueue = new Queue<CalibrationRunOp>();

            foreach (var op in ops)
            {
                _opsQueue.Enqueue(op);
            }

            _switchService = CoreIoc.Provider.Resolve<ISwitchService>();
            // Any switch release acts as a step event; Dispose detaches this handler.
            _switchService.SwitchEvent += OnSwitchEvent;
        }

        public ICalibrationRunnerDelegate Delegate { get; set; }
        public IEnumerable<CalibrationRunOp> Ops { get; }
        /// <summary>
        /// Set by InitiateEndRun. It is null before a run ends and after a failed run.
        /// </summary>
        public HashSet<CalibrationPointResult> Results { get; private set; }

        /// <inheritdoc />
        public void Dispose()
        {
            // Detaches handlers only; a run already in progress is not cancelled.
            _calibrationService.GazePointAvailable -= CalibrationServiceGazePointAvailable;
            _switchService.SwitchEvent -= OnSwitchEvent;
        }

        public bool Prepare()
        {
            // A runner can be prepared once, only from None and only while the tracker is
            // available.
            if (!_calibrationService.IsAvailable || _state != State.None)
            {
                return false;
            }

            _state = State.Prepared;
            SetConfigurationMode(true);
            // Subscribing before Start means samples already flow when the first calibrate op sets
            // up its points.
            _calibrationService.GazePointAvailable += CalibrationServiceGazePointAvailable;

            return true;
        }

        public void Start()
        {
            if (_state != State.Prepared)
            {
                return;
            }

            if (_opsQueue.Count == 0)
            {
                return;
            }

            _state = State.Started;
            // Run is not awaited; the outcome reaches the caller through
            // Delegate.CalibrationFinished.
            Run().FireAndForget(_logger);
        }

        public Task Cancel()
        {
            // A prepared run that never started is cancelled without any delegate callback.
            if (_state == State.Prepared)
            {
                _state = State.Cancelled;
                SetConfigurationMode(false);
                _calibrationService.GazePointAvailable -= CalibrationServiceGazePointAvailable;
                return Task.CompletedTask;
            }

            if (_state == State.Started)
            {
                // A started run goes through FinishRun as a failure, which removes the remaining
                // points and notifies the delegate.
                return FinishRun(false, true);
            }

            return Task.CompletedTask;
        }

        public void StepEvent()
        {
            if (_state != State.Started)
            {
                return;
            }

            if (_stepEventTcs == null)
            {
                return;
            }

            // The field is cleared before completing the task, because the continuation may run
            // Run on to another wait op. That op then creates a fresh wait instead of finding this
            // one and passing at once.
            var stepEventTcs = _stepEventTcs;
            _stepEventTcs = null;
            stepEventTcs.TrySetResult(true);
        }

        /// <summary>
        /// This is valid only after a finished run, or to revert after a cancelled one. The tracker
        /// is stopped first. If stopping fails, the saved profile is reloaded even when revert is
        /// false, so a half-stopped calibration is never persisted.
        /// </summary>
        public async Task<bool> UpdateProfile(bool revert)
        {
            if (!_calibrationService.IsAvailable)
            {
                return false;
            }

            // Finished with revert false persists the profile, Cancelled with revert true reloads
            // it, and Cancelled with revert false returns false without touching the tracker.
            if (_state != State.Finished && !(revert && _state == State.Cancelled))
            {
                return false;
            }

            var stop = _calibrationService.StopCalibration();
            if (!stop)
            {
                _logger.LogError("Unable to stop calibration");
            }

            // The profile load or persist happens inside configuration mode, which is left again
            // before returning.
            SetConfigurationMode(true);

            if (revert || !stop)
            {
                var load = await _calibrationService.LoadEyeTrackerProfile();
                if (!load)
                {
                    _logger.LogError($"{nameof(ICalibrationService.LoadEyeTrackerProfile)} failed.");
                }

                SetConfigurationMode(false);
                return load;
            }

            var persist = await _calibrationService.PersistEyeTrackerProfile();
            if (!persist)
            {
                _logger.LogError($"{nameof(ICalibrationService.PersistEyeTrackerProfile)} failed.");
            }

            SetConfigurationMode(false);
            return persist;
        }

        /// <summary>
        /// Validate that a set of ops would create a valid calibration.
        /// In general validation means that you need at least one calibrate op, and that each
        /// dot is calibrated once and only once.
        /// </summary>
        public static bool ValidateOps(IEnumerable<CalibrationRunOp> ops)
        {
            if (ops == null)
            {
                return false;
            }

            if (ops.Count() <= 0)
            {
                return false;
            }

            var points = new List<Guid>();
            foreach (var op in ops)
            {
                // Only calibrate ops contribute ids, including points whose Calibrate flag is
                // false.
                if (op is CalibrationPointCalibrateOp)
                {
                    var calibrateOp = (CalibrationPointCalibrateOp)op;

                    foreach (var p in calibrateOp.Points)
                    {
                        points.Add(p.Id);
                    }
                }
            }

            // Example: two calibrate ops that both list id A return false, one op listing A and B
            // returns true, and ops with no calibrate points return false through the final count.
            var seenPoints = new HashSet<Guid>();
            foreach (var point in points)
            {
                if (seenPoints.Contains(point))
                {
                    // We've already seen this point... invalid calibration ops.
                    return false;
                }

                seenPoints.Add(point);
            }

            return seenPoints.Count > 0;
        }

        /// <summary>
        /// Dispatches by runtime type. An op of an unlisted type leaves success as the previous op
        /// set it, so such an op first in the queue ends the run as a failure.
        /// </summary>
        private async Task Run()
        {
            var success = false;
            while (_opsQueue.Count > 0)
            {
                var op = _opsQueue.Dequeue();
                if (op is CalibrationPointCreateOp)
                {
                    var pointCreateOp = (CalibrationPointCreateOp)op;
                    success = await Execute(pointCreateOp);
                }
                else if (op is CalibrationPointRemoveOp)
                {
                    var pointRemoveOp = (CalibrationPointRemoveOp)op;
                    success = await Execute(pointRemoveOp);
                }
                else if (op is CalibrationApplyOp)
                {
                    var applyOp = (CalibrationApplyOp)op;
                    success = await Execute(applyOp);
                }
                else if (op is CalibrationDelayOp)
                {
                    var delayOp = (CalibrationDelayOp)op;
                    success = await Execute(delayOp);
                }
                else if (op is CalibrationStepEventWaitOp)
                {
                    var stepEventWaitOp = (CalibrationStepEventWaitOp)op;
                    success = await Execute(stepEventWaitOp);
                }
                else if (op is CalibrationStartOp)
                {
                    var startCalibrationOp = (CalibrationStartOp)op;
                    success = await Execute(startCalibrationOp);
                }
                else if (op is CalibrationPointMoveOp)
                {
                    var pointMoveOp = (CalibrationPointMoveOp)op;
                    success = await Execute(pointMoveOp);
                }
                else if (op is CalibrationPointMoveMultipleOp)
                {
                    var pointMoveMultipleOp = (CalibrationPointMoveMultipleOp)op;
                    success = await Execute(pointMoveMultipleOp);
                }
                else if (op is CalibrationPointCalibrateOp)
                {
                    var calibratePointOp = (CalibrationPointCalibrateOp)op;
                    success = await Execute(calibratePointOp);
                }
                else if (op is CalibrationPointUncalibrateOp)
                {
                    var deletePointOp = (CalibrationPointUncalibrateOp)op;
                    success = await Execute(deletePointOp);
                }

                // The first failing op stops the loop. The ops after it stay queued and FinishRun
                // receives false.
                if (!success)
                {
                    break;
                }
            }

            await FinishRun(success);
        }

        /// <summary>
        /// None moves to Prepared, then to Started, then to Finished or Cancelled, and Prepared can
        /// go straight to Cancelled. No transition leads back to None.
        /// </summary>
        private enum State
        {
            None,
            Prepared,
            Started,
            Finished,
            Cancelled
        }

        private Task<bool> Execute(CalibrationPointCreateOp pointCreateOp)
        {
            // With no delegate, creating and removing points does nothing but still counts as
            // success.
            Delegate?.CreatePoint(this, pointCreateOp.Id, pointCreateOp.Origin);
            return Task.FromResult(true);
        }

        private Task<bool> Execute(CalibrationPointRemoveOp pointRemoveOp)
        {
            Delegate?.RemovePoint(this, pointRemoveOp.Id);
            return Task.FromResult(true);
        }

        private async Task<bool> Execute(CalibrationApplyOp applyOp)
        {
            if (applyOp.Notify)
            {
                Delegate?.Computing(this, true);
            }

            var apply = await _calibrationService.ComputeAndApplyCalibration();

            // Computing false is sent here only if another calibrate op is still queued. After the
            // last one, FinishRun sends the closing Computing notifications.
            if (applyOp.Notify && IsCalibrationOpUpcoming())
            {
                Delegate?.Computing(this, false);
            }

            return apply;
        }

        private async Task<bool> Execute(CalibrationDelayOp delayOp)
        {
            await Task.Delay(delayOp.DelayMs);
            return true;
        }

        private Task<bool> Execute(CalibrationStepEventWaitOp stepEventWaitOp)
        {
            // A wait that is already pending makes this op pass at once instead of stacking a
            // second wait. Otherwise the task completes only through StepEvent, with no timeout.
            if (_stepEventTcs != null)
            {
                return Task.FromResult(true);
            }

            _stepEventTcs = new TaskCompletionSource<bool>();
            return _stepEventTcs.Task;
        }

        private Task<bool> Execute(CalibrationStartOp calibrationStartOp)
        {
            if (!_calibrationService.IsAvailable)
            {
                return Task.FromResult(false);
            }

            if (!_calibrationService.StartCalibration())
            {
                _logger.LogError("Unable to start calibration.");
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        private async Task<bool> Execute(CalibrationPointMoveOp pointMoveOp)
        {
            // Without a delegate, moves are treated as successful.
            if (Delegate == null)
            {
                return true;
            }

            return await Delegate.MovePoint(this, pointMoveOp.Id, pointMoveOp.Destination);
        }

        private async Task<bool> Execute(CalibrationPointMoveMultipleOp pointMoveMultipleOp)
        {
            if (Delegate == null)
            {
                return true;
            }

            var moveResults = new List<(Guid, bool)>();
            // Every move is attempted even after one fails. Example: A succeeds and B fails, so
            // after the second move the counts are 2 and 2 and the op returns false. An empty
            // Moves sequence returns true.
            foreach (var pointMove in pointMoveMultipleOp.Moves)
            {
                var success = await Delegate.MovePoint(this, pointMove.Item1, pointMove.Item2);
                moveResults.Add((pointMove.Item1, success));

                // We're all done with our moves...
                if (moveResults.Count() == pointMoveMultipleOp.Moves.Count())
                {
                    var both = true;
                    foreach (var move in moveResults)
                    {
                        if (!move.Item2)
                        {
                            both = false;
                            break;
                        }
                    }

                    return both;
                }
            }

            return true;
        }

        private Task<bool> Execute(CalibrationPointCalibrateOp pointCalibrateOp)
        {
            // Fails when the op lists no points or another calibrate op is still pending.
            if (pointCalibrateOp.Points.Count() == 0 || _calibrationPointTcs != null)
            {
                return Task.FromResult(false);
            }

            _constrainedPoints.Clear();
            foreach (var point in pointCalibrateOp.Points)
            {
                if (point.Calibrate)
                {
                    _constrainedPoints.Add(new ConstrainedCalibrationPoint(point.Id, point.Position, point.Constraint, _calibrationService.ScreenSizeMM));
                }
            }

            // If every point has Calibrate false, the op succeeds without touching the tracker.
            if (_constrainedPoints.Count == 0)
            {
                return Task.FromResult(true);
            }

            _calibrationPointTcs = new TaskCompletionSource<bool>();

            _spinTimer.Stop();
            // If no point is focused within 5000 ms, OnTimer finds no current point and fails the
            // whole run.
            _spinTimer.Start(5000, OnTimer);

            return _calibrationPointTcs.Task;
        }

        private Task<bool> Execute(CalibrationPointUncalibrateOp pointDeleteOp)
        {
            if (!_calibrationService.IsAvailable)
            {
                _logger.LogError("Unable to remove calibration point.");
                return Task.FromResult(false);
            }

            // The tracker identifies the point to remove by its X and Y coordinates.
            if (!_calibrationService.RemoveCalibrationPoint(pointDeleteOp.Point.X, pointDeleteOp.Point.Y))
            {
                _logger.LogError("Unable to remove calibration point.");
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        private async Task FinishRun(bool success, bool cancelled = false)
        {
            // State changes first so the gaze handler ignores later samples. The handler is then
            // detached, and any points still on screen are removed through the delegate.
            _state = cancelled ? State.Cancelled : State.Finished;
            _calibrationService.GazePointAvailable -= CalibrationServiceGazePointAvailable;
            _spinTimer.Stop();
            RemoveAllConstrainedPoints();
            _calibratingPoint = false;

            if (!_calibrationService.IsAvailable)
            {
                await InitiateEndRun(false, null);
                return;
            }

            // If we failed... we're done here.
            if (!success)
            {
                await InitiateEndRun(false, null);
                return;
            }

            Delegate?.Computing(this, true);

            var data = await _calibrationService.RetrieveCalibrationData();
            // Missing or empty tracker data fails the run.
            if (data == null || data.Length == 0)
            {
                Delegate?.Computing(this, false);
                await InitiateEndRun(false, null);
                _logger.LogError("Unable to retrieve calibration data.");
                return;
            }

            var computeResult = await _calibrationService.ComputeCalibrationResult(_enabledEye, data);
            var points = GetCalibrationPoints();
            // The tracker must return exactly one result per distinct point id across all
            // calibrate ops, including points that were not sampled.
            if (computeResult == null || points.Count != computeResult.Count)
            {
                Delegate?.Computing(this, false);
                await InitiateEndRun(false, null);
                _logger.LogError("Unable to compute calibration results.");
                return;
            }

            var results = new HashSet<CalibrationPointResult>();
            // Each computed result goes to the first op point within 0.01 on both axes. Example:
            // expected (0.5, 0.1) matches a result at (0.505, 0.1), while (0.515, 0.1) matches
            // nothing and the result is dropped.
            foreach (var pointResult in computeResult)
            {
                foreach (var pair in points)
                {
                    var deltaX = Math.Abs(pointResult.Point.X - pair.Value.X);
                    var deltaY = Math.Abs(pointResult.Point.Y - pair.Value.Y);
                    // The epsilons are fairly large because the returned coordinates can lose precision,
                    // e.g. X: 0.29050156 where 0.29050200 was expected.
                    if (deltaX < 0.01f && deltaY < 0.01f)
                    {
                        results.Add(new CalibrationPointResult(pair.Key, pointResult));
                        break;
                    }
                }
            }

            // If we only got partial results... fail for now? We could eventually be tolerant to any result set...
            var result = results.Count == points.Count;
            Delegate?.Computing(this, false);
            await InitiateEndRun(result, result ? results : null);
        }

        /// <summary>
        /// Fires 1000 ms after gaze settles on a point, or 5000 ms after focus is lost or a
        /// calibrate op starts. Without a focused point, the run fails.
        /// </summary>
        private async void OnTimer()
        {
            _spinTimer.Stop();

            if (_currentConstrainedPoint == null)
            {
                FinishRun(false, false).FireAndForget(_logger);
                return;
            }

            var index = _constrainedPoints.FindIndex(item => item.Id == _currentConstrainedPoint.Id);
            if (index == -1)
            {
                FinishRun(false, false).FireAndForget(_logger);
                _logger.LogError("The current calibration point could not be found for the calibration");
                return;
            }

            var pointToCalibrate = _currentConstrainedPoint;
            // The point leaves the pending list before sampling, so gaze samples cannot focus it
            // again.
            _constrainedPoints.RemoveAt(index);
            _currentConstrainedPoint = null;

            _calibratingPoint = true;
            // A tracker that is unavailable or refuses the point fails the run, after the point is
            // taken off screen.
            if (!_calibrationService.IsAvailable || !_calibrationService.CalibratePoint(pointToCalibrate.Position.X, pointToCalibrate.Position.Y))
            {
                Delegate?.RemovePoint(this, pointToCalibrate.Id);
                FinishRun(false, false).FireAndForget(_logger);
                return;
            }

            if (Delegate != null)
            {
                // The point stays on screen while the delegate's activation runs, and
                // _calibratingPoint blocks gaze handling until it finishes.
                await Delegate.ActivatePoint(this, pointToCalibrate.Id);
                Delegate.RemovePoint(this, pointToCalibrate.Id);
            }

            _calibratingPoint = false;

            // After the last point, the pending calibrate op completes and Run continues.
            // Otherwise a new 5000 ms wait for the next focus begins.
            if (_constrainedPoints.Count == 0 && _calibrationPointTcs != null)
            {
                _calibrationPointTcs.SetResult(true);
                _calibrationPointTcs = null;
            }
            else
            {
                _spinTimer.Stop();
                _spinTimer.Start(5000, OnTimer);
            }
        }

        private void CalibrationServiceGazePointAvailable(GazePoint gazePoint)
        {
            // Ignored while no points are pending, the run is not started, or a point is being
            // sampled.
            if (_constrainedPoints.Count <= 0 || _state != State.Started || _calibratingPoint)
            {
                return;
            }

            var constrainedPoints = new List<ConstrainedCalibrationPoint>();

            foreach (var constrainedPoint in _constrainedPoints)
            {
                // Every pending point is updated with each sample, not only the focused one.
                constrainedPoint.Update(gazePoint.IsValid, gazePoint.Position);
                if (constrainedPoint.CanCalibrate)
                {
                    constrainedPoints.Add(constrainedPoint);
                }
            }

            if (constrainedPoints.Count == 0)
            {
                // If no point qualifies and none was focused, the running timer is left alone.
                if (_currentConstrainedPoint == null)
                {
                    return;
                }

                // Losing focus switches back to the 5000 ms timeout.
                Delegate?.UnfocusPoint(this, _currentConstrainedPoint.Id);
                _currentConstrainedPoint = null;
                _spinTimer.Stop();
                _spinTimer.Start(5000, OnTimer);
            }
            else
            {
                // When several points qualify, the one latest in list order wins. Example: A and B
                // both qualify, so B is focused.
                var point = constrainedPoints[constrainedPoints.Count - 1];
                var pointId = point.Id;
                if (pointId == _currentConstrainedPoint?.Id)
                {
                    // Gaze still on the same point leaves the 1000 ms timer running, so the dwell
                    // is not restarted.
                    return;
                }

                if (_currentConstrainedPoint != null)
                {
                    Delegate?.UnfocusPoint(this, _currentConstrainedPoint.Id);
                }

                _currentConstrainedPoint = point;
                Delegate?.FocusPoint(this, _currentConstrainedPoint.Id);
                _spinTimer.Stop();
                // A newly focused point gets a fresh 1000 ms dwell before OnTimer calibrates it.
                _spinTimer.Start(1000, OnTimer);
            }
        }

        private Task InitiateEndRun(bool success, HashSet<CalibrationPointResult> results)
        {
            Results = results;
            // Without a delegate, apply is false.
            var apply = Delegate?.CalibrationFinished(this, success, results) ?? false;

            // When the run succeeded and the delegate declines, the profile is left as is and only
            // configuration mode is exited.
            if (success && !apply)
            {
                SetConfigurationMode(false);
                return Task.CompletedTask;
            }

            if (apply)
            {
                // If the delegate chooses to apply, success persists the profile and failure
                // reverts it. With failure and no apply, nothing further happens.
                return UpdateProfile(!success);
            }

            return Task.CompletedTask;
        }

        private Dictionary<Guid, EyeGaze2dPoint> GetCalibrationPoints()
        {
            var points = new Dictionary<Guid, EyeGaze2dPoint>();

            // Reads Ops rather than the queue, which Run has already drained. The same id in
            // several ops would keep the last position.
            foreach (var op in Ops)
            {
                if (op is CalibrationPointCalibrateOp)
                {
                    var calibrateOp = (CalibrationPointCalibrateOp)op;

                    foreach (var point in calibrateOp.Points)
                    {
                        points[point.Id] = point.Position;
                    }
                }
            }

            return points;
        }

        private void RemoveAllConstrainedPoints()
        {
            foreach (var constrainedPoint in _constrainedPoints)
            {
                // Takes each unsampled point off the delegate's display.
                Delegate?.RemovePoint(this, constrainedPoint.Id);
            }

            _constrainedPoints.Clear();
            _currentConstrainedPoint = null;
        }

        private bool IsCalibrationOpUpcoming()
        {
            // Scans only the ops that have not been dequeued yet.
            var arr = _opsQueue.ToArray();
            foreach (var op in arr)
            {
                if (op is CalibrationPointCalibrateOp)
                {
                    return true;
                }
            }

            return false;
        }

        private void OnSwitchEvent(int id, bool pressed)
        {
            // Only releases count, from any switch id.
            if (pressed)
            {
                return;
            }

            StepEvent();
        }

        private void SetConfigurationMode(bool configuring)
        {
            if (configuring)
            {
                // Configuration mode is entered only when native access is both supported and
                // enabled.
                if (_nativeAccessController.IsNativeAccessSupported && _nativeAccessController.IsNativeAccessEnabled)
                {
                    _calibrationService.SetConfigurationMode(true);
                    _setConfiguring = true;
                }
            }
            else
            {
                // Switches off only what this runner switched on, so repeated calls with false do
                // nothing.
                if (_setConfiguring)
                {
                    _calibrationService.SetConfigurationMode(false);
                    _setConfiguring = false;
                }
            }
        }
    }
}
