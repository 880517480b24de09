using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// An ellipse inside Rect; a null Fill or Outline is not drawn.
    /// </summary>
    public class EllipseDrawShape : IDrawShape
    {
        public AtomRectF Rect { get; set; }
        public Brush Fill { get; set; }
        public Pen Outline { get; set; }

        public ShapeDrawType Type => ShapeDrawType.Ellipse;

        public void Dispose()
        {
        }
    }
}
