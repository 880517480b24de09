using System.Collections.Generic;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// A check box: background, frame, check mark, then its image.
    /// </summary>
    public class CheckboxRenderData : AtomRenderData
    {
        public List<IDrawShape> Background { get; set; }
        public List<IDrawShape> Frame { get; set; }
        public List<IDrawShape> Check { get; set; }
        public IDrawShape Image { get; set; }
    }
}
