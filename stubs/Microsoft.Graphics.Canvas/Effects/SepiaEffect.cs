// Win2D stand-in (renderer not rebuilt): SepiaEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class SepiaEffect
    {
        private SepiaEffect()
        {
        }
    }
}
