// Win2D stand-in (renderer not rebuilt): BrightnessEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class BrightnessEffect
    {
        private BrightnessEffect()
        {
        }
    }
}
