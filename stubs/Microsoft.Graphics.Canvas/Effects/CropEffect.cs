// Win2D stand-in (renderer not rebuilt): CropEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class CropEffect
    {
        private CropEffect()
        {
        }
    }
}
