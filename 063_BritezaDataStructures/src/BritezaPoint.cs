using System;

namespace Briteza.DataStructures
{
    /// <summary>
    /// Float point in the layout's coordinates, with y growing downward.
    /// </summary>
    public struct BritezaPoint : IEquatable<BritezaPoint>
    {
        public BritezaPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }

        public float Y { get; }

        /// <summary>
        /// Rounds both coordinates to the nearest whole number, halves to even.
        /// </summary>
        public BritezaPoint Round()
        {
            return new BritezaPoint(MathF.Round(X), MathF.Round(Y));
        }

        public bool Equals(BritezaPoint other)
        {
            return X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            return obj is BritezaPoint other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(X, Y);
        }
    }
}
