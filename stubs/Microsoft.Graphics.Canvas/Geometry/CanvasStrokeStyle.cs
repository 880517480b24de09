// Win2D stand-in (renderer not rebuilt): how lines are stroked.
namespace Microsoft.Graphics.Canvas.Geometry
{
    public sealed class CanvasStrokeStyle
    {
        public CanvasCapStyle StartCap { get; set; }

        public CanvasCapStyle EndCap { get; set; }
    }
}
