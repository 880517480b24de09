// Win2D stand-in (renderer not rebuilt): CanvasRadialGradientBrush.
namespace Microsoft.Graphics.Canvas.Brushes
{
    public sealed class CanvasRadialGradientBrush
    {
        private CanvasRadialGradientBrush()
        {
        }
    }
}
