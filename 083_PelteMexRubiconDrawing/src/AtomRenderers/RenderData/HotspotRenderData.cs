using System.Collections.Generic;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// A hotspot: its outline rect.
    /// </summary>
    public class HotspotRenderData : AtomRenderData
    {
        public IDrawShape RectShape { get; set; }
    }
}
