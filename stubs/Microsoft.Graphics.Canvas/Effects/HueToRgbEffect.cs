// Win2D stand-in (renderer not rebuilt): HueToRgbEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class HueToRgbEffect
    {
        private HueToRgbEffect()
        {
        }
    }
}
