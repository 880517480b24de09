// Win2D stand-in (renderer not rebuilt): DistantDiffuseEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class DistantDiffuseEffect
    {
        private DistantDiffuseEffect()
        {
        }
    }
}
