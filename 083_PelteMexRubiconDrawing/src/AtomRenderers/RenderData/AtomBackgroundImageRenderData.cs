using PelteMex.Atom.Render;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// A background image laid into Rect, whose size is scaled by ImageScaleX and ImageScaleY.
    /// </summary>
    public class AtomBackgroundImageRenderData
    {
        public IImage ImageSrc { get; set; }
        public AtomRect Rect { get; set; }
        public float ImageScaleX { get; set; } = 1.0f;
        public float ImageScaleY { get; set; } = 1.0f;
        public AtomImageWrap WrapMode { get; set; }
    }
}
