using System.Collections.Generic;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// A scroll bar: its shapes in order.
    /// </summary>
    public class DvScrollbarRenderData : AtomRenderData
    {
        public List<IDrawShape> Shapes { get; set; }
    }
}
