// Win2D stand-in (renderer not rebuilt): CanvasLinearGradientBrush.
namespace Microsoft.Graphics.Canvas.Brushes
{
    public sealed class CanvasLinearGradientBrush
    {
        private CanvasLinearGradientBrush()
        {
        }
    }
}
