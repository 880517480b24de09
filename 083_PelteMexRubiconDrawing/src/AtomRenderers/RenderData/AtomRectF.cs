/*
 * Holds a floating-point rectangle, built from its four values or from a System.Drawing RectangleF
 * by the constructor or an explicit cast. No conversion back is defined.
 */
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// A rectangle in floating point.
    /// </summary>
    public struct AtomRectF
    {
        public AtomRectF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Chains to the four-value constructor, so both ways of building set the same properties.
        /// </summary>
        public AtomRectF(RectangleF rect) : this(rect.X, rect.Y, rect.Width, rect.Height)
        {
        }

        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }

        public static explicit operator AtomRectF(RectangleF rect)
        {
            return new AtomRectF(rect);
        }
    }
}
