using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// An arc of the ellipse inside Rect, angles in degrees.
    /// </summary>
    public class ArcDrawShape : IDrawShape
    {
        public AtomRectF Rect { get; set; }
        public float StartAngle { get; set; }
        public float SweepAngle { get; set; }
        public Pen Pen { get; set; }
        public Brush Brush { get; set; }

        public ShapeDrawType Type => ShapeDrawType.Arc;

        public void Dispose()
        {
        }
    }
}
