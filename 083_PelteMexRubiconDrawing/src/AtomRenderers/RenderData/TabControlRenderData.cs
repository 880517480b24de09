using System.Collections.Generic;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// A tab control: its background, the tab strip background, then each tab.
    /// </summary>
    public class TabControlRenderData : AtomRenderData
    {
        public List<IDrawShape> ControlBackground { get; set; }
        public List<IDrawShape> TabBackground { get; set; }
        public List<TabShapeData> TabShapes { get; set; }
    }
}
