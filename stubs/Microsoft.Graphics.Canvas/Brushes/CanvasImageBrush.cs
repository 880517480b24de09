// Win2D stand-in (renderer not rebuilt): CanvasImageBrush.
namespace Microsoft.Graphics.Canvas.Brushes
{
    public sealed class CanvasImageBrush
    {
        private CanvasImageBrush()
        {
        }
    }
}
