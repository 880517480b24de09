using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// A cubic Bezier curve from P1 to P4 with control points P2 and P3.
    /// </summary>
    public class BezierDrawShape : IDrawShape
    {
        public AtomPointF P1 { get; set; }
        public AtomPointF P2 { get; set; }
        public AtomPointF P3 { get; set; }
        public AtomPointF P4 { get; set; }
        public Pen Pen { get; set; }
        public Brush Brush { get; set; }

        public ShapeDrawType Type => ShapeDrawType.Bezier;

        public void Dispose()
        {
        }
    }
}
