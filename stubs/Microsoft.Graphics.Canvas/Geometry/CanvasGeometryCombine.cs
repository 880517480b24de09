// Win2D stand-in (renderer not rebuilt): how two geometries combine.
namespace Microsoft.Graphics.Canvas.Geometry
{
    public enum CanvasGeometryCombine
    {
        Union,
        Intersect,
        Xor,
        Exclude
    }
}
