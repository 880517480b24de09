using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// Draws by adding shapes to a list, such as the background shapes of an atom's render data,
    /// in the order they are drawn.
    /// </summary>
    public class ShapeDrawer
    {
        public ShapeDrawer(List<IDrawShape> shapes)
        {
            Shapes = shapes;
        }

        public List<IDrawShape> Shapes { get; }

        public void DrawRectangle(Rectangle rect, Brush brush)
        {
            Shapes.Add(new RectDrawShape { Rect = ToRectF(rect), Fill = brush });
        }

        public void DrawRectangle(Rectangle rect, Pen pen)
        {
            Shapes.Add(new RectDrawShape { Rect = ToRectF(rect), Outline = pen });
        }

        public void DrawEllipse(Rectangle rect, Brush brush)
        {
            Shapes.Add(new EllipseDrawShape { Rect = ToRectF(rect), Fill = brush });
        }

        public void DrawEllipse(Rectangle rect, Pen pen)
        {
            Shapes.Add(new EllipseDrawShape { Rect = ToRectF(rect), Outline = pen });
        }

        /// <summary>
        /// The text starts at the top left of rect.
        /// </summary>
        public void DrawText(Rectangle rect, string text, Color color, AtomFont font)
        {
            Shapes.Add(new TextDrawShape { Rect = ToRectF(rect), Text = text, TextColor = color, Font = font });
        }

        private static AtomRectF ToRectF(Rectangle rect)
        {
            return new AtomRectF(rect.X, rect.Y, rect.Width, rect.Height);
        }
    }
}
