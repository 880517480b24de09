// Win2D stand-in (renderer not rebuilt): whether a figure is closed.
namespace Microsoft.Graphics.Canvas.Geometry
{
    public enum CanvasFigureLoop
    {
        Open,
        Closed
    }
}
