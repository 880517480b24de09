/*
 * Immutable float rectangle given by left, top, width and height, with derived right and bottom
 * edges, an emptiness test, containment and intersection.
 */
using System;

namespace Briteza.Access
{
	public struct BritezaAccessRect
	{
		public BritezaAccessRect(float left, float top, float width, float height)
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

		public float Right
		{
			get { return Left + Width; }
		}

		public float Bottom
		{
			get { return Top + Height; }
		}

		public bool IsEmpty
		{
			// Empty when width is not positive or height is zero or negative.
			get { return !(Width > 0) || (Height <= 0); }
		}

		public bool Contains(BritezaAccessRect rect)
		{
			// Edges count as inside, so a rect contains itself.
			return (Left <= rect.Left) && (rect.Left + rect.Width <= Left + Width) &&
				(Top <= rect.Top) && (rect.Top + rect.Height <= Top + Height);
		}
		
		public static BritezaAccessRect Intersect(BritezaAccessRect a, BritezaAccessRect b)
		{
			float newLeft   = Math.Max(a.Left, b.Left);
			float newRight  = Math.Min(a.Left + a.Width,  b.Left + b.Width);
			float newTop    = Math.Max(a.Top, b.Top);
			float newBottom = Math.Min(a.Top + a.Height,  b.Top + b.Height);

			// Rects that only touch give a zero-size result, and with no overlap the default
			// all-zero rect is returned. Example: (0,0,10,10) and (5,5,10,10) give (5,5,5,5).
			if (newRight >= newLeft && newBottom >= newTop)
			{
				return new BritezaAccessRect(newLeft, newTop, newRight - newLeft, newBottom - newTop);
			}

			return new BritezaAccessRect();
		}
	}
}
