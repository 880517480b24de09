/*
 * Immutable float X, Y, Z point from which the track box and eye positions are built.
 */
namespace Snap.Core.Services
{
    public struct EyeGaze3dPoint
    {
        public EyeGaze3dPoint(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float X { get; }
        public float Y { get; }
        public float Z { get; }
    }
}
