using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// A page: background, background image, then grid lines. A modal page with a backdrop colour dims what lies outside it.
    /// </summary>
    public class PageRenderData : AtomRenderData
    {
        public List<IDrawShape> Background { get; set; }
        public AtomBackgroundImageRenderData BackgroundImage { get; set; }
        public List<IDrawShape> GridLines { get; set; }
        public Color? ModalBackdropColor { get; set; }
    }
}
