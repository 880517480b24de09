/*
 * Describes one calibration target: the target point, then for each eye a status and the point
 * that eye's data mapped to.
 */
namespace Snap.Core.Services
{
    public struct EyeGazeCalibrationPointData
    {
        /// <summary>
        /// Default with every point at (0, 0) and both eye statuses Invalid; as a struct, each read
        /// of it yields a copy.
        /// </summary>
        public static EyeGazeCalibrationPointData Empty = new EyeGazeCalibrationPointData(
            new EyeGaze2dPoint(0, 0),
            CalibrationPointStatus.Invalid,
            new EyeGaze2dPoint(0, 0),
            CalibrationPointStatus.Invalid,
            new EyeGaze2dPoint(0, 0));

        /// <summary>
        /// Arguments alternate status then mapping per eye, left before right; both mappings share
        /// one type, so swapping them still compiles.
        /// </summary>
        public EyeGazeCalibrationPointData(EyeGaze2dPoint point, CalibrationPointStatus leftEyeStatus,
            EyeGaze2dPoint leftEyeMapping, CalibrationPointStatus rightEyeStatus, EyeGaze2dPoint rightEyeMapping)
        {
            Point = point;
            LeftEyeStatus = leftEyeStatus;
            LeftEyeMapping = leftEyeMapping;
            RightEyeStatus = rightEyeStatus;
            RightEyeMapping = rightEyeMapping;
        }

        public EyeGaze2dPoint Point { get; }
        public CalibrationPointStatus LeftEyeStatus { get; }
        public EyeGaze2dPoint LeftEyeMapping { get; }
        public CalibrationPointStatus RightEyeStatus { get; }
        public EyeGaze2dPoint RightEyeMapping { get; }
    }
}
