// Win2D stand-in (renderer not rebuilt): how alpha is stored.
namespace Microsoft.Graphics.Canvas
{
    public enum CanvasAlphaMode
    {
        Premultiplied,
        Straight,
        Ignore
    }
}
