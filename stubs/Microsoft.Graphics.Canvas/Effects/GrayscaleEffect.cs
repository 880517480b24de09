// Win2D stand-in (renderer not rebuilt): GrayscaleEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class GrayscaleEffect
    {
        private GrayscaleEffect()
        {
        }
    }
}
