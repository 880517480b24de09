// Win2D stand-in (renderer not rebuilt): HueRotationEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class HueRotationEffect
    {
        private HueRotationEffect()
        {
        }
    }
}
