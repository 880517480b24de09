using System.Collections.Generic;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// A label: its shapes in order.
    /// </summary>
    public class LabelRenderData : AtomRenderData
    {
        public List<IDrawShape> Shapes { get; set; }
    }
}
