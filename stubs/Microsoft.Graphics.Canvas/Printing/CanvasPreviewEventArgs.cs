// Win2D stand-in (renderer not rebuilt): CanvasPreviewEventArgs.
namespace Microsoft.Graphics.Canvas.Printing
{
    public sealed class CanvasPreviewEventArgs
    {
        private CanvasPreviewEventArgs()
        {
        }
    }
}
