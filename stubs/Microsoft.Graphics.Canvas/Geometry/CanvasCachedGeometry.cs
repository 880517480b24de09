// Win2D stand-in (renderer not rebuilt): CanvasCachedGeometry.
namespace Microsoft.Graphics.Canvas.Geometry
{
    public sealed class CanvasCachedGeometry
    {
        private CanvasCachedGeometry()
        {
        }
    }
}
