using Snap.Core.IO;
using Snap.Core.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// Methods implemented by the clients to support the CalibrationRunner facility.
    /// The runner is able to shrink and enlarge the number of points to produce calibration
    /// points and ask for gaze results against all of them.  But, for the most part, invocations
    /// against client methods work against one calibration point at a time.  The interface
    /// works against a very small state machine based on certain commands that are given to the 
    /// runner (i.e., Focus, Blur, Remove, Compute, Move, Create, Activate) and clients implement 
    /// this interface to support that signalling.
    /// </summary>
    public interface ICalibrationRunnerDelegate
    {
        /// <summary>
        /// Client is supposed to create a calibration point
        /// </summary>
        /// <param name="calibrationRunner">The calibration runner who needs a new point created.</param>
        /// <param name="pointId">The identifier of the point who needs to be displayed.</param>
        /// <param name="position">The position the point should be displayed at.</param>
        void CreatePoint(CalibrationRunner calibrationRunner, Guid pointId, EyeGaze2dPoint position);

        /// <summary>
        /// Client is supposed to remove a calibration point
        /// </summary>
        /// <param name="calibrationRunner">The calibration runner who needs a point removed.</param>
        /// <param name="pointId">The identifier of the point that should be removed.</param>
        void RemovePoint(CalibrationRunner calibrationRunner, Guid pointId);

        /// <summary>
        /// Client is supposed to move a calibration point
        /// </summary>
        /// <param name="calibrationRunner">The calibration runner who needs a point moved.</param>
        /// <param name="pointId">The identifier of the point that should be moved.</param>
        /// <param name="toPosition">The new position for the point to be.</param>
        /// <returns>true If successful</returns>
        Task<bool> MovePoint(CalibrationRunner calibrationRunner, Guid pointId, EyeGaze2dPoint toPosition);

        /// <summary>
        /// Client is supposed to focus a point.  This is often done by enlarging it or putting a 
        /// border around it.  Only one point will be focused at a time.
        /// </summary>
        /// <param name="calibrationRunner">The calibration runner who needs a point focused.</param>
        /// <param name="pointId">The identifier of the point that should be focused.</param>
        void FocusPoint(CalibrationRunner calibrationRunner, Guid pointId);

        /// <summary>
        /// Client is supposed to unfocus a point.  This is often done by restoring the default 
        /// presentation of the point.  <br /> Only one point will be focused at a time.
        /// </summary>
        /// <param name="calibrationRunner">The calibration runner who needs a point unfocused.</param>
        /// <param name="pointId">The identifier of the point that should be unfocused.</param>
        void UnfocusPoint(CalibrationRunner calibrationRunner, Guid pointId);

        /// <summary>
        /// Client is supposed to initiate the gaze behavior as defined for the gaze denoted to be most 
        /// effective at calibration.  For example, in Windows Eye Tracker, the activated point
        /// acquire eye gazes by moving in a circular motion.  In Snap, the prompting tiles flash
        /// on the screen.   Typically, the promptingeye gaze type enumeration specifies promptingeye gaze types 
        /// that are suited for calibration.
        /// </summary>
        /// <param name="calibrationRunner"></param>
        /// <param name="pointId">The identifier of the point that should be activated.</param>
        Task<bool> ActivatePoint(CalibrationRunner calibrationRunner, Guid pointId);

        /// <summary>
        /// Client is supposed to describe to the user that the system is currently computing the transformation
        /// matrix.
        /// </summary>
        /// <param name="calibrationRunner"></param>
        /// <param name="computing">True if the calibration runner is in compute state.</param>
        void Computing(CalibrationRunner calibrationRunner, bool computing);

        /// <summary>
        /// The calibration runner is terminating and the client should update the UI to go back to the 
        /// default state.
        /// </summary>
        /// <param name="calibrationRunner"></param>
        /// <param name="success">True if the calibration runner finished successfully.</param>
        /// <param name="results">The set of results; may be null if calibration was terminated abruptly.</param>
        /// <returns>True to indicate you're ready for the calibration runner to wrap up by disposing and invoking OnCalibrationFinished</returns>
        bool CalibrationFinished(CalibrationRunner calibrationRunner, bool success, HashSet<CalibrationPointResult> results);
    }

}
