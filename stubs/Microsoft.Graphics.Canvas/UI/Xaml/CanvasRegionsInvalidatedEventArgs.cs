// Win2D stand-in (renderer not rebuilt): CanvasRegionsInvalidatedEventArgs.
namespace Microsoft.Graphics.Canvas.UI.Xaml
{
    public sealed class CanvasRegionsInvalidatedEventArgs
    {
        private CanvasRegionsInvalidatedEventArgs()
        {
        }
    }
}
