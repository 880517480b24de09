// Win2D stand-in (renderer not rebuilt): composite modes.
namespace Microsoft.Graphics.Canvas
{
    public enum CanvasComposite
    {
        SourceOver,
        DestinationOver,
        SourceIn,
        DestinationIn
    }
}
