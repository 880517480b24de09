/*
 * Builds calibration scripts as ordered lists of run ops: a start op, then for each point a create
 * (and move from the previous point), a wait or delay, a calibrate op and a short delay, and
 * finally an apply op. CalibrationInfo holds a default five-point script. CreateImprovementOps
 * turns an earlier script into one that keeps the unselected points and recalibrates the selected
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.Services.Impl;

namespace Snap.Core.EntityModel
{
    public struct CalibrationInfo
    {
	    public CalibrationInfo(Services.EnabledEye enabledEye)
	    {
		    // Always the five fixed positions, in order, timed by delays rather than step events.
		    Ops = CreateSimpleCalibrationOps(5, false, false);
		    EnabledEye = enabledEye;
	    }

	    public IEnumerable<CalibrationRunOp> Ops { get; }

	    public Services.EnabledEye EnabledEye { get; }

	    /// <summary>
	    /// Centre first, then the four corners set 0.1 in from each edge.
	    /// </summary>
	    private static readonly Services.EyeGaze2dPoint[] _simpleFivePointPositions = new[]
	    {
		    new Services.EyeGaze2dPoint(0.5f, 0.5f),
		    new Services.EyeGaze2dPoint(0.1f, 0.1f),
		    new Services.EyeGaze2dPoint(0.9f, 0.1f),
		    new Services.EyeGaze2dPoint(0.1f, 0.9f),
		    new Services.EyeGaze2dPoint(0.9f, 0.9f),
	    };

	    private static List<CalibrationRunOp> CreateSimpleCalibrationOps(int numPoints, bool stepThrough,
		    bool randomize)
	    {
		    var ops = new List<CalibrationRunOp>();

		    ops.Add(new CalibrationStartOp());

		    if (numPoints == 1)
		    {
			    ops.AddRange(CalibrationHelper.CreateSinglePointSimple(null, new Services.EyeGaze2dPoint(0.5f, 0.5f),
				    stepThrough));
		    }
		    else
		    {
			    var positions = numPoints == 5 ? _simpleFivePointPositions : _simpleFivePointPositions;

			    if (randomize)
			    {
				    positions.Shuffle(new Random());
			    }

			    // The first point appears at its target, and each later one appears at the
			    // previous position and moves. Five points give 1 start + 4 + 4×5 + 1 apply = 26
			    // ops.
			    ops.AddRange(CalibrationHelper.CreateSinglePointSimple(null, positions[0], stepThrough));

			    for (int i = 1; i < positions.Length; i++)
			    {
				    ops.AddRange(CalibrationHelper.CreateSinglePointSimple(positions[i - 1], positions[i], stepThrough));
			    }
		    }

		    ops.Add(new CalibrationApplyOp());

		    return ops;
	    }
    }

    public static class CalibrationHelper
    {
	    /// <summary>
	    /// Only calibrate ops of the source are read. Points not listed in pointsToImporve are
	    /// re-emitted as standalone calibrate ops with the flags set false. Listed points get an
	    /// uncalibrate op and are queued for a new run. Returns null when nothing is selected. The
	    /// result has no start op and ends with an apply op built with true.
	    /// </summary>
	    public static List<CalibrationRunOp> CreateImprovementOps(IEnumerable<CalibrationRunOp> sourceOps,
		    Guid[] pointsToImporve, bool stepThrough, bool randomize)
	    {
		    var newOps = new List<CalibrationRunOp>();

		    var improvePositions = new List<Tuple<Services.EyeGaze2dPoint, CalibrationPointConstraint?>>();

		    foreach (var op in sourceOps)
		    {
			    if (op is CalibrationPointCalibrateOp calibrateOp)
			    {
				    foreach (var point in calibrateOp.Points)
				    {
					    var shouldImprove = pointsToImporve.Contains(point.Id);

					    if (!shouldImprove)
					    {
						    newOps.Add(new CalibrationPointCalibrateOp(new List<CalibrationPoint>
						    {
							    new CalibrationPoint(point.Id, point.Position, false, null, false)
						    }));
					    }
					    else
					    {
						    // Inserting at index 0 puts every uncalibrate op ahead of the kept
						    // points, in reverse of their source order.
						    newOps.Insert(0, new CalibrationPointUncalibrateOp(point.Position));
						    improvePositions.Add(new Tuple<Services.EyeGaze2dPoint, CalibrationPointConstraint?>(point.Position, point.Constraint));
					    }
				    }
				    
			    }
		    }

		    if (improvePositions.Count == 0)
		    {
			    return null;
		    }

		    // Orders row by row: positions whose Y differs by more than 0.01 go by Y, otherwise by
		    // X. For example (0.9, 0.1) comes before (0.1, 0.9), while (0.9, 0.5) and (0.1, 0.505)
		    // count as one row, so X puts (0.1, 0.505) first.
		    improvePositions.Sort((pos1, pos2) => {
			    var yDiff = pos1.Item1.Y - pos2.Item1.Y;
			    if (Math.Abs(yDiff) > 0.01)
			    {
				    return yDiff < 0 ? -1 : 1;
			    }

			    return pos1.Item1.X - pos2.Item1.X < 0 ? -1 : 1;
		    }
		    );

		    if (randomize)
		    {
			    improvePositions.Shuffle(new Random());   
		    }

		    Services.EyeGaze2dPoint? lastPoint = null;
		    foreach (var pos in improvePositions)
		    {
			    newOps.AddRange(CreateSinglePointSimple(lastPoint, pos.Item1, stepThrough));
			    lastPoint = pos.Item1;
		    }

		    newOps.Add(new CalibrationApplyOp(true));

		    return newOps;
	    }

	    /// <summary>
	    /// Each call makes a fresh point id. A point that moves from an origin gets a delay of
	    /// 1000, and one created in place gets 1500, unless stepThrough waits for a step event
	    /// instead. A delay of 500 always follows the calibrate op.
	    /// </summary>
	    public static List<CalibrationRunOp> CreateSinglePointSimple(Services.EyeGaze2dPoint? origin,
		    Services.EyeGaze2dPoint destination, bool stepThrough)
	    {
		    var pointId = Guid.NewGuid();

		    var ops = new List<CalibrationRunOp>();

		    if (origin.HasValue)
		    {
			    ops.Add(new CalibrationPointCreateOp(pointId, origin.Value));
			    ops.Add(new CalibrationPointMoveOp(pointId, destination));
		    }
		    else
		    {
			    ops.Add(new CalibrationPointCreateOp(pointId, destination));
		    }

		    if (stepThrough)
		    {
			    ops.Add(new CalibrationStepEventWaitOp());
		    }
		    else
		    {
			    ops.Add(new CalibrationDelayOp(origin.HasValue ? 1000 : 1500));
		    }

		    ops.Add(new CalibrationPointCalibrateOp(new List<CalibrationPoint>
		    {
			    new CalibrationPoint(pointId, destination, true, null, true)
		    }));

		    ops.Add(new CalibrationDelayOp(500));

		    return ops;
	    }
    }
}
