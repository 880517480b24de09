using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// A straight line from Start to End.
    /// </summary>
    public class LineDrawShape : IDrawShape
    {
        public AtomPointF Start { get; set; }
        public AtomPointF End { get; set; }
        public Pen Pen { get; set; }

        public ShapeDrawType Type => ShapeDrawType.Line;

        public void Dispose()
        {
        }
    }
}
