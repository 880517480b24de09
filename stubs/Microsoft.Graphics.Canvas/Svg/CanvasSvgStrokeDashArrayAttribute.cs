// Win2D stand-in (renderer not rebuilt): CanvasSvgStrokeDashArrayAttribute.
namespace Microsoft.Graphics.Canvas.Svg
{
    public sealed class CanvasSvgStrokeDashArrayAttribute
    {
        private CanvasSvgStrokeDashArrayAttribute()
        {
        }
    }
}
