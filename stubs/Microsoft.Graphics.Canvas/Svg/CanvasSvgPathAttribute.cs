// Win2D stand-in (renderer not rebuilt): CanvasSvgPathAttribute.
namespace Microsoft.Graphics.Canvas.Svg
{
    public sealed class CanvasSvgPathAttribute
    {
        private CanvasSvgPathAttribute()
        {
        }
    }
}
