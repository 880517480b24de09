// Win2D stand-in (renderer not rebuilt): CanvasGradientMesh.
namespace Microsoft.Graphics.Canvas.Geometry
{
    public sealed class CanvasGradientMesh
    {
        private CanvasGradientMesh()
        {
        }
    }
}
