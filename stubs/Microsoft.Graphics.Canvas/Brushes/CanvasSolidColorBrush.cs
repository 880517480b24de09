// Win2D stand-in (renderer not rebuilt): a brush of one colour.
using Windows.UI;

namespace Microsoft.Graphics.Canvas.Brushes
{
    public sealed class CanvasSolidColorBrush : ICanvasBrush
    {
        public CanvasSolidColorBrush(ICanvasResourceCreator resourceCreator, Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        public float Opacity { get; set; } = 1f;

        public void Dispose()
        {
        }
    }
}
