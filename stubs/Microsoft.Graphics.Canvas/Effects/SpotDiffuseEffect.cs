// Win2D stand-in (renderer not rebuilt): SpotDiffuseEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class SpotDiffuseEffect
    {
        private SpotDiffuseEffect()
        {
        }
    }
}
