using System.Collections.Generic;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// A button: background, background image, then grid lines.
    /// </summary>
    public class ButtonRenderData : AtomRenderData
    {
        public List<IDrawShape> Background { get; set; }
        public AtomBackgroundImageRenderData BackgroundImage { get; set; }
        public List<IDrawShape> GridLines { get; set; }
    }
}
