// Win2D stand-in (renderer not rebuilt): what is drawn past an image's edge.
namespace Microsoft.Graphics.Canvas
{
    public enum CanvasEdgeBehavior
    {
        Clamp,
        Wrap,
        Mirror
    }
}
