// Win2D stand-in (renderer not rebuilt): what a canvas control hands to its Draw handlers.
namespace Microsoft.Graphics.Canvas.UI.Xaml
{
    public sealed class CanvasDrawEventArgs
    {
        public CanvasDrawEventArgs(CanvasDrawingSession drawingSession)
        {
            DrawingSession = drawingSession;
        }

        public CanvasDrawingSession DrawingSession { get; }
    }
}
