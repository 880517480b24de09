// Win2D stand-in (renderer not rebuilt): CanvasImageSource.
namespace Microsoft.Graphics.Canvas.UI.Xaml
{
    public sealed class CanvasImageSource
    {
        private CanvasImageSource()
        {
        }
    }
}
