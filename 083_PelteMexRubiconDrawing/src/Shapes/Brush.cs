using System.Drawing;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// A fill: a colour, blended into GradientColor when Gradient is not None.
    /// </summary>
    public class Brush
    {
        public Brush()
        {
        }

        public Brush(Color color)
        {
            Color = color;
        }

        public Color? Color { get; set; }
        public ThemeGradient Gradient { get; set; }
        public Color GradientColor { get; set; }
    }
}
