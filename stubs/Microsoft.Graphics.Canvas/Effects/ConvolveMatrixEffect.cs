// Win2D stand-in (renderer not rebuilt): ConvolveMatrixEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class ConvolveMatrixEffect
    {
        private ConvolveMatrixEffect()
        {
        }
    }
}
