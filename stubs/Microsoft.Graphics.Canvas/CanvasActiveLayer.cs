// Win2D stand-in (renderer not rebuilt): CanvasActiveLayer.
namespace Microsoft.Graphics.Canvas
{
    public sealed class CanvasActiveLayer
    {
        private CanvasActiveLayer()
        {
        }
    }
}
