using System.Collections.Generic;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// A video: background and preview image in VideoRect. The renderer calls OnRendererReady once it can play, and then plays at once if PlayOnLoad is set.
    /// </summary>
    public class VideoRenderData : AtomRenderData
    {
        public List<IDrawShape> Background { get; set; }
        public AtomRectF VideoRect { get; set; }
        public ImageDrawShape PreviewImage { get; set; }
        public IRubiconCallback OnRendererReady { get; set; }
        public bool PlayOnLoad { get; set; }
    }
}
