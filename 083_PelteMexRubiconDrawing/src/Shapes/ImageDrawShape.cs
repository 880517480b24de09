using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// An image scaled into Rect; a disabled one is drawn faded.
    /// </summary>
    public class ImageDrawShape : IDrawShape
    {
        public IImage ImageSrc { get; set; }
        public AtomRectF Rect { get; set; }
        public bool Disabled { get; set; }

        public ShapeDrawType Type => ShapeDrawType.Image;

        public void Dispose()
        {
        }
    }
}
