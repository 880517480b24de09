// Win2D stand-in (renderer not rebuilt): SharpenEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class SharpenEffect
    {
        private SharpenEffect()
        {
        }
    }
}
