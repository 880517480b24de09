/*
 * Holds a floating-point width and height. An explicit cast takes a System.Drawing Size and widens
 * its integer width and height to float.
 */
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// A width and height in floating point.
    /// </summary>
    public struct AtomSizeF
    {
        public AtomSizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; set; }
        public float Height { get; set; }

        public static explicit operator AtomSizeF(Size size)
        {
            return new AtomSizeF(size.Width, size.Height);
        }
    }
}
