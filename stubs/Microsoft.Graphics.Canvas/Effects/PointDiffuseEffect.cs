// Win2D stand-in (renderer not rebuilt): PointDiffuseEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class PointDiffuseEffect
    {
        private PointDiffuseEffect()
        {
        }
    }
}
