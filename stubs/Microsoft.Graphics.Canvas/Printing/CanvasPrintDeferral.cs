// Win2D stand-in (renderer not rebuilt): CanvasPrintDeferral.
namespace Microsoft.Graphics.Canvas.Printing
{
    public sealed class CanvasPrintDeferral
    {
        private CanvasPrintDeferral()
        {
        }
    }
}
