using System;
using Briteza.DataStructures;

namespace Snap.Core.Common
{
    /// <summary>
    /// One horizontal or vertical edge of a scan group outline. Outline cells are inset from the grid
    /// lines, so the facing edges of two neighbouring cells lie <see cref="Tolerance"/> apart; such
    /// edges compare equal, which lets the helper drop the edges inside a group.
    /// </summary>
    public readonly struct ScanGroupOutlineLine : IEquatable<ScanGroupOutlineLine>
    {
        /// <summary>
        /// Twice the 2.5 inset of an outline cell, plus rounding slack.
        /// </summary>
        public const float Tolerance = 5.5f;

        /// <summary>
        /// How far a grid point may lie from an edge (the 2.5 inset) and still be on it.
        /// </summary>
        private const float PointTolerance = 3f;

        public ScanGroupOutlineLine(float x1, float y1, float x2, float y2, BritezaColor color, int renderOrder)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
            Color = color;
            RenderOrder = renderOrder;
        }

        public float X1 { get; }

        public float Y1 { get; }

        public float X2 { get; }

        public float Y2 { get; }

        public BritezaColor Color { get; }

        /// <summary>
        /// Lines of later screens are drawn over earlier ones; joining segments use 0.
        /// </summary>
        public int RenderOrder { get; }

        public bool IsHorizontal()
        {
            return Math.Abs(Y1 - Y2) < float.Epsilon;
        }

        /// <summary>
        /// True when both lines run the same way along the same grid line.
        /// </summary>
        public static bool AreInline(ScanGroupOutlineLine line1, ScanGroupOutlineLine line2)
        {
            if (line1.IsHorizontal() != line2.IsHorizontal())
            {
                return false;
            }

            return line1.IsHorizontal()
                ? Math.Abs(line1.Y1 - line2.Y1) <= Tolerance
                : Math.Abs(line1.X1 - line2.X1) <= Tolerance;
        }

        /// <summary>
        /// True when the point lies on the line, allowing for the inset of the outline.
        /// </summary>
        public bool ContainsPoint(BritezaPoint point)
        {
            if (IsHorizontal())
            {
                return Math.Abs(point.Y - Y1) <= PointTolerance &&
                       point.X >= Math.Min(X1, X2) - PointTolerance &&
                       point.X <= Math.Max(X1, X2) + PointTolerance;
            }

            return Math.Abs(point.X - X1) <= PointTolerance &&
                   point.Y >= Math.Min(Y1, Y2) - PointTolerance &&
                   point.Y <= Math.Max(Y1, Y2) + PointTolerance;
        }

        /// <summary>
        /// The end of the line nearest to the point.
        /// </summary>
        public BritezaPoint LineCoordinatesNearPoint(BritezaPoint point)
        {
            var distance1 = Square(X1 - point.X) + Square(Y1 - point.Y);
            var distance2 = Square(X2 - point.X) + Square(Y2 - point.Y);
            return distance1 <= distance2 ? new BritezaPoint(X1, Y1) : new BritezaPoint(X2, Y2);
        }

        public bool Equals(ScanGroupOutlineLine other)
        {
            if (!object.Equals(Color, other.Color) || IsHorizontal() != other.IsHorizontal())
            {
                return false;
            }

            // The ends may be given in either order.
            return (Near(X1, other.X1) && Near(Y1, other.Y1) && Near(X2, other.X2) && Near(Y2, other.Y2)) ||
                   (Near(X1, other.X2) && Near(Y1, other.Y2) && Near(X2, other.X1) && Near(Y2, other.Y1));
        }

        public override bool Equals(object obj)
        {
            return obj is ScanGroupOutlineLine other && Equals(other);
        }

        /// <summary>
        /// Equal lines may differ by up to the tolerance, so only the color and direction are hashed.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(Color, IsHorizontal());
        }

        private static bool Near(float a, float b)
        {
            return Math.Abs(a - b) <= Tolerance;
        }

        private static float Square(float value)
        {
            return value * value;
        }
    }
}
