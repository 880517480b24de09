// Win2D stand-in (renderer not rebuilt): scaling filters.
namespace Microsoft.Graphics.Canvas
{
    public enum CanvasImageInterpolation
    {
        NearestNeighbor,
        Linear,
        Cubic,
        MultiSampleLinear,
        Anisotropic,
        HighQualityCubic
    }
}
