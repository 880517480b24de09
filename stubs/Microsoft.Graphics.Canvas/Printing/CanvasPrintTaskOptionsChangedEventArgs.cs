// Win2D stand-in (renderer not rebuilt): CanvasPrintTaskOptionsChangedEventArgs.
namespace Microsoft.Graphics.Canvas.Printing
{
    public sealed class CanvasPrintTaskOptionsChangedEventArgs
    {
        private CanvasPrintTaskOptionsChangedEventArgs()
        {
        }
    }
}
