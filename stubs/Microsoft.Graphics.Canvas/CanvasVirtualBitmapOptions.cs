// Win2D stand-in (renderer not rebuilt): how a virtual bitmap loads.
namespace Microsoft.Graphics.Canvas
{
    public enum CanvasVirtualBitmapOptions
    {
        None,
        CacheOnFirstAccess
    }
}
