using System.Collections.Generic;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// A group box: header border, header text, then grid lines.
    /// </summary>
    public class GroupBoxRenderData : AtomRenderData
    {
        public List<IDrawShape> HeaderBorder { get; set; }
        public List<IDrawShape> HeaderText { get; set; }
        public List<IDrawShape> GridLines { get; set; }
    }
}
