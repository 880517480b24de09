// Win2D stand-in (renderer not rebuilt): CanvasLock.
namespace Microsoft.Graphics.Canvas
{
    public sealed class CanvasLock
    {
        private CanvasLock()
        {
        }
    }
}
