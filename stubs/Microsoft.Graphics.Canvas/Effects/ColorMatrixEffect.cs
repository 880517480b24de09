// Win2D stand-in (renderer not rebuilt): ColorMatrixEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class ColorMatrixEffect
    {
        private ColorMatrixEffect()
        {
        }
    }
}
