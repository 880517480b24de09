// Win2D stand-in (renderer not rebuilt): LuminanceToAlphaEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class LuminanceToAlphaEffect
    {
        private LuminanceToAlphaEffect()
        {
        }
    }
}
