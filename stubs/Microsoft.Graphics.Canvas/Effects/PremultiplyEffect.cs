// Win2D stand-in (renderer not rebuilt): PremultiplyEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class PremultiplyEffect
    {
        private PremultiplyEffect()
        {
        }
    }
}
