// Win2D stand-in (renderer not rebuilt): CanvasSvgPointsAttribute.
namespace Microsoft.Graphics.Canvas.Svg
{
    public sealed class CanvasSvgPointsAttribute
    {
        private CanvasSvgPointsAttribute()
        {
        }
    }
}
