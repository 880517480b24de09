using System.Collections.Generic;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// A tab page: background, then grid lines.
    /// </summary>
    public class TabRenderData : AtomRenderData
    {
        public List<IDrawShape> Background { get; set; }
        public List<IDrawShape> GridLines { get; set; }
    }
}
