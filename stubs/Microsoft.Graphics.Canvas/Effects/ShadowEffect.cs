// Win2D stand-in (renderer not rebuilt): ShadowEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class ShadowEffect
    {
        private ShadowEffect()
        {
        }
    }
}
