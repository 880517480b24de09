// Win2D stand-in (renderer not rebuilt): ExposureEffect.
namespace Microsoft.Graphics.Canvas.Effects
{
    public sealed class ExposureEffect
    {
        private ExposureEffect()
        {
        }
    }
}
