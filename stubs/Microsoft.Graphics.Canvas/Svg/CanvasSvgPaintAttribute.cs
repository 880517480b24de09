// Win2D stand-in (renderer not rebuilt): CanvasSvgPaintAttribute.
namespace Microsoft.Graphics.Canvas.Svg
{
    public sealed class CanvasSvgPaintAttribute
    {
        private CanvasSvgPaintAttribute()
        {
        }
    }
}
