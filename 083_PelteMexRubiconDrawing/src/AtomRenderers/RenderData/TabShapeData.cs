using System.Collections.Generic;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// One tab of a tab control: its shapes and, if it shows one, its symbol.
    /// </summary>
    public class TabShapeData
    {
        public List<IDrawShape> TabDrawShapes { get; set; }
        public SmartSymRenderData TabSmartSymbol { get; set; }
    }
}
