// Win2D stand-in (renderer not rebuilt): VignetteEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class VignetteEffect
    {
        private VignetteEffect()
        {
        }
    }
}
