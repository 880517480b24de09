using System.Collections.Generic;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// An atom this renderer has no drawing for: a rect standing in its place.
    /// </summary>
    public class PlaceholderAtomRenderData : AtomRenderData
    {
        public IDrawShape RectShape { get; set; }
    }
}
