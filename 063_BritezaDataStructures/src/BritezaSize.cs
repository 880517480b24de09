using System;

namespace Briteza.DataStructures
{
    /// <summary>
    /// Float width and height. Nothing checks the sign: callers pass -1 as a marker, e.g. for a
    /// width left to the aspect ratio or for "no target size".
    /// </summary>
    public struct BritezaSize : IEquatable<BritezaSize>
    {
        public BritezaSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; }

        public float Height { get; }

        /// <summary>
        /// Drops the fractions of both dimensions, so (10.9, 5.5) becomes (10, 5).
        /// </summary>
        public BritezaSize Floor()
        {
            return new BritezaSize(MathF.Floor(Width), MathF.Floor(Height));
        }

        public bool Equals(BritezaSize other)
        {
            return Width == other.Width && Height == other.Height;
        }

        public override bool Equals(object obj)
        {
            return obj is BritezaSize other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Width, Height);
        }
    }
}
