using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// A rectangle, filled and/or outlined; a null Fill or Outline is not drawn.
    /// </summary>
    public class RectDrawShape : IDrawShape
    {
        public RectDrawShape()
        {
        }

        /// <summary>
        /// A rectangle filled with fill and outlined with outline at outlineWidth.
        /// </summary>
        public RectDrawShape(AtomRectF rect, Color fill, Color outline, float outlineWidth)
        {
            Rect = rect;
            Fill = new Brush(fill);
            Outline = new Pen(outline, outlineWidth);
        }

        public AtomRectF Rect { get; set; }
        public Brush Fill { get; set; }
        public Pen Outline { get; set; }

        public ShapeDrawType Type => ShapeDrawType.Rect;

        public void Dispose()
        {
        }
    }
}
