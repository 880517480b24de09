// Win2D stand-in (renderer not rebuilt): CanvasCreateResourcesEventArgs.
namespace Microsoft.Graphics.Canvas.UI
{
    public sealed class CanvasCreateResourcesEventArgs
    {
        private CanvasCreateResourcesEventArgs()
        {
        }
    }
}
