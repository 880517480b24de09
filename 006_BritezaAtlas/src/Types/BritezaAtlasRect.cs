/*
 * Immutable float rectangle with Left, Top, Width and Height, plus containment, intersection and
 * union helpers.
 */
using System;

namespace Briteza.Atlas.Types
{
    public struct BritezaAtlasRect
    {
        public static BritezaAtlasRect Empty = new BritezaAtlasRect(0f, 0f, 0f, 0f);

        public BritezaAtlasRect(float left, float top, float width, float height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public float Left { get; }
        public float Top { get; }
        public float Width { get; }
        public float Height { get; }

        public float Right => Left + Width;
        public float Bottom => Top + Height;

        /// <summary>
        /// Zero or negative width or height counts as empty.
        /// </summary>
        public bool IsEmpty => Width <= 0 || Height <= 0;

        public bool Contains(BritezaAtlasRect rect)
        {
            // Edges are inclusive, so a rectangle contains itself.
            return Left <= rect.Left && rect.Left + rect.Width <= Left + Width && Top <= rect.Top &&
                   rect.Top + rect.Height <= Top + Height;
        }
        public bool Contains(BritezaAtlasPoint pt)
        {
            // Strict comparisons: a point exactly on an edge is not contained.
            return pt.X > Left && pt.X < Left + Width && pt.Y > Top && pt.Y < Top + Height;
        }

        public static BritezaAtlasRect Intersect(BritezaAtlasRect a, BritezaAtlasRect b)
        {
            var left = Math.Max(a.Left, b.Left);
            var right = Math.Min(a.Left + a.Width, b.Left + b.Width);
            var top = Math.Max(a.Top, b.Top);
            var bottom = Math.Min(a.Top + a.Height, b.Top + b.Height);
            // Touching rectangles give a zero-width or zero-height result. When there is no
            // overlap at all, an all-zero rectangle is returned, equal to Empty.
            if (right >= left && bottom >= top)
            {
                return new BritezaAtlasRect(left, top, right - left, bottom - top);
            }
            return new BritezaAtlasRect();
        }

        public static BritezaAtlasRect Union(BritezaAtlasRect a, BritezaAtlasRect b)
        {
            // Builds the bounding box of both rectangles, including empty ones: Union(Empty,
            // (10,10,5,5)) gives (0,0,15,15).
            var left = Math.Min(a.Left, b.Left);
            var right = Math.Max(a.Left + a.Width, b.Left + b.Width);
            var top = Math.Min(a.Top, b.Top);
            var bottom = Math.Max(a.Top + a.Height, b.Top + b.Height);
            return new BritezaAtlasRect(left, top, right - left, bottom - top);
        }
    }
}
