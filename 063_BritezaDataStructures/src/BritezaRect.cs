using System;

namespace Briteza.DataStructures
{
    /// <summary>
    /// Float rectangle held as left, top, width and height, with y growing downward. Right and
    /// Bottom are derived from these.
    /// </summary>
    public struct BritezaRect : IEquatable<BritezaRect>
    {
        /// <summary>
        /// The all-zero rect. It reports IsEmpty, and callers use it to mean "no rect" or "the
        /// whole page".
        /// </summary>
        public static readonly BritezaRect Empty = new BritezaRect(0f, 0f, 0f, 0f);

        public BritezaRect(float left, float top, float width, float height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public BritezaRect(BritezaPoint location, BritezaSize size)
            : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        public float Left { get; }

        public float Top { get; }

        public float Width { get; }

        public float Height { get; }

        public float Right => Left + Width;

        public float Bottom => Top + Height;

        public BritezaPoint Location => new BritezaPoint(Left, Top);

        public BritezaSize Size => new BritezaSize(Width, Height);

        /// <summary>
        /// Zero or negative width or height counts as empty, so an Intersect result that only
        /// touches an edge is empty.
        /// </summary>
        public bool IsEmpty => Width <= 0 || Height <= 0;

        /// <summary>
        /// Shared edges count as inside, so a rect contains itself and a zero-size rect on its
        /// border.
        /// </summary>
        public bool Contains(BritezaRect rect)
        {
            return Left <= rect.Left && rect.Left + rect.Width <= Left + Width && Top <= rect.Top &&
                   rect.Top + rect.Height <= Top + Height;
        }

        /// <summary>
        /// Rounds each of left, top, width and height to the nearest whole number, halves to even.
        /// </summary>
        public BritezaRect Round()
        {
            return new BritezaRect(MathF.Round(Left), MathF.Round(Top), MathF.Round(Width), MathF.Round(Height));
        }

        public static BritezaRect Intersect(BritezaRect a, BritezaRect b)
        {
            var left = Math.Max(a.Left, b.Left);
            var right = Math.Min(a.Left + a.Width, b.Left + b.Width);
            var top = Math.Max(a.Top, b.Top);
            var bottom = Math.Min(a.Top + a.Height, b.Top + b.Height);
            // Rects that only touch give a zero-size result, and disjoint ones give Empty. For
            // example, (0,0,10,10) and (10,0,5,5) give (10,0,0,5).
            if (right >= left && bottom >= top)
            {
                return new BritezaRect(left, top, right - left, bottom - top);
            }
            return Empty;
        }

        public bool Equals(BritezaRect other)
        {
            return Left == other.Left && Top == other.Top && Width == other.Width && Height == other.Height;
        }

        public override bool Equals(object obj)
        {
            return obj is BritezaRect other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Left, Top, Width, Height);
        }

        public static bool operator ==(BritezaRect a, BritezaRect b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(BritezaRect a, BritezaRect b)
        {
            return !a.Equals(b);
        }
    }
}
