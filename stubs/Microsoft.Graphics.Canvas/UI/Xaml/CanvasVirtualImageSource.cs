// Win2D stand-in (renderer not rebuilt): CanvasVirtualImageSource.
namespace Microsoft.Graphics.Canvas.UI.Xaml
{
    public sealed class CanvasVirtualImageSource
    {
        private CanvasVirtualImageSource()
        {
        }
    }
}
