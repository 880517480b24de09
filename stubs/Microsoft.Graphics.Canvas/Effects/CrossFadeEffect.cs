// Win2D stand-in (renderer not rebuilt): CrossFadeEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class CrossFadeEffect
    {
        private CrossFadeEffect()
        {
        }
    }
}
