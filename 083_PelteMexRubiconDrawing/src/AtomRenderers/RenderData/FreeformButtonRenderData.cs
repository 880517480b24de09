using System.Collections.Generic;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// A button shaped as the closed polygon through Points.
    /// </summary>
    public class FreeformButtonRenderData : AtomRenderData
    {
        public List<AtomPoint> Points { get; set; }
        public Pen Pen { get; set; }
        public Brush Brush { get; set; }
        public List<IDrawShape> GridLines { get; set; }
    }
}
