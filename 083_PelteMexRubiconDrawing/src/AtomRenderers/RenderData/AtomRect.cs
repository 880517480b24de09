/*
 * Holds an integer rectangle and converts it to and from System.Drawing types. A Rectangle comes
 * in by the constructor or an explicit cast, and the rectangle goes out as a RectangleF.
 */
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// An integer rectangle as the renderers receive it.
    /// </summary>
    public struct AtomRect
    {
        public AtomRect(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public AtomRect(Rectangle rect) : this(rect.X, rect.Y, rect.Width, rect.Height)
        {
        }

        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public static explicit operator AtomRect(Rectangle rect)
        {
            return new AtomRect(rect);
        }

        /// <summary>
        /// Each int widens to float, so magnitudes above 2^24 may round to the nearest float.
        /// </summary>
        public static explicit operator RectangleF(AtomRect rect)
        {
            return new RectangleF(rect.X, rect.Y, rect.Width, rect.Height);
        }
    }
}
