// Win2D stand-in (renderer not rebuilt): CanvasPrintEventArgs.
namespace Microsoft.Graphics.Canvas.Printing
{
    public sealed class CanvasPrintEventArgs
    {
        private CanvasPrintEventArgs()
        {
        }
    }
}
