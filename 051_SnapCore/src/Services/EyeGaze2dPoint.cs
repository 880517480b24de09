/*
 * Immutable two-dimensional gaze coordinate holding float X and Y values.
 */
namespace Snap.Core.Services
{
    public struct EyeGaze2dPoint
    {
        public EyeGaze2dPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }
        public float Y { get; }
    }
}
