/*
 * Immutable box given by eight three-dimensional corner points, four on the front face and four on
 * the back, each named upper or lower and left or right.
 */
namespace Snap.Core.Services
{
    public struct EyeGazeTrackBox
    {
        /// <summary>
        /// Order is front upper-left, upper-right, lower-left, lower-right, then the back face in
        /// the same order; every argument has the same type, so a misordered call still compiles.
        /// </summary>
        public EyeGazeTrackBox(EyeGaze3dPoint frontUpperLeft, EyeGaze3dPoint frontUpperRight, EyeGaze3dPoint frontLowerLeft,
            EyeGaze3dPoint frontLowerRight, EyeGaze3dPoint backUpperLeft, EyeGaze3dPoint backUpperRight, EyeGaze3dPoint backLowerLeft,
            EyeGaze3dPoint backLowerRight)
        {
            FrontUpperLeft = frontUpperLeft;
            FrontUpperRight = frontUpperRight;
            FrontLowerLeft = frontLowerLeft;
            FrontLowerRight = frontLowerRight;
            BackUpperLeft = backUpperLeft;
            BackUpperRight = backUpperRight;
            BackLowerLeft = backLowerLeft;
            BackLowerRight = backLowerRight;
        }

        public EyeGaze3dPoint FrontUpperLeft { get; }
        public EyeGaze3dPoint FrontUpperRight { get; }
        public EyeGaze3dPoint FrontLowerLeft { get; }
        public EyeGaze3dPoint FrontLowerRight { get; }
        public EyeGaze3dPoint BackUpperLeft { get; }
        public EyeGaze3dPoint BackUpperRight { get; }
        public EyeGaze3dPoint BackLowerLeft { get; }
        public EyeGaze3dPoint BackLowerRight { get; }
    }
}
