using System.Collections.Generic;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// Atoms drawn inside another atom, as their own render data with the enclosing atom as parent.
    /// </summary>
    public class AtomDrawShape : IDrawShape
    {
        public List<AtomRenderData> RenderData { get; set; }

        public ShapeDrawType Type => ShapeDrawType.Atom;

        public void Dispose()
        {
        }
    }
}
