// Win2D stand-in (renderer not rebuilt): CanvasPrintDocument.
namespace Microsoft.Graphics.Canvas.Printing
{
    public sealed class CanvasPrintDocument
    {
        private CanvasPrintDocument()
        {
        }
    }
}
