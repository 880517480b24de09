/*
 * Carries the stroke settings that shape classes take as their Pen or Outline, set one property at
 * a time or through the colour-and-width constructor.
 */
using System.Drawing;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// An outline: colour, width and line style.
    /// </summary>
    public class Pen
    {
        public Pen()
        {
        }

        /// <summary>
        /// LineStyle is left at its default value here.
        /// </summary>
        public Pen(Color color, float width)
        {
            Color = color;
            Width = width;
        }

        public Color Color { get; set; }
        public float Width { get; set; }
        public ThemeLineStyle LineStyle { get; set; }
    }
}
