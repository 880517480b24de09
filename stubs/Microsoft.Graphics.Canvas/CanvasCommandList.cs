// Win2D stand-in (renderer not rebuilt): a recorded list of drawing commands; only the area they
// cover is kept.
using Windows.Foundation;

namespace Microsoft.Graphics.Canvas
{
    public sealed class CanvasCommandList : ICanvasImage
    {
        private Rect _bounds = Rect.Empty;

        private readonly CanvasDevice _device;

        public CanvasCommandList(ICanvasResourceCreator resourceCreator)
        {
            _device = resourceCreator?.Device;
        }

        public CanvasDrawingSession CreateDrawingSession()
        {
            return new CanvasDrawingSession(_device, drawn => _bounds.Union(drawn));
        }

        public Rect GetBounds(ICanvasResourceCreator resourceCreator) => _bounds;

        public void Dispose()
        {
        }
    }
}
