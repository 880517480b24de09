// Win2D stand-in (renderer not rebuilt): UnPremultiplyEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class UnPremultiplyEffect
    {
        private UnPremultiplyEffect()
        {
        }
    }
}
