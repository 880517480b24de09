using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// A circle around Center; a null Fill or Outline is not drawn.
    /// </summary>
    public class CircleDrawShape : IDrawShape
    {
        public AtomPointF Center { get; set; }
        public float Radius { get; set; }
        public Brush Fill { get; set; }
        public Pen Outline { get; set; }

        public ShapeDrawType Type => ShapeDrawType.Circle;

        public void Dispose()
        {
        }
    }
}
