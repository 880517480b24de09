// Win2D stand-in (renderer not rebuilt): RgbToHueEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class RgbToHueEffect
    {
        private RgbToHueEffect()
        {
        }
    }
}
