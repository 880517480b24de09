// Win2D stand-in (renderer not rebuilt): a bitmap that can be drawn into (drawing does nothing).
using Windows.Graphics.DirectX;

namespace Microsoft.Graphics.Canvas
{
    public sealed class CanvasRenderTarget : CanvasBitmap
    {
        public CanvasRenderTarget(ICanvasResourceCreator resourceCreator, float width, float height, float dpi,
            DirectXPixelFormat format, CanvasAlphaMode alpha)
            : base(resourceCreator, width, height, dpi)
        {
        }

        public CanvasDrawingSession CreateDrawingSession()
        {
            return new CanvasDrawingSession(Device);
        }
    }
}
