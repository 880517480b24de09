// Win2D stand-in (renderer not rebuilt): line end shapes.
namespace Microsoft.Graphics.Canvas.Geometry
{
    public enum CanvasCapStyle
    {
        Flat,
        Square,
        Round,
        Triangle
    }
}
