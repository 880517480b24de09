// Win2D stand-in (renderer not rebuilt): anything that can create drawing resources.
namespace Microsoft.Graphics.Canvas
{
    public interface ICanvasResourceCreator
    {
        CanvasDevice Device { get; }
    }
}
